/*
 * Turns field and row offsets from a multiblock's model position into world positions for a
 * horizontal facing. Fields run sideways: east when facing north, south when facing east, west
 * when facing south, and north for any other facing. Rows run up, or forward along the facing.
 * Negative offsets step the other way, which DefineStartPosition uses to walk back to the model.
 * The Copy calls leave the given position unchanged.
 */
using Vintagestory.API.MathTools;

namespace gates.src.util
{
    public class BlockPosCalculator
    {
        /// <summary>
        /// Lifts by addHeight, moves addrow along the facing, then moves addField sideways. For
        /// example, facing north with field 2, row 1, height 1 from (0,0,0) gives (2,1,-1).
        /// </summary>
        public static BlockPos GetLeftToRightPositionVerticalAndHorizontal(int addField, int addrow, int addHeight,
            BlockFacing facing, BlockPos blockPos)
        {
            BlockPos toplaceRowAdd = blockPos.UpCopy(addHeight);
            if (facing == BlockFacing.NORTH)
            {
                toplaceRowAdd = toplaceRowAdd.NorthCopy(addrow);
                return toplaceRowAdd.EastCopy(addField);
            }

            if (facing == BlockFacing.EAST)
            {
                toplaceRowAdd = toplaceRowAdd.EastCopy(addrow);
                return toplaceRowAdd.SouthCopy(addField);
            }

            if (facing == BlockFacing.SOUTH)
            {
                toplaceRowAdd = toplaceRowAdd.SouthCopy(addrow);
                return toplaceRowAdd.WestCopy(addField);
            }

            toplaceRowAdd = toplaceRowAdd.WestCopy(addrow);
            return toplaceRowAdd.NorthCopy(addField);
        }

        /// <summary>
        /// Moves up by addHeight, then sideways. For example, facing east with field 1, height 2
        /// from (5,5,5) gives (5,7,6).
        /// </summary>
        public static BlockPos GetLeftToRightPositionVertical(int addField, int addHeight,
            BlockFacing facing, BlockPos blockPos)
        {
            BlockPos toplaceRowAdd = blockPos.UpCopy(addHeight);
            if (facing == BlockFacing.NORTH)
            {
                return toplaceRowAdd.EastCopy(addField);
            }

            if (facing == BlockFacing.EAST)
            {
                return toplaceRowAdd.SouthCopy(addField);
            }

            if (facing == BlockFacing.SOUTH)
            {
                return toplaceRowAdd.WestCopy(addField);
            }

            return toplaceRowAdd.NorthCopy(addField);
        }

        /// <summary>
        /// Same sideways rule, but rows move forward along the facing and there is no change in
        /// height.
        /// </summary>
        public static BlockPos GetLeftToRightPositionHorizontal(int addField, int addrow,
            BlockFacing facing, BlockPos blockPos)
        {
            if (facing == BlockFacing.NORTH)
            {
                return blockPos.NorthCopy(addrow).EastCopy(addField);
            }

            if (facing == BlockFacing.EAST)
            {
                return blockPos.EastCopy(addrow).SouthCopy(addField);
            }

            if (facing == BlockFacing.SOUTH)
            {
                return blockPos.SouthCopy(addrow).WestCopy(addField);
            }

            return blockPos.WestCopy(addrow).NorthCopy(addField);
        }
    }
}
