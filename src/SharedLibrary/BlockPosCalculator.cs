/*
 * Maps a grid of fields and rows, anchored at one block, onto world positions for a facing, and
 * checks whether the box from the anchor to the grid's far corner holds only air.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace SharedLibrary
{
    public class BlockPosCalculator
    {
        /// <summary>
        /// Rows advance in the facing direction and fields to its clockwise side. For example,
        /// NORTH with addField 2 and addrow 1 gives one block north and two east. Any facing not
        /// named, UP and DOWN included, uses the WEST branch.
        /// </summary>
        public static BlockPos GetLeftToRightPositionHorizontal(int addField, int addrow, BlockFacing facing, BlockPos blockPos)
        {
            if (facing == BlockFacing.NORTH)
            {
                return blockPos.NorthCopy(addrow).EastCopy(addField);
            }
            else if (facing == BlockFacing.EAST)
            {
                return blockPos.EastCopy(addrow).SouthCopy(addField);
            }
            else if (facing == BlockFacing.SOUTH)
            {
                return blockPos.SouthCopy(addrow).WestCopy(addField);
            }
            else
            {
                return blockPos.WestCopy(addrow).NorthCopy(addField);
            }
        }

        public static bool GetBlocksAvailableHorizontal(int fields, int rows, BlockFacing facing, BlockPos selectedPos, IWorldAccessor world)
        {
            bool available = true;
            // The anchor counts as the first field and row, so a 3 by 2 grid reaches offsets 2 and
            // 1.
            BlockPos blockPos = GetLeftToRightPositionHorizontal(fields - 1, rows - 1, facing, selectedPos);
            world.BlockAccessor.WalkBlocks(selectedPos, blockPos, (block, x, y, z) =>
            {
                // Id 0 is air. One occupied block anywhere in the box makes the result false.
                if (block.Id != 0)
                {
                    available = false;
                }
            });
            return available;
        }


    }
}
