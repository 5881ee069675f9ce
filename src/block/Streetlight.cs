/*
 * Lets a player place a streetlight post on top of a block when the space up to the lantern spot
 * is empty, then add a streetlight lantern by right-clicking the post while holding a "lantern-up"
 * item. Placement, lantern insertion and breaking all find the lantern spot through GetLanternPos.
 * Breaking the post outside creative mode also breaks the lantern block there, before the post.
 */
using gates.src.blockentity;
using gates.src.util;
using medievalexpansion.src;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.block
{
    public class Streetlight : Block
    {
        public override bool TryPlaceBlock(
            IWorldAccessor world,
            IPlayer byPlayer,
            ItemStack itemstack,
            BlockSelection blockSel,
            ref string failureCode
        )
        {
            IBlockAccessor blockAccessor = world.BlockAccessor;
            BlockFacing blockFacing = Block.SuggestedHVOrientation(byPlayer, blockSel)[0];

            // Only a click on the top face of a block is accepted. Any other face, or a missing
            // position, refuses placement without setting failureCode.
            if (
                blockSel == null
                || blockSel.Position == null
                || blockSel.Face != BlockFacing.UP
            )
            {
                return false;
            }
            bool validPosition = this.BlockPositionsAvailable(
                blockFacing,
                blockSel.Position,
                world
            );
            if (!validPosition)
            {
                return false;
            }

            return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
        }

        public override bool OnBlockInteractStart(
            IWorldAccessor world,
            IPlayer byPlayer,
            BlockSelection blockSel
        )
        {
            // Any held stack goes to TryAddLantern, which checks the item itself. The method
            // returns true whether or not a lantern was added.
            ItemSlot activeHotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (!activeHotbarSlot.Empty)
            {
                this.TryAddLantern(activeHotbarSlot, byPlayer, blockSel);
            }
            return true;
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            base.OnBlockRemoved(world, pos);
        }

        private void TryAddLantern(
            ItemSlot slot,
            IPlayer toPlayer,
            BlockSelection blockSelection
        )
        {
            // Here the facing comes from the last part of the post's own block code. It does not
            // come from where the player stands, as it does during placement.
            BlockFacing blockFacing = BlockFacing.FromCode(base.LastCodePart());
            BlockPos lanternPos = this.GetLanternPos(blockFacing, blockSelection.Position);
            // The held item's code path must be exactly "lantern-up", and the lantern spot must
            // hold block id 0. Otherwise nothing happens and the slot is untouched.
            if (
                slot.Itemstack.Collectible.Code.Path == "lantern-up"
                && this.api.World.BlockAccessor.GetBlock(lanternPos).Id == 0
            )
            {
                this.api.Logger.Event(
                    "try placing lantern for streetlight, facing {0} ",
                    blockFacing
                );
                this.api.Logger.Event(
                    "Attributes {0} ",
                    slot.Itemstack.Attributes.ToString()
                );
                BlockStreetlightLantern blockStreetlightLantern =
                    this.api.World.GetBlock(CodeWithPath("streetlightlantern"))
                    as BlockStreetlightLantern;
                BlockSelection lanternSelection = new BlockSelection
                {
                    Position = lanternPos,
                    Face = blockFacing,
                    HitPosition = blockSelection.HitPosition
                };
                blockStreetlightLantern.DoPlaceBlock(
                    this.api.World,
                    toPlayer,
                    lanternSelection,
                    slot.Itemstack
                );
                // The item is taken out only after DoPlaceBlock has received the held stack.
                // MarkDirty then syncs the reduced slot.
                slot.TakeOut(1);
                slot.MarkDirty();
            }
        }

        /// <summary>
        /// Walks every block in the box between the post position and the lantern position. A
        /// single block with a non-zero id makes the result false.
        /// </summary>
        protected bool BlockPositionsAvailable(
            BlockFacing facing,
            BlockPos selectedPos,
            IWorldAccessor world
        )
        {
            bool available = true;
            BlockPos lanternPos = this.GetLanternPos(facing, selectedPos);
            world
                .BlockAccessor
                .WalkBlocks(
                    selectedPos,
                    lanternPos,
                    delegate(Block block, int x, int y, int z)
                    {
                        if (block.Id != 0)
                        {
                            available = false;
                        }
                    },
                    false
                );
            return available;
        }

        /// <summary>
        /// The offsets are fixed at 1 and 2, so for a given facing the lantern spot is always at
        /// the same place relative to the post.
        /// </summary>
        private BlockPos GetLanternPos(BlockFacing facing, BlockPos blockPosition)
        {
            return BlockPosCalculator.GetLeftToRightPositionVertical(1, 2, facing, blockPosition);
        }

        public override void OnBlockBroken(
            IWorldAccessor world,
            BlockPos pos,
            IPlayer byPlayer,
            float dropQuantityMultiplier = 1f
        )
        {
            // This runs only on the server, with no player or a player not in creative mode.
            if (
                world.Side == EnumAppSide.Server
                && (byPlayer == null || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
            )
            {
                // The block at the lantern spot is broken through its own OnBlockBroken only if it
                // is a BlockStreetlightLantern. Anything else there is ignored.
                BlockPos lanternPos = this.GetLanternPos(
                    BlockFacing.FromCode(base.LastCodePart()),
                    pos
                );
                (
                    world.BlockAccessor.GetBlock(lanternPos) as BlockStreetlightLantern
                )?.OnBlockBroken(world, lanternPos, byPlayer, dropQuantityMultiplier);
            }
            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }
    }
}
