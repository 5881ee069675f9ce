// Stand-in for the game's own content code (Vintagestory.GameContent, from VSEssentials and VSSurvivalMod):
// only the blocks, block entities and helpers that the mod touches, each doing the plain real thing.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A door opens and closes through its block entity's BEBehaviorDoor.</summary>
    public class BlockBehaviorDoor : BlockBehavior
    {
        public AssetLocation OpenSound = new("game:sounds/block/door");
        public AssetLocation CloseSound = new("game:sounds/block/door");

        public BlockBehaviorDoor(Block block) : base(block) { }

        public static BEBehaviorDoor getDoorAt(IWorldAccessor world, BlockPos pos) =>
            world.BlockAccessor.GetBlockEntity(pos)?.GetBehavior<BEBehaviorDoor>();

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling)
        {
            BEBehaviorDoor door = getDoorAt(world, blockSel.Position);
            if (door == null) return false;
            world.PlaySoundAt(door.Opened ? CloseSound : OpenSound, blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z, byPlayer);
            door.ToggleDoorState(byPlayer, !door.Opened);
            handling = EnumHandling.PreventDefault;
            return true;
        }
    }

    public class BEBehaviorDoor : BlockEntityBehavior
    {
        public bool Opened { get; private set; }

        public BEBehaviorDoor(BlockEntity blockentity) : base(blockentity) { }

        public void ToggleDoorState(IPlayer byPlayer, bool opened)
        {
            Opened = opened;
            Blockentity.MarkDirty(true);
        }

        public override void ToTreeAttributes(ITreeAttribute tree) => tree.SetBool("opened", Opened);
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) => Opened = tree.GetBool("opened");
    }

    public class BlockEntityGeneric : BlockEntity { }

    /// <summary>A fence gate is a block per state (opened, closed); use swaps them.</summary>
    public class BlockFenceGate : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            Block other = world.GetBlock(CodeWithVariant("state", Variant["state"] == "opened" ? "closed" : "opened"));
            world.BlockAccessor.ExchangeBlock(other.BlockId, blockSel.Position);
            return true;
        }
    }

    public class BlockFenceGateRoughHewn : BlockFenceGate { }

    /// <summary>Falling water; being a liquid, it is placed into the fluid layer.</summary>
    public class BlockWaterfall : Block { }

    /// <summary>
    /// Its body adds nothing to BlockBehavior in this stub, while the game's behavior handles
    /// igniting blocks with the held item.
    /// </summary>
    public class BlockBehaviorCanIgnite : BlockBehavior
    {
        public BlockBehaviorCanIgnite(Block block) : base(block) { }
    }

    /// <summary>Places the block of its type whose last code part is the way the player looks.</summary>
    public class BlockBehaviorHorizontalOrientable : BlockBehavior
    {
        public BlockBehaviorHorizontalOrientable(Block block) : base(block) { }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel,
            ref EnumHandling handling, ref string failureCode)
        {
            handling = EnumHandling.PreventDefault;
            Block oriented = world.GetBlock(block.CodeWithParts(Block.SuggestedHVOrientation(byPlayer, blockSel)[0].Code));
            return oriented.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode) && oriented.DoPlaceBlock(world, byPlayer, blockSel, itemstack);
        }
    }

    public interface IHeatSource
    {
        float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos);
    }

    public class WaterTightContainableProps
    {
        public CompositeTexture Texture;
        public string ClimateColorMap;
    }

    public abstract class BlockLiquidContainerBase : Block
    {
        public static WaterTightContainableProps GetContainableProps(ItemStack stack) =>
            stack?.Collectible?.Attributes?["waterTightContainerProps"].AsObject<WaterTightContainableProps>();
    }

    public class ContainerTextureSource : ITexPositionSource
    {
        /// <summary>
        /// This stub's constructor ignores all three arguments, while the game's class keeps them
        /// to look up the textures of the contents.
        /// </summary>
        public ContainerTextureSource(ICoreClientAPI capi, ItemStack forContents, CompositeTexture contentTexture) { }
    }

    public interface IBlockItemPile
    {
        bool Construct(ItemSlot slot, IWorldAccessor world, BlockPos pos, IPlayer player);
    }

    /// <summary>An item that piles up: used on a pile it goes to the pile, elsewhere it constructs the pile block.</summary>
    public abstract class ItemPileable : Item
    {
        protected abstract AssetLocation PileBlockCode { get; }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
            EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if (blockSel == null) return;
            IWorldAccessor world = byEntity.World;
            IPlayer player = world.PlayerByUid((byEntity as EntityPlayer)?.PlayerUID);
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityItemPile pile)
            {
                if (pile.OnPlayerInteract(player)) handling = EnumHandHandling.PreventDefault;
                return;
            }
            BlockPos pos = blockSel.Position.AddCopy(blockSel.Face);
            if (world.BlockAccessor.GetBlock(pos, 1).Id == 0 && world.GetBlock(PileBlockCode) is IBlockItemPile pileBlock
                && pileBlock.Construct(slot, world, pos, player))
            {
                handling = EnumHandHandling.PreventDefault;
            }
        }
    }

    /// <summary>A one-slot pile: sneak-use adds from the hand, use takes back; empty, it removes its block.</summary>
    public abstract class BlockEntityItemPile : BlockEntity
    {
        public InventoryGeneric inventory = new(1, null);

        public virtual int DefaultTakeQuantity => 1;
        public virtual int MaxStackSize => 64;

        public override void Initialize(ICoreAPI api)
        {
            inventory.Api = api;
            base.Initialize(api);
        }

        public virtual bool OnPlayerInteract(IPlayer byPlayer)
        {
            bool changed = byPlayer.Entity.Controls.ShiftKey ? TryPutItem(byPlayer) : TryTakeItem(byPlayer);
            if (changed) MarkDirty(true);
            return changed;
        }

        public virtual bool TryPutItem(IPlayer player)
        {
            ItemSlot hand = player.InventoryManager.ActiveHotbarSlot, own = inventory[0];
            if (hand.Empty || own.StackSize >= MaxStackSize) return false;
            if (own.Empty) own.Itemstack = hand.TakeOut(DefaultTakeQuantity);
            else if (hand.Itemstack.Collectible == own.Itemstack.Collectible) own.Itemstack.StackSize += hand.TakeOut(DefaultTakeQuantity).StackSize;
            else return false;
            hand.MarkDirty();
            return true;
        }

        public virtual bool TryTakeItem(IPlayer player)
        {
            ItemStack taken = inventory[0].TakeOut(DefaultTakeQuantity);
            if (taken == null) return false;
            if (!player.InventoryManager.TryGiveItemstack(taken)) Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            if (inventory.Empty) Api.World.BlockAccessor.SetBlock(0, Pos);
            return true;
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            ItemStack content = inventory[0].TakeOut(inventory[0].StackSize);
            if (content != null) Api.World.SpawnItemEntity(content, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            base.OnBlockBroken(byPlayer);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetItemstack("inventory", inventory[0].Itemstack);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            inventory[0].Itemstack = tree.GetItemstack("inventory");
        }
    }

    /// <summary>An enclosed space, given to the world by the game's part.</summary>
    public class Room
    {
        public int ExitCount, SkylightCount, NonSkylightCount;
        public Cuboidi Location;
    }

    /// <summary>The contents of a container block entity; its Room is the room that holds the container.</summary>
    public class InWorldContainer
    {
        private readonly Func<BlockPos> getPos;
        public InventoryBase Inventory { get; }
        public float BasePerishRate = 1f;

        public InWorldContainer(InventoryBase inventory, Func<BlockPos> getPos)
        {
            Inventory = inventory;
            this.getPos = getPos;
        }

        public Room Room => (Inventory.Api?.World as StandIn.GameWorld)?.Rooms.FirstOrDefault(room => room.Location.Contains(getPos()));

        /// <summary>
        /// GetPerishRate returns BasePerishRate unchanged in this stub, while the game's method
        /// also raises or lowers the rate by temperature and by the room the container stands in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetPerishRate() => BasePerishRate;
    }

    public class BlockEntityGenericTypedContainer : BlockEntity
    {
        public InventoryGeneric inventory = new(8, null);
        public InWorldContainer container;

        public override void Initialize(ICoreAPI api)
        {
            inventory.Api = api;
            container = new InWorldContainer(inventory, () => Pos);
            base.Initialize(api);
        }
    }
}

