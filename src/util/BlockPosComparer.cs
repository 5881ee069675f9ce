/*
 * Compares BlockPos values by coordinates. A pair passing the == check is equal, and exactly one
 * null is unequal.
 */
using System.Collections.Generic;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.util
{
    class BlockPosComparer : IEqualityComparer<BlockPos>
    {
        public bool Equals(BlockPos objA, BlockPos objB) 
        {
            if(objA == objB)
            {
                return true;
            }
            else if(objA == null || objB == null)
            {
                return false;
            }
            else
            {
                // Both sides are non-null here, so all three coordinates must match.
                return (objA.X == objB.X && objA.Y == objB.Y && objA.Z == objB.Z);    
            }
        }

        public int GetHashCode(BlockPos pos)
        {
            // Hashing is delegated to BlockPos itself, and a null pos throws.
            return pos.GetHashCode();
        }
    }
}
