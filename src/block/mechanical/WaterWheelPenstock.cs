/*
 * Implements a water wheel penstock block whose behaviour depends on its "model" variant. Normal
 * and output pieces can only be placed by snapping onto a neighbouring penstock, taking that
 * neighbour's facing. Door pieces use standard placement and pass empty-handed interaction and
 * drops to a BEWaterWheelPenstock block entity. The facing is read from the "side" variant when
 * the block type loads.
 */
using gates.src;
using gates.src.blockentity;
using medievalexpansion.src.blockentity.mechanical;
using medievalexpansion.src.util;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.block.mechanical
{
    public class WaterWheelPenstock : Block
    {
        /// <summary>
        /// Parsed from the "side" variant in OnLoaded, and read from a neighbouring instance during
        /// placement.
        /// </summary>
        private BlockFacing orientation;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            this.orientation = BlockFacing.FromCode(base.Variant["side"]);
        }

        public override bool TryPlaceBlock(
            IWorldAccessor world,
            IPlayer byPlayer,
            ItemStack itemstack,
            BlockSelection blockSel,
            ref string failureCode
        )
        {
            if (!this.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode))
            {
                return false;
            }

            // Normal and output pieces place only when the neighbour in the suggested direction is
            // a penstock; otherwise control falls through and placement fails.
            if (this.IsNormalModel())
            {
                // Takes the first facing suggested from the player and the selection, then
                // inspects the neighbouring block in that direction.
                BlockFacing blockFacing = SuggestedHVOrientation(byPlayer, blockSel)[0];
                BlockPos pos = blockSel.Position.AddCopy(blockFacing);
                Block block = world.BlockAccessor.GetBlock(pos);
                if (block is WaterWheelPenstock wwp)
                {
                    // The new piece goes one step from that neighbour against its facing, so a
                    // neighbour facing north puts it on the neighbour's south side. Cloning leaves
                    // the caller's selection unchanged.
                    BlockPos belowWaterWheel = pos.AddCopy(wwp.orientation.Opposite);
                    BlockSelection wwpSel = blockSel.Clone();
                    wwpSel.Position = belowWaterWheel;
                    wwpSel.Face = wwp.orientation;

                    // The check is repeated because the first one only covered the clicked
                    // position, not this shifted one.
                    if (!this.CanPlaceBlock(world, byPlayer, wwpSel, ref failureCode))
                    {
                        return false;
                    }

                    // Rebuilds the code with the neighbour's facing, so the placed piece matches
                    // the neighbour's orientation whichever side the player clicked.
                    AssetLocation blockCode = new(
                        MedievalExpansionMod.ASSET_DOMAIN
                            + base.FirstCodePart()
                            + "-"
                            + base.Variant["model"]
                            + "-"
                            + wwp.orientation.Code
                    );
                    Block waterwheelPenstock = world.GetBlock(blockCode);
                    // Calls DoPlaceBlock directly rather than the base TryPlaceBlock.
                    return waterwheelPenstock.DoPlaceBlock(
                        world,
                        byPlayer,
                        wwpSel,
                        itemstack
                    );
                }
            }

            // Door pieces place normally. A normal piece with no penstock neighbour, or any other
            // model, returns false.
            if (this.IsDoorModel())
            {
                return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
            }

            return false;
        }

        public override bool CanPlaceBlock(
            IWorldAccessor world,
            IPlayer byPlayer,
            BlockSelection blockSel,
            ref string failureCode
        )
        {
            return base.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode);
        }

        public override bool OnBlockInteractStart(
            IWorldAccessor world,
            IPlayer byPlayer,
            BlockSelection blockSel
        )
        {
            ItemSlot activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // Only a door model clicked with a hand holding no block goes to the block entity. If
            // the entity is missing, the interaction returns false instead of using the base
            // behaviour.
            if (
                activeHotbarSlot.Itemstack?.Block == null
                && this.IsDoorModel()
            )
            {
                if (
                    world.BlockAccessor.GetBlockEntity(blockSel.Position)
                    is not BEWaterWheelPenstock blockEntity
                )
                {
                    return false;
                }

                    return blockEntity.OnInteract(byPlayer, blockSel);
            }

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override ItemStack[] GetDrops(
            IWorldAccessor world,
            BlockPos pos,
            IPlayer byPlayer,
            float dropQuantityMultiplier = 1
        )
        {
            // A single north-variant stack, so every facing drops the same item.
            ItemStack dropStack = new(
                world.BlockAccessor.GetBlock(CodeWithParts("north")),
                1
            );

            if (
                this.IsDoorModel()
            )
            {
                if (
                    world.BlockAccessor.GetBlockEntity(pos)
                        is not BEWaterWheelPenstock blockEntity
                )
                {
                    return [dropStack];
                }

                // Door drops are decided by the block entity, starting from the north-variant
                // stack.
                return blockEntity.getDrops(world, dropStack);
            }

            return [dropStack];
        }

        public override void OnBlockPlaced(
            IWorldAccessor world,
            BlockPos blockPos,
            ItemStack? byItemStack = null
        )
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);
        }

        public bool IsNormalModel()
        {
            // "output" counts as a normal model, so it uses the same snap-to-neighbour placement.
            return base.Variant["model"].Equals("normal") || base.Variant["model"].Equals("output");
        }

        public bool IsDoorModel()
        {
            return base.Variant["model"].Equals("door");
        }
    }
}
