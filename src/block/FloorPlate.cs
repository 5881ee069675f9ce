/*
 * Floor block that can only be placed on a top face. Its collision box is flat and its selection
 * box is thin. On the server it passes every entity collision to its FloorPlateEntity.
 */
using gates.src.blockentity;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace gates.src.block
{
    public class FloorPlate : Block
    {
        public BlockFacing GetDirection()
        {
            // The facing comes from the "horizontalorientation" variant of the block code.
            return BlockFacing.FromCode(Variant["horizontalorientation"]);
        }

        public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack,
            BlockSelection blockSel, ref string failureCode)
        {
            if (blockSel == null || blockSel.Position == null || blockSel.Face != BlockFacing.UP)
            {
                return false;
            }

            return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing,
            Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
            FloorPlateEntity blockEntity = world.BlockAccessor.GetBlockEntity(pos) as FloorPlateEntity;
            // Only non-client sides forward the collision, so the block entity reacts once, on the
            // server.
            if (world.Side != EnumAppSide.Client)
            {
                blockEntity?.OnEntityCollide(entity);
            }
        }

        public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            // The box has zero height at the bottom of the block, so entities are not lifted but
            // still collide with it.
            return new Cuboidf[1] { new Cuboidf(0.0f, 0.0f, 0.0f, 1f, 0f, 1.0f) };
        }

        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            // A slightly raised box so players can still aim at the plate.
            return new Cuboidf[1] { new Cuboidf(0.0f, 0.0f, 0.0f, 1f, 0.06f, 1f) };
        }
    }
}
