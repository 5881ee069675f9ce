// Stand-in for Vintage Story's API (Vintagestory.API.Common): blocks, items, stacks and slots.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>The states of a block or item by variant group; a missing group gives null.</summary>
    public class VariantDictionary
    {
        internal readonly List<KeyValuePair<string, string>> Entries = new();
        public string this[string group] => Entries.FirstOrDefault(e => e.Key == group).Value;
    }

    public abstract class CollectibleObject
    {
        public int Id;
        public AssetLocation Code;
        public VariantDictionary Variant = new();
        public JsonObject Attributes;
        public CombustibleProperties CombustibleProps;
        public string[] CreativeInventoryTabs;
        public int Durability;
        protected internal ICoreAPI api;
        internal string TypeCode;

        public abstract EnumItemClass ItemClass { get; }

        public string FirstCodePart(int partsFromLeft = 0) => Code.Path.Split('-')[partsFromLeft];

        public string LastCodePart(int partsFromRight = 0)
        {
            string[] parts = Code.Path.Split('-');
            return parts[parts.Length - 1 - partsFromRight];
        }

        public AssetLocation CodeWithVariant(string type, string value) =>
            CodeWithVariants(new Dictionary<string, string> { { type, value } });

        public AssetLocation CodeWithVariants(Dictionary<string, string> valuesByType)
        {
            var path = new StringBuilder(TypeCode);
            foreach (var entry in Variant.Entries)
            {
                path.Append('-').Append(valuesByType.TryGetValue(entry.Key, out string value) ? value : entry.Value);
            }
            return new AssetLocation(Code.Domain, path.ToString());
        }

        public AssetLocation CodeWithParts(params string[] components)
        {
            string[] parts = Code.Path.Split('-');
            Array.Copy(components, 0, parts, parts.Length - components.Length, components.Length);
            return new AssetLocation(Code.Domain, string.Join("-", parts));
        }

        public AssetLocation CodeWithPath(string path) => new(Code.Domain, path);

        public virtual void OnLoaded(ICoreAPI api) { }

        public virtual int GetMaxDurability(ItemStack itemstack) => Durability;

        public virtual void DamageItem(IWorldAccessor world, Entity byEntity, ItemSlot itemslot, int amount = 1)
        {
            ItemStack stack = itemslot.Itemstack;
            int left = stack.Attributes.GetInt("durability", GetMaxDurability(stack)) - amount;
            stack.Attributes.SetInt("durability", left);
            if (left <= 0) itemslot.Itemstack = null;
            itemslot.MarkDirty();
        }

        public virtual List<ItemStack> GetHandBookStacks(ICoreClientAPI capi) => new() { new ItemStack(this) };

        public virtual void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            if (Durability > 0)
            {
                dsc.AppendLine("Durability: " + inSlot.Itemstack.Attributes.GetInt("durability", Durability) + " / " + Durability);
            }
        }

        public virtual void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
            EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) { }
    }

    public class Item : CollectibleObject
    {
        public override EnumItemClass ItemClass => EnumItemClass.Item;
    }

    public class BlockEntityBehaviorType
    {
        public string Name;
        public JsonObject properties;
    }

    public class Block : CollectibleObject
    {
        public int BlockId => Id;
        public string EntityClass;
        public BlockEntityBehaviorType[] BlockEntityBehaviors = Array.Empty<BlockEntityBehaviorType>();
        public BlockBehavior[] BlockBehaviors = Array.Empty<BlockBehavior>();
        public JsonObject Drops;
        public int LiquidLevel;
        public string LiquidCode;
        public CompositeShape Shape = new();
        public Vec3f TopMiddlePos = new(0.5f, 1, 0.5f);
        public AdvancedParticleProperties[] ParticleProperties;

        public override EnumItemClass ItemClass => EnumItemClass.Block;

        public bool IsLiquid() => LiquidCode != null;

        public T GetBehavior<T>() where T : BlockBehavior => BlockBehaviors.OfType<T>().FirstOrDefault();
        public bool HasBehavior<T>() where T : BlockBehavior => GetBehavior<T>() != null;

        public Block Clone() => (Block)MemberwiseClone();

        /// <summary>The horizontal direction from the player toward the block.</summary>
        public static BlockFacing[] SuggestedHVOrientation(IPlayer byPlayer, BlockSelection blockSel)
        {
            Vec3d player = byPlayer.Entity.Pos;
            double dx = blockSel.Position.X + 0.5 - player.X, dz = blockSel.Position.Z + 0.5 - player.Z;
            BlockFacing facing = Math.Abs(dx) > Math.Abs(dz)
                ? (dx > 0 ? BlockFacing.EAST : BlockFacing.WEST)
                : (dz > 0 ? BlockFacing.SOUTH : BlockFacing.NORTH);
            return new[] { facing };
        }

        public virtual bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack,
            BlockSelection blockSel, ref string failureCode)
        {
            foreach (BlockBehavior behavior in BlockBehaviors)
            {
                EnumHandling handling = EnumHandling.PassThrough;
                bool placed = behavior.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref handling, ref failureCode);
                if (handling != EnumHandling.PassThrough) return placed;
            }
            return CanPlaceBlock(world, byPlayer, blockSel, ref failureCode)
                && DoPlaceBlock(world, byPlayer, blockSel, itemstack);
        }

        public virtual bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode)
        {
            // This stub accepts a place only when the block found there has id 0, whereas the
            // game's check also weighs the block's replaceability, colliding entities and land
            // claims.
            if (world.BlockAccessor.GetBlock(blockSel.Position, 1).Id == 0) return true;
            failureCode = "notreplaceable";
            return false;
        }

        public virtual bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            world.BlockAccessor.SetBlock(BlockId, blockSel.Position);
            return true;
        }

        public virtual void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            if (EntityClass != null) world.BlockAccessor.SpawnBlockEntity(EntityClass, blockPos, byItemStack);
        }

        public virtual void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            if (EntityClass != null) world.BlockAccessor.RemoveBlockEntity(pos);
        }

        public virtual void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            world.BlockAccessor.GetBlockEntity(pos)?.OnBlockBroken(byPlayer);
            if (world.Side == EnumAppSide.Server && byPlayer?.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
                foreach (ItemStack stack in GetDrops(world, pos, byPlayer, dropQuantityMultiplier) ?? Array.Empty<ItemStack>())
                {
                    world.SpawnItemEntity(stack, pos.ToVec3d().Add(0.5, 0.5, 0.5));
                }
            }
            world.BlockAccessor.SetBlock(0, pos);
        }

        public virtual ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            if (Drops == null) return new[] { new ItemStack(this) };
            return Drops.Token.Select(drop =>
            {
                var code = new AssetLocation((string)drop["code"]);
                CollectibleObject collectible = (string)drop["type"] == "item" ? world.GetItem(code) : world.GetBlock(code);
                return new ItemStack(collectible, (int?)drop["quantity"] ?? 1);
            }).ToArray();
        }

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            bool result = false;
            foreach (BlockBehavior behavior in BlockBehaviors)
            {
                EnumHandling handling = EnumHandling.PassThrough;
                result |= behavior.OnBlockInteractStart(world, byPlayer, blockSel, ref handling);
                if (handling == EnumHandling.PreventSubsequent) break;
            }
            return result;
        }

        public virtual void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos) { }

        public virtual void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing,
            Vec3d collideSpeed, bool isImpact) { }

        public virtual Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => new[] { new Cuboidf(0, 0, 0, 1, 1, 1) };
        public virtual Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => GetCollisionBoxes(blockAccessor, pos);

        public virtual string GetPlacedBlockName(IWorldAccessor world, BlockPos pos) => Lang.Get(Code.Domain + ":block-" + Code.Path);

        public virtual string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            var sb = new StringBuilder();
            world.BlockAccessor.GetBlockEntity(pos)?.GetBlockInfo(forPlayer, sb);
            return sb.ToString().TrimEnd();
        }

        public virtual WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer) =>
            Array.Empty<WorldInteraction>();

        public virtual bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            isWindAffected = false;
            return false;
        }

        public virtual void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking) { }
    }

    public abstract class BlockBehavior
    {
        public Block block;

        protected BlockBehavior(Block block) { this.block = block; }

        public virtual void Initialize(JsonObject properties) { }

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling) => false;

        public virtual bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel,
            ref EnumHandling handling, ref string failureCode) => false;
    }

    public class ItemStack
    {
        public CollectibleObject Collectible;
        public int StackSize;
        public ITreeAttribute Attributes { get; set; } = new TreeAttribute();

        public ItemStack() { }

        public ItemStack(CollectibleObject collectible, int stacksize = 1)
        {
            Collectible = collectible;
            StackSize = stacksize;
        }

        public Block Block => Collectible as Block;
        public Item Item => Collectible as Item;

        public ItemStack Clone() => new(Collectible, StackSize) { Attributes = Attributes.Clone() };

        public override string ToString() => $"{StackSize}x {Collectible?.Code} {Attributes}";
    }

    public class ItemSlot
    {
        public ItemStack Itemstack;
        public bool Empty => Itemstack == null;
        public int StackSize => Itemstack?.StackSize ?? 0;

        public virtual ItemStack TakeOut(int quantity)
        {
            if (Itemstack == null) return null;
            if (quantity >= Itemstack.StackSize)
            {
                ItemStack all = Itemstack;
                Itemstack = null;
                return all;
            }
            ItemStack part = Itemstack.Clone();
            part.StackSize = quantity;
            Itemstack.StackSize -= quantity;
            return part;
        }

        /// <summary>
        /// Does nothing in this stub, while in the game a slot's MarkDirty tells its inventory that
        /// the slot changed.
        /// </summary>
        public virtual void MarkDirty() { }
    }

    public class DummySlot : ItemSlot
    {
        public DummySlot(ItemStack stack = null) { Itemstack = stack; }
    }

    public abstract class InventoryBase
    {
        public ICoreAPI Api;
        protected ItemSlot[] slots;
        public ItemSlot this[int slotId] => slots[slotId];
        public bool Empty => slots.All(slot => slot.Empty);
    }

    public class InventoryGeneric : InventoryBase
    {
        public InventoryGeneric(int quantitySlots, ICoreAPI api)
        {
            Api = api;
            slots = Enumerable.Range(0, quantitySlots).Select(_ => new ItemSlot()).ToArray();
        }
    }

    public class EntityControls
    {
        public bool Sneak, ShiftKey;
    }

    public class EntityAgent : Entity
    {
        public EntityControls Controls = new();
    }

    public class EntityPlayer : EntityAgent
    {
        public string PlayerUID;
    }

    public class EntityItem : Entity
    {
        public ItemSlot Slot;
        public ItemStack Itemstack => Slot.Itemstack;
    }
}

namespace Vintagestory.API.Common.Entities
{
    public class Entity
    {
        public long EntityId;
        public AssetLocation Code;
        public IWorldAccessor World;
        public Vec3d Pos = new();
    }

    public class EntityProperties
    {
        public AssetLocation Code;
    }

    public enum EnumDespawnReason { Death, Unload, Removed }

    public class EntityDespawnData
    {
        public EnumDespawnReason Reason;
    }
}
