/*
 * Queues multiblock parts for replacement. Create builds the singleton and subscribes its DoRepair
 * to a static event. TryRepair stores a block and position keyed by position and raises the event
 * only for a new key. Each raise waits five seconds, then queues a main-thread task that drains
 * the queue one entry at a time. For each entry still unchanged in the world, the task clears
 * blocks across the new block's footprint and places the mod-domain block. Dispose drops the
 * instance, the API and all subscribers, and must run before another Create.
 */
using gates.src;
using gates.src.block;
using gates.src.util;
using medievalexpansion.src.model;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.util
{
    public class Repairer
    {


        public class RepairerArgs : EventArgs
        {
           public RepairData _data;
            public RepairerArgs( RepairData data)
            {
                _data = data;
            }

        }

        public delegate void DoRepairDelegate();
        public static event DoRepairDelegate doRepairHandler;

        public static Repairer Instance => instance;

        private static Repairer instance;

        ConcurrentDictionary<BlockPos, RepairData> blocks2Repair;
        private ICoreAPI api;
        /// <summary>
        /// Set while a drain runs, so an overlapping drain task does nothing.
        /// </summary>
        bool repairing;

        private Repairer(ICoreAPI api)
        {
            this.api = api;
            this.blocks2Repair = new ConcurrentDictionary<BlockPos, RepairData>();

            // Every raise starts its own delayed drain. When several repairs come within five
            // seconds, the first drain empties the queue and the later drains find it empty.
            doRepairHandler += async () => { await DoRepair(); };
        }

        private Task DoRepair()
        {
            return Task.Run(async () =>
            {
                await Task.Delay(5000);
                // If Dispose ran during the delay, api is null and nothing is queued.
                api?.Event.EnqueueMainThreadTask(() =>
                {
                    if (!repairing)
                    {
                        repairing = true;
                        while (blocks2Repair.Count > 0)
                        {

                            // The loop takes the first entry and breaks. The entry is removed
                            // whether the repair succeeded or threw, so a failing entry cannot
                            // repeat forever.
                            foreach (KeyValuePair<BlockPos,RepairData> pair in blocks2Repair)
                            {

                                try
                                {
                                    RepairData(pair.Value);
                                }
                                catch (Exception e)
                                {
                                    api.World.Logger.Error("## Repair of {0} failed: {1}", pair.Value.OldBlock.Code, e);
                                }
                                blocks2Repair.TryRemove(pair.Key, out _);
                                break;
                            }

                        }
                        repairing = false;
                    }
                }, "medievalexpansion-repair");
            });
        }

        public static void Dispose()
        {
            if(instance != null)
            {
                instance.api = null;
                instance = null;
            }
            doRepairHandler = null;
        }

        /// <summary>
        /// This replaces any existing instance without disposing it.
        /// </summary>
        public static void Create( ICoreAPI api)
        {
            instance = new Repairer(api);
            
        }

        /// <summary>
        /// Try to store Block for a repair. The stored block is replaced through a Multiblock shortly afterwards.
        /// </summary>
        /// <param name="oldBlock">Old block that should substitute through a Multiblock</param>
        /// <param name="pos">The Blockpos relative to the MultiBlock Position</param>
        internal void TryRepair(Block oldBlock, BlockPos pos)
        {
            RepairData data = new RepairData();
            data.Id = oldBlock.Id;
            data.OldBlock  = oldBlock.Clone();
            data.Pos = pos.Copy();
            // A position already queued is dropped and raises no event.
            if (blocks2Repair.TryAdd(pos, data))
            {
                
                doRepairHandler.Invoke();
            }
            
        }

        private void RepairData(RepairData repairData)
        {
            // The entry is skipped if the block at the position no longer has the stored code.
            if (!api.World.BlockAccessor.GetBlock(repairData.Pos).Code.ToString().Equals(repairData.OldBlock.Code.ToString()))
            {
                return;

            }
            api.World.Logger.Notification("## Reparing block: " + repairData.OldBlock.Code.ToString());



             
            List<string> parts = repairData.OldBlock.Code.Path.Split('-').ToList();

            // A null result, or a code with fewer than four parts, throws. The drain loop catches
            // and logs it, then removes the entry.
            AbstractMultiBlock newBlock = EmitNewBlock(repairData.OldBlock);

            // The facing is the fifth dash-separated part if there are five, otherwise the fourth.
            // For example, "a-b-c-north" gives "north".
            BlockFacing facing  = BlockFacing.FromCode(parts.Count == 5 ? parts[4] : parts[3]);

            BlockPos toPos = null;

            // Supporting both orientations takes priority over vertical-only, then
            // horizontal-only. With neither, nothing is cleared, but the new block is still
            // placed.
            if(newBlock.GetSupportedOrientations().Contains(OrientationEnum.VERTICAL) && newBlock.GetSupportedOrientations().Contains(OrientationEnum.HORIZONTAL) )
            {
                api.World.Logger.Notification("going to Both field {0} rows {1} facing {2} ", newBlock.LastFieldIndex(), newBlock.LastrowIndex(), facing.ToString()  );
                toPos = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(newBlock.LastFieldIndex(), newBlock.LastrowIndex(), newBlock.LastrowIndex(), facing, repairData.Pos);
            }
            else if(newBlock.GetSupportedOrientations().Contains(OrientationEnum.VERTICAL))
            {
                api.World.Logger.Notification("going to Vertical field {0} rows {1} facing {2} ", newBlock.LastFieldIndex(), newBlock.LastrowIndex(), facing.ToString());
                toPos = BlockPosCalculator.GetLeftToRightPositionVertical(newBlock.LastFieldIndex(), newBlock.LastrowIndex(), facing, repairData.Pos);
            }
            else if (newBlock.GetSupportedOrientations().Contains(OrientationEnum.HORIZONTAL))
            {
                api.World.Logger.Notification("going horizontal to field {0} rows {1} facing {2}", newBlock.LastFieldIndex(), newBlock.LastrowIndex(), facing.ToString());
                toPos = BlockPosCalculator.GetLeftToRightPositionHorizontal(newBlock.LastFieldIndex(), newBlock.LastrowIndex(),facing, repairData.Pos);
            }

            if(toPos != null )
            {
                List<BlockPos> listToClear = new List<BlockPos>();
                // Every non-air block in the box, including the old block at the anchor, loses its
                // block entity and becomes air before the new block is set.
                api.World.BlockAccessor.WalkBlocks(repairData.Pos, toPos, (block, x, y, z) =>
                {
                    BlockPos pos = new BlockPos(x, y, z);
                    if (block.Id != 0)
                    {
                        
                            
                        listToClear.Add(pos);

                        
                        api.World.Logger.Notification("## removing old spacer-block : " + block.Code.ToString());
                        api.World.BlockAccessor.RemoveBlockEntity(pos);
                        api.World.BlockAccessor.SetBlock(0,pos);
                        
                    }
                });

            }


            api.World.Logger.Notification("## Determined new block: " + newBlock.Code.ToString());

            api.World.BlockAccessor.SetBlock(newBlock.BlockId, repairData.Pos);

        }

        private AbstractMultiBlock EmitNewBlock(Block oldBlock)
        {
            // The old block's path is kept, but its domain is replaced with MOD_ID.
            AssetLocation newCode  = new AssetLocation(MedievalExpansionMod.MOD_ID, oldBlock.Code.Path);

            return api.World.BlockAccessor.GetBlock(newCode) as AbstractMultiBlock;
            
           
        }
    }
}
