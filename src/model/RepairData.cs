/*
 * A queued Repairer entry: the old block's id, a clone of the block and a copy of its position.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.model
{
    public class RepairData
    {
       public int Id;
        public Block OldBlock;
        public BlockPos Pos;
    }
}
