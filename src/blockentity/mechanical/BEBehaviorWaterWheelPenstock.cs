/*
 * Runs a server timer that keeps each penstock's Watered flag in step with its surroundings and
 * makes the output end place or clear falling water. A door-model penstock becomes watered when
 * the block in front holds water above level 2 and the door is open. Every other model copies
 * Watered from the penstock in its Facing direction, so a change travels along the chain one
 * penstock per tick. The entity is marked dirty only when Watered actually changes.
 */
using gates.src;
using medievalexpansion.src.util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;


namespace medievalexpansion.src.blockentity.mechanical
{
    public class BEBehaviorWaterWheelPenstock : BlockEntityBehavior
    {
        /// <summary>
        /// Stays 0 on the client, where no timer is registered, so OnBlockBroken only unregisters a
        /// real listener.
        /// </summary>
        private long gametickId;
        private BEWaterWheelPenstock bewwp;
        private bool beforeState = false;

        private int spreadDelay = 250;

        public BEBehaviorWaterWheelPenstock(BlockEntity blockentity) : base(blockentity)
        {
        }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            GetBlockEntityPenstock();
            // Interval in milliseconds, read from the behavior's JSON properties and replacing the
            // default of 250.
            spreadDelay = properties["spreadDelay"].AsInt();
           
            if (api.Side == EnumAppSide.Server)
            { 
                gametickId = Blockentity.RegisterGameTickListener(OnDelayedWaterUpdateCheck, spreadDelay);
            }

        }

        private void OnDelayedWaterUpdateCheck(float tick)
        {
            // The output model acts on its current Watered flag before refreshing it, so its water
            // lags one tick behind the chain.
            if (GetBlockEntityPenstock().IsDoorModel)
            {
                TryDetectWaterOnDoor();
            }
            else if (Blockentity.Block.Variant["model"].Equals("output"))
            {
                TryOutputWater();
                TryDetectWateredPenstock();
            }
            else
            {
                TryDetectWateredPenstock();
            }
        }

        private void TryOutputWater()
        {
            // Water leaves on the side opposite Facing, away from the penstock it copies from.
            BlockPos frontPos = GetBlockEntityPenstock().Pos.AddCopy(GetBlockEntityPenstock().Facing.Opposite);
            BlockPos downPos = GetBlockEntityPenstock().Pos.AddCopy(BlockFacing.DOWN);
            // Built from the first letter of the down facing's code plus the suffix -7.
            AssetLocation assetLocationWater = new AssetLocation("game:water-" + BlockFacing.DOWN.Code[0] + "-7");
            if (GetBlockEntityPenstock().Watered)
            {
                BlockSelection target = new BlockSelection();
                target.Position = downPos;
                target.Face = GetBlockEntityPenstock().Facing.Opposite;
                BlockWaterfall blockWaterfall = Api.World.BlockAccessor.GetBlock(assetLocationWater) as BlockWaterfall;
                string err = "0";
                // Placement goes through the waterfall block's own checks, with no player, aimed
                // at the cell below; it is skipped when the code does not resolve to a
                // BlockWaterfall or placement is refused.
                if (blockWaterfall != null && blockWaterfall.CanPlaceBlock(Api.World, null, target, ref err))
                {
                    blockWaterfall.DoPlaceBlock(Api.World, null, target, new ItemStack());
                }
            }
            else
            {
                // When dry, matching water is removed from the fluid layer below and in front by
                // setting block id 0 there.
                Block destWaterBlock = Api.World.BlockAccessor.GetBlock(downPos, 2);
                if (destWaterBlock.Code.FirstPathPart(0).StartsWith("water-") && destWaterBlock.Code.Path.EndsWith("-7"))
                {
                    Api.World.BlockAccessor.SetBlock(0, downPos, 2);
                }

                Block targetBlock = Api.World.BlockAccessor.GetBlock(frontPos);
                if (targetBlock.Code.FirstPathPart(0).StartsWith("water-") && targetBlock.Code.Path.EndsWith("-7"))
                {
                    Api.World.BlockAccessor.SetBlock(0, frontPos, 2);
                }
            }
        }

        private void TryDetectWateredPenstock()
        {
            BlockPos frontPos = GetBlockEntityPenstock().Pos.AddCopy(GetBlockEntityPenstock().Facing);

            BEWaterWheelPenstock frontPenstock = Api.World.BlockAccessor.GetBlockEntity(frontPos) as BEWaterWheelPenstock;
            if (frontPenstock != null)
            {
                // Here beforeState means the flag is about to change.
                beforeState = GetBlockEntityPenstock().Watered != frontPenstock.Watered;
                GetBlockEntityPenstock().Watered = frontPenstock.Watered;
            }
            else
            {
                // With no penstock ahead the flag drops to false, and its old value differs from
                // false exactly when it was true, so it still marks a change.
                beforeState = GetBlockEntityPenstock().Watered;
                GetBlockEntityPenstock().Watered = false;
            }
            if (beforeState)
            {
                GetBlockEntityPenstock().MarkDirty(true);
            }
        }

        private void TryDetectWaterOnDoor()
        {
            BlockPos frontPos = GetBlockEntityPenstock().Pos.AddCopy(GetBlockEntityPenstock().Facing);
            Block dorBlockWater = Api.World.BlockAccessor.GetBlock(frontPos);
            beforeState = GetBlockEntityPenstock().Watered;
            // Liquid level 3 or more counts; level 2 does not.
            if (dorBlockWater.Code.Path.StartsWith("water-") && dorBlockWater.LiquidLevel > 2 && GetBlockEntityPenstock().IsOpen)
            {
                GetBlockEntityPenstock().Watered = true;
            }
            else
            {
                GetBlockEntityPenstock().Watered = false;
            }
            if (beforeState != GetBlockEntityPenstock().Watered)
            {
                GetBlockEntityPenstock().MarkDirty(true);
            }
        }

        private BEWaterWheelPenstock GetBlockEntityPenstock()
        {
            // Caches the cast; it stays null when the owning entity is not a BEWaterWheelPenstock.
            if (bewwp == null)
            {
                bewwp = Blockentity as BEWaterWheelPenstock;
            }
            return bewwp;
        }

        public override void OnBlockBroken(IPlayer byPlayer)
        {
            if (gametickId != 0)
            {
                Api.World.UnregisterGameTickListener(gametickId);
            }
            base.OnBlockBroken(byPlayer);
        }
    }
}
