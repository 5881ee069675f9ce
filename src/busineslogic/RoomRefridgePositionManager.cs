/*
 * Holds one shared list of block positions that BEBehaviorRoomRefridge fills while its blocks are
 * cooling. Instance creates the list on first use. Dispose empties it but keeps the object, so
 * later callers start from an empty list.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.busineslogic
{
    internal class RoomRefridgePositionManager
    {
        private List<BlockPos> roomRefridgerPosition;
        /// <summary>
        /// The list itself is exposed, so callers add and remove entries directly and must avoid
        /// duplicates on their own.
        /// </summary>
        public List<BlockPos> RoomRefridgerPosition => roomRefridgerPosition;

        public static RoomRefridgePositionManager Instance()
        {
            RoomRefridgePositionManager i = instance.Value;
            if (i.roomRefridgerPosition == null)
            {
                i.roomRefridgerPosition = new List<BlockPos>();
            }

            return i;
        }

        public static void Dispose()
        {
            if (instance.Value.roomRefridgerPosition != null)
            {
                instance.Value.roomRefridgerPosition.Clear();
            }
        }

        private static Lazy<RoomRefridgePositionManager> instance = new Lazy<RoomRefridgePositionManager>(() => new RoomRefridgePositionManager());
    }
}
