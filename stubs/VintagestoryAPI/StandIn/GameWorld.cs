// Stand-in for the game's world on one side: two block layers (solid 1, fluid 2), block entities,
// tick listeners on the game clock, dropped items, entities and rooms. Every access takes the game's lock,
// so that a mod's worker thread may use it.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Vintagestory.StandIn
{
    public class GameWorld : IServerWorldAccessor, IClientWorldAccessor, IBlockAccessor
    {
        private class TickListener
        {
            public Action<float> Handler;
            public int Interval;
            public long Next, Last;
        }

        private readonly GameServer game;
        private readonly CoreAPIBase api;
        private readonly Dictionary<BlockPos, int> solid = new(), fluid = new();
        private readonly Dictionary<BlockPos, BlockEntity> blockEntities = new();
        private readonly SortedDictionary<long, TickListener> listeners = new();
        private static long lastListenerId, lastEntityId;
        internal readonly Dictionary<AssetLocation, CollectibleObject> ByCode = new();
        internal readonly HashSet<BlockPos> Dirty = new();

        public readonly List<EntityItem> DroppedItems = new();
        public readonly List<Room> Rooms = new();
        public readonly List<EntityProperties> EntityTypes = new();
        public readonly ParticleManager Particles = new();
        public readonly MeshPool Mesher = new();

        public GameWorld(GameServer game, CoreAPIBase api, Logger logger)
        {
            this.game = game;
            this.api = api;
            Log = logger;
            Calendar = new GameCalendar(game);
        }

        public ICoreAPI Api => api;
        public EnumAppSide Side => api.Side;
        public Logger Log { get; }
        public ILogger Logger => Log;
        public IBlockAccessor BlockAccessor => this;
        public long ElapsedMilliseconds => game.ElapsedMs;
        public IGameCalendar Calendar { get; }
        public Random Rand { get; } = new();
        public int Seed => game.Seed;
        public IPlayer[] AllPlayers => new IPlayer[] { game.Player };
        public List<Block> Blocks { get; } = new();
        public List<Item> Items { get; } = new();
        public List<CollectibleObject> Collectibles { get; } = new();
        public List<GridRecipe> GridRecipes { get; } = new();
        public Dictionary<long, Entity> LoadedEntities { get; } = new();

        public IPlayer PlayerByUid(string playerUid) => AllPlayers.FirstOrDefault(p => p.PlayerUID == playerUid);
        public Block GetBlock(AssetLocation code) => ByCode.GetValueOrDefault(code) as Block;
        public Item GetItem(AssetLocation code) => ByCode.GetValueOrDefault(code) as Item;

        /// <summary>
        /// This stub only logs the sound's code and position and plays nothing, unlike the game,
        /// which plays it to players in range.
        /// </summary>
        public void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null,
            bool randomizePitch = true, float range = 32, float volume = 1f)
        {
            Logger.Notification("Sound {0} at {1} {2} {3}", location, posx, posy, posz);
        }

        /// <summary>
        /// The velocity is ignored, and the entity only goes into DroppedItems, not LoadedEntities,
        /// while the game spawns a moving item entity into the world.
        /// </summary>
        public Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null)
        {
            var entity = new EntityItem { EntityId = ++lastEntityId, World = this, Pos = position, Slot = new DummySlot(itemstack) };
            lock (game.Sync) DroppedItems.Add(entity);
            return entity;
        }

        public void SpawnParticles(AdvancedParticleProperties particlePropertiesProvider, IPlayer dualCallByPlayer = null) => Particles.Spawn(particlePropertiesProvider);

        public ILoadedSound LoadSound(SoundParams param) => new LoadedSound(param, Logger);

        /// <summary>
        /// The color comes back untouched in this stub, while the game tints it by the climate and
        /// season color maps.
        /// </summary>
        public int ApplyColorMapOnRgba(string climateColorMap, string seasonColorMap, int color, int rain, int temp, bool flipRb = true) => color;

        /// <summary>Spawns an entity of a known type unless an OnTrySpawnEntity handler refuses it.</summary>
        public Entity SpawnEntity(AssetLocation code, Vec3d position, bool askHandlers = true)
        {
            EntityProperties type = EntityTypes.FirstOrDefault(t => t.Code.Equals(code));
            if (type == null) return null;
            if (askHandlers && !((ServerCoreAPI)api).Events.TriggerTrySpawnEntity(this, ref type, position)) return null;
            var entity = new Entity { EntityId = ++lastEntityId, Code = type.Code, World = this, Pos = position };
            LoadedEntities[entity.EntityId] = entity;
            return entity;
        }

        public void DespawnEntity(Entity entity, EntityDespawnData despawnData)
        {
            if (LoadedEntities.Remove(entity.EntityId)) Logger.Notification("Despawned {0} ({1})", entity.Code, despawnData?.Reason);
        }

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
        {
            lock (game.Sync)
            {
                long id = ++lastListenerId;
                listeners[id] = new TickListener
                {
                    Handler = onGameTick, Interval = millisecondInterval,
                    Next = game.ElapsedMs + millisecondInterval + initialDelayOffsetMs, Last = game.ElapsedMs
                };
                return id;
            }
        }

        public void UnregisterGameTickListener(long listenerId)
        {
            lock (game.Sync) listeners.Remove(listenerId);
        }

        /// <summary>Calls each listener that is due with the seconds since its last call.</summary>
        internal void RunTicks()
        {
            foreach (var (id, listener) in listeners.ToArray())
            {
                if (!listeners.ContainsKey(id) || game.ElapsedMs < listener.Next) continue;
                float dt = (game.ElapsedMs - listener.Last) / 1000f;
                listener.Last = game.ElapsedMs;
                listener.Next = game.ElapsedMs + listener.Interval;
                try { listener.Handler(dt); }
                catch (Exception e) { Logger.Error("Exception in tick listener: {0}", e); }
            }
        }

        public void MarkDirty(BlockPos pos)
        {
            lock (game.Sync) Dirty.Add(pos.Copy());
        }

        public Block GetBlock(BlockPos pos) => GetBlock(pos, 0);

        /// <summary>Layer 1: the solid block; 2: the fluid block; 0: the solid block, or the fluid one where the solid one is air.</summary>
        public Block GetBlock(BlockPos pos, int layer)
        {
            lock (game.Sync)
            {
                int id = layer == 2 ? 0 : solid.GetValueOrDefault(pos);
                if (layer == 2 || (layer == 0 && id == 0)) id = fluid.GetValueOrDefault(pos);
                return Blocks[id];
            }
        }

        /// <summary>Internal to the game: stores an id without calling any block (the client receiving the server's blocks).</summary>
        internal void StoreRaw(BlockPos pos, int solidId, int fluidId)
        {
            if (solidId == 0) solid.Remove(pos); else solid[pos.Copy()] = solidId;
            if (fluidId == 0) fluid.Remove(pos); else fluid[pos.Copy()] = fluidId;
        }

        internal (int, int) RawAt(BlockPos pos) => (solid.GetValueOrDefault(pos), fluid.GetValueOrDefault(pos));

        internal IEnumerable<BlockPos> SolidPositions => solid.Keys.ToArray();

        public void SetBlock(int blockId, BlockPos pos) => SetBlock(blockId, pos, 0);

        /// <summary>Stores the block, then calls the old block's OnBlockRemoved, the new block's OnBlockPlaced
        /// and OnNeighbourBlockChange of the six neighbours. A liquid goes into the fluid layer.</summary>
        public void SetBlock(int blockId, BlockPos pos, int layer)
        {
            lock (game.Sync)
            {
                Block block = Blocks[blockId];
                var map = layer == 2 || (layer == 0 && block.IsLiquid()) ? fluid : solid;
                Block old = Blocks[map.GetValueOrDefault(pos)];
                pos = pos.Copy();
                if (blockId == 0) map.Remove(pos); else map[pos] = blockId;
                MarkDirty(pos);
                old.OnBlockRemoved(this, pos);
                block.OnBlockPlaced(this, pos);
                foreach (BlockFacing face in BlockFacing.ALLFACES)
                {
                    BlockPos neighbour = pos.AddCopy(face);
                    GetBlock(neighbour).OnNeighbourBlockChange(this, neighbour, pos);
                }
            }
        }

        /// <summary>Swaps the block and keeps its block entity, calling no block.</summary>
        public void ExchangeBlock(int blockId, BlockPos pos)
        {
            lock (game.Sync)
            {
                Block block = Blocks[blockId];
                (block.IsLiquid() ? fluid : solid)[pos.Copy()] = blockId;
                if (blockEntities.TryGetValue(pos, out BlockEntity be)) be.Block = block;
                MarkDirty(pos);
            }
        }

        public void BreakBlock(BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f) =>
            GetBlock(pos).OnBlockBroken(this, pos, byPlayer, dropQuantityMultiplier);

        public BlockEntity GetBlockEntity(BlockPos position)
        {
            lock (game.Sync) return blockEntities.GetValueOrDefault(position);
        }

        /// <summary>A new block entity gets Pos and Block, is stored, then initialized.</summary>
        public void SpawnBlockEntity(string classname, BlockPos position, ItemStack byItemStack = null)
        {
            lock (game.Sync)
            {
                var be = (BlockEntity)Activator.CreateInstance(api.ClassFor("block entity", classname));
                be.Pos = position.Copy();
                be.Block = GetBlock(position, 1);
                AddBlockEntity(be);
                be.Initialize(api);
            }
        }

        internal void AddBlockEntity(BlockEntity be)
        {
            blockEntities[be.Pos] = be;
            MarkDirty(be.Pos);
        }

        public void RemoveBlockEntity(BlockPos position)
        {
            lock (game.Sync)
            {
                if (!blockEntities.Remove(position, out BlockEntity be)) return;
                MarkDirty(position);
                be.OnBlockRemoved();
            }
        }

        /// <summary>Every position between the two corners, both included, whichever corner is smaller.</summary>
        private static IEnumerable<BlockPos> Between(BlockPos a, BlockPos b)
        {
            var box = new Cuboidi(a.X, a.Y, a.Z, b.X, b.Y, b.Z);
            for (int x = box.X1; x <= box.X2; x++)
                for (int y = box.Y1; y <= box.Y2; y++)
                    for (int z = box.Z1; z <= box.Z2; z++)
                        yield return new BlockPos(x, y, z);
        }

        /// <summary>
        /// centerOrder is ignored here, so positions always run through x, then y, then z from the
        /// smaller corner, while the game visits them from the center outward when it is true.
        /// </summary>
        public void WalkBlocks(BlockPos minPos, BlockPos maxPos, Action<Block, int, int, int> onBlock, bool centerOrder = false)
        {
            foreach (BlockPos pos in Between(minPos, maxPos)) onBlock(GetBlock(pos), pos.X, pos.Y, pos.Z);
        }

        /// <summary>
        /// onChunkMissing is never called in this stub, as every position counts as loaded, while
        /// the game calls it for positions in chunks that are not loaded.
        /// </summary>
        public void SearchFluidBlocks(BlockPos minPos, BlockPos maxPos, ActionConsumable<Block, BlockPos> onBlock, Action<int, int, int> onChunkMissing = null)
        {
            foreach (BlockPos pos in Between(minPos, maxPos))
            {
                if (!onBlock(GetBlock(pos, 2), pos)) return;
            }
        }
    }
}