namespace Vintagestory.GameContent.Mechanics
{
    public interface IMechanicalPowerBlock
    {
        bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face);
        void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face);
    }

    /// <summary>Parts that turn together; its speed follows the rotors in it.</summary>
    public class MechanicalNetwork
    {
        private static long lastId;
        public long NetworkId = System.Threading.Interlocked.Increment(ref lastId);
        public float Speed;
        public float AngleRad;
    }

    public abstract class BlockMPBase : Block, IMechanicalPowerBlock
    {
        public abstract bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face);
        public abstract void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face);

        /// <summary>Joins the network of the part it was connected to, or starts a network of its own.</summary>
        public virtual void WasPlaced(IWorldAccessor world, BlockPos ownPos, BlockFacing connectedOnFacing)
        {
            BEBehaviorMPBase own = world.BlockAccessor.GetBlockEntity(ownPos)?.GetBehavior<BEBehaviorMPBase>();
            if (own == null) return;
            MechanicalNetwork joined = connectedOnFacing == null ? null
                : world.BlockAccessor.GetBlockEntity(ownPos.AddCopy(connectedOnFacing))?.GetBehavior<BEBehaviorMPBase>()?.network;
            own.JoinNetwork(joined ?? new MechanicalNetwork());
        }
    }

    public abstract class BEBehaviorMPBase : BlockEntityBehavior
    {
        public MechanicalNetwork network;
        protected CompositeShape Shape;

        protected BEBehaviorMPBase(BlockEntity blockentity) : base(blockentity) { }

        public BlockPos Position => Blockentity.Pos;
        public float AngleRad => network?.AngleRad ?? 0;
        public BlockPos GetPosition() => Position;

        public void JoinNetwork(MechanicalNetwork mechanicalNetwork)
        {
            network = mechanicalNetwork;
            Blockentity.MarkDirty();
        }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            updateShape(api.World);
        }

        protected virtual void updateShape(IWorldAccessor worldForResolve) { }

        public override void ToTreeAttributes(ITreeAttribute tree) => tree.SetLong("networkid", network?.NetworkId ?? 0);

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            long id = tree.GetLong("networkid");
            // Each part that loads an id gets a separate MechanicalNetwork object here, so parts
            // saved with the same id no longer share speed or angle, whereas the game resolves the
            // id through its mechanical network manager so that they share one network.
            if (id != 0 && network?.NetworkId != id) network = new MechanicalNetwork { NetworkId = id };
            updateShape(worldAccessForResolve);
        }
    }

    /// <summary>A part that drives its network toward TargetSpeed while it has torque.</summary>
    public abstract class BEBehaviorMPRotor : BEBehaviorMPBase
    {
        protected BEBehaviorMPRotor(BlockEntity blockentity) : base(blockentity) { }

        protected abstract AssetLocation Sound { get; }
        protected abstract float Resistance { get; }
        protected abstract double AccelerationFactor { get; }
        protected abstract float TargetSpeed { get; }
        protected abstract float TorqueFactor { get; }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            Blockentity.RegisterGameTickListener(OnRotorTick, 100);
        }

        /// <summary>
        /// Each rotor eases the shared speed toward TargetSpeed on its own here, ignoring
        /// Resistance and how large TorqueFactor is, while in the game the network manager derives
        /// speed from the torque and resistance of all parts; with AccelerationFactor 0.5 and dt
        /// 0.1 the speed closes 5% of the gap per tick.
        /// </summary>
        private void OnRotorTick(float dt)
        {
            if (network == null) return;
            float target = TorqueFactor > 0 ? TargetSpeed : 0;
            network.Speed += (target - network.Speed) * (float)Math.Min(1, AccelerationFactor * dt);
            network.AngleRad += network.Speed * dt;
        }
    }

    /// <summary>Angled gears; their facings are the letters of the code's last part (n, e, s, w).</summary>
    public class BlockAngledGears : Block, IMechanicalPowerBlock
    {
        public BlockFacing[] Facings => LastCodePart().Select(letter => BlockFacing.FromFirstLetter(letter.ToString())).ToArray();

        public bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face) => Facings.Contains(face);
        public void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face) { }
    }
}
