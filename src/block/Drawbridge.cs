/*
 * Drawbridge multiblock that spans a standing plane and a lying plane. It can only be placed on a
 * top face. The whole grid must be empty, and then the closed model variant is set down facing the
 * direction suggested for the player. Interacting with or removing a spacer is forwarded to the
 * model's position. Interaction on the model goes to the DrawbridgeEntity there.
 */
using System.Collections.Generic;
using gates.src.blockentity;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using gates.src.util;
using gates.src.model;
using medievalexpansion.src.util;

namespace gates.src.block
{
    public class Drawbridge : AbstractMultiBlock
    {
        public override List<OrientationEnum> GetSupportedOrientations()
        {
            return new List<OrientationEnum>() { OrientationEnum.VERTICAL, OrientationEnum.HORIZONTAL };
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack,
            BlockSelection blockSel, ref string failureCode)
        {
            IBlockAccessor blockAccessor = world.BlockAccessor;
            if (blockSel == null || blockSel.Position == null || blockSel.Face != BlockFacing.UP)
            {
                return false;
            }

            // The first entry of the suggested orientations is the horizontal facing.
            BlockFacing facing = SuggestedHVOrientation(byPlayer, blockSel)[0];
            //First Check if position can hold Door
            if (!BlockPositionsAvailable(FieldsToCheck(), RowsToCheck(), facing, blockSel.Position, world))
            {
                return false;
            }

            AssetLocation toplaceAssetLocation = CodeWithVariants(new Dictionary<string, string>
            {
                { "horizontalorientation", facing.Code },
                { "block", "model" },
                { "state", "closed" }
            });
            var blockToSetDown = blockAccessor.GetBlock(toplaceAssetLocation);
            // Sets the block directly instead of using base placement, so the item's variant is
            // ignored and the result is always the closed model.
            blockAccessor.SetBlock(blockToSetDown.BlockId, blockSel.Position);
            return true;
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!DoesBehaviorAllow(world, byPlayer, blockSel))
            {
                return true;
            }

            if (Code.ToString() == ModelBlock().Code.ToString())
            {
                DrawbridgeEntity blockEntity = this.GetBlockEntityOfInteraction<DrawbridgeEntity>(blockSel.Position, world);
                blockEntity?.OnBlockInteract();
            }
            else
            {
                // A spacer was clicked. The selection is moved to the origin and this method runs
                // again on the block there, which takes the model branch.
                List<SpacerHelper> list = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
                BlockPos blockPosStart = DefineStartPosition(blockSel.Position, list, ModelBlock());
                BlockSelection toInteract = blockSel.Clone();
                toInteract.Position = blockPosStart;
                this.GetBlock<Drawbridge>(blockPosStart, world).OnBlockInteractStart(world, byPlayer,toInteract);
            }


            return true;
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos blockPos)
        {
            base.OnBlockRemoved(world, blockPos);
            // Removing the model is handled by the base class. Removing a spacer calls the model's
            // OnBlockRemoved, which clears the whole grid.
            if (Code.ToString() != ModelBlock().Code.ToString())
            {
                List<SpacerHelper> list = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
                BlockPos blockPosStart = DefineStartPosition(blockPos, list, ModelBlock());
                this.GetBlock<Drawbridge>(blockPosStart, world)?.OnBlockRemoved(world, blockPosStart);
            }
        }
    }
}
