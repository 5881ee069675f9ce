// Stand-in for Vintage Story's API (Vintagestory.API.Common): block entities, their behaviours and the world's interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public abstract class BlockEntity
    {
        public ICoreAPI Api;
        public BlockPos Pos;
        public Block Block { get; set; }
        public List<BlockEntityBehavior> Behaviors = new();
        private readonly List<long> tickListenerIds = new();

        /// <summary>Creates and initializes the behaviours that the blocktype's entityBehaviors name.</summary>
        public virtual void Initialize(ICoreAPI api)
        {
            Api = api;
            if (Behaviors.Count == 0) CreateBehaviors(Block, api.World);
            foreach (BlockEntityBehavior behavior in Behaviors) behavior.Initialize(api, behavior.properties);
        }

        public virtual void CreateBehaviors(Block block, IWorldAccessor worldForResolve)
        {
            foreach (BlockEntityBehaviorType type in block.BlockEntityBehaviors)
            {
                var behavior = (BlockEntityBehavior)Activator.CreateInstance(((StandIn.CoreAPIBase)worldForResolve.Api).ClassFor("block entity behavior", type.Name), this);
                behavior.properties = type.properties;
                Behaviors.Add(behavior);
            }
        }

        public T GetBehavior<T>() where T : class => Behaviors.OfType<T>().FirstOrDefault();

        public virtual long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
        {
            long id = Api.World.RegisterGameTickListener(onGameTick, millisecondInterval, initialDelayOffsetMs);
            tickListenerIds.Add(id);
            return id;
        }

        protected void UnregisterAllTickListeners()
        {
            foreach (long id in tickListenerIds) Api?.World.UnregisterGameTickListener(id);
            tickListenerIds.Clear();
        }

        /// <summary>On the server: the block entity is sent to the client. On the client: it is drawn again.</summary>
        public virtual void MarkDirty(bool redrawOnClient = false, IPlayer skipPlayer = null) => (Api?.World as StandIn.GameWorld)?.MarkDirty(Pos);

        public virtual void OnBlockRemoved()
        {
            foreach (BlockEntityBehavior behavior in Behaviors) behavior.OnBlockRemoved();
            UnregisterAllTickListeners();
        }

        public virtual void OnBlockBroken(IPlayer byPlayer = null)
        {
            foreach (BlockEntityBehavior behavior in Behaviors) behavior.OnBlockBroken(byPlayer);
        }

        public virtual void OnBlockUnloaded()
        {
            foreach (BlockEntityBehavior behavior in Behaviors) behavior.OnBlockUnloaded();
            UnregisterAllTickListeners();
        }

        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            foreach (BlockEntityBehavior behavior in Behaviors) behavior.FromTreeAttributes(tree, worldAccessForResolve);
        }

        public virtual void ToTreeAttributes(ITreeAttribute tree)
        {
            // Only the block code is written in this stub, while the game's BlockEntity also
            // stores its position as posx, posy and posz.
            tree.SetString("blockCode", Block?.Code.ToString());
            foreach (BlockEntityBehavior behavior in Behaviors) behavior.ToTreeAttributes(tree);
        }

        public virtual void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            foreach (BlockEntityBehavior behavior in Behaviors) behavior.GetBlockInfo(forPlayer, dsc);
        }

        public virtual bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator) => false;
    }

    public abstract class BlockEntityBehavior
    {
        public BlockEntity Blockentity;
        public ICoreAPI Api;
        public JsonObject properties;

        protected BlockEntityBehavior(BlockEntity blockentity) { Blockentity = blockentity; }

        public BlockPos Pos => Blockentity.Pos;
        public Block Block => Blockentity.Block;

        public virtual void Initialize(ICoreAPI api, JsonObject properties) { Api = api; }
        public virtual void OnBlockRemoved() { }
        public virtual void OnBlockBroken(IPlayer byPlayer = null) { }
        public virtual void OnBlockUnloaded() { }
        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) { }
        public virtual void ToTreeAttributes(ITreeAttribute tree) { }
        public virtual void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc) { }
    }

    public interface IWorldAccessor
    {
        ICoreAPI Api { get; }
        EnumAppSide Side { get; }
        ILogger Logger { get; }
        IBlockAccessor BlockAccessor { get; }
        long ElapsedMilliseconds { get; }
        IGameCalendar Calendar { get; }
        Random Rand { get; }
        int Seed { get; }
        IPlayer[] AllPlayers { get; }
        List<Block> Blocks { get; }
        List<Item> Items { get; }
        List<CollectibleObject> Collectibles { get; }
        IPlayer PlayerByUid(string playerUid);
        Block GetBlock(AssetLocation blockCode);
        Item GetItem(AssetLocation itemCode);
        void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null,
            bool randomizePitch = true, float range = 32, float volume = 1f);
        Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null);
        void SpawnParticles(AdvancedParticleProperties particlePropertiesProvider, IPlayer dualCallByPlayer = null);
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
        void UnregisterGameTickListener(long listenerId);
    }

    public interface IBlockAccessor
    {
        Block GetBlock(BlockPos pos);
        Block GetBlock(BlockPos pos, int layer);
        Block GetBlock(AssetLocation code);
        void SetBlock(int blockId, BlockPos pos);
        void SetBlock(int blockId, BlockPos pos, int layer);
        void ExchangeBlock(int blockId, BlockPos pos);
        void BreakBlock(BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f);
        BlockEntity GetBlockEntity(BlockPos position);
        void SpawnBlockEntity(string classname, BlockPos position, ItemStack byItemStack = null);
        void RemoveBlockEntity(BlockPos position);
        void WalkBlocks(BlockPos minPos, BlockPos maxPos, Action<Block, int, int, int> onBlock, bool centerOrder = false);
        void SearchFluidBlocks(BlockPos minPos, BlockPos maxPos, ActionConsumable<Block, BlockPos> onBlock, Action<int, int, int> onChunkMissing = null);
    }
}
