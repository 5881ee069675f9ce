/*
 * A pressure plate that toggles one neighbouring door, fence gate, portcullis or gate. When a
 * player steps on it, it swaps its own block to the "down" variant and opens the first closed
 * neighbour it finds. A 200 ms tick later swaps it back to "up" and closes that kind of neighbour
 * again, once no collision has been seen for the current wait time. On the server, Initialize
 * reads a general config and either removes the plate or takes the per-kind delays from it. The
 * pressing player is kept in byPlayer between press and release, and no neighbour is touched while
 * it is null.
 */
using gates.src.block;
using medievalexpansion.src.busineslogic;
using medievalexpansion.src.model;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;


namespace gates.src.blockentity
{
    public class FloorPlateEntity : BlockEntity
    {
        /// <summary>
        /// Elapsed world time of the latest collision by any entity, player or not, reset to 0 on
        /// release; the tick releases the plate once the world clock passes this value plus
        /// timeToWaitInMillis.
        /// </summary>
        long lastCollideMillisPlayer;
        public Block OwnBlock { get; private set; }

        /// <summary>
        /// How long the plate stays down after the last collision. It starts at 1500 and is
        /// overwritten by DoInteract with the delay for whichever neighbour kind it toggled; it is
        /// not reset on release, so the last value carries over to the next press.
        /// </summary>
        private long timeToWaitInMillis = 1500;
        /// <summary>
        /// Player who pressed the plate, set by DetermineIsPlayerOfEntity and cleared after
        /// release; it is handed to door and fence-gate interactions.
        /// </summary>
        private IPlayer byPlayer;


        /// <summary>
        /// Per-kind delays taken from the general config on the server and persisted with the tree
        /// attributes.
        /// </summary>
        private long VanillaFenceGateOpenedTimeMillis;
        private long VanillaDoorsOpenedTimeMillis;


        private bool IsDown()
        {
            return OwnBlock.Variant["state"] == "down";

        }

        private bool IsInState(Block block, string state)
        {
            return block.Variant["state"] == state;
        }



        /// <summary>
        /// Look up the sibling variants by changing only the state part of this block's code; both
        /// depend on OwnBlock having been set in Initialize.
        /// </summary>
        protected Block GetBlockByUpState()
        {
            return Api.World.BlockAccessor.GetBlock(OwnBlock.CodeWithVariant("state", "up"));
        }

        protected Block GetBlockByDownState()
        {
            return Api.World.BlockAccessor.GetBlock(OwnBlock.CodeWithVariant("state", "down"));
        }


        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // Cache the block at this position; the later state checks and variant lookups read
            // this field instead of the world.
            OwnBlock = api.World.BlockAccessor.GetBlock(Pos);

            if (api.Side == EnumAppSide.Server)
            {
                ICoreServerAPI serverApi = (ICoreServerAPI)api;
                // A missing config falls back to default settings.
                var generalconfig = FileManager.Instance(serverApi).LoadGeneralConfig() ?? new GeneralConfigData();

                // With floor plates disabled, the block is replaced by block id 0 and dropped as a
                // single item at the block's centre. The stack is built before SetBlock so it
                // still refers to this block, and returning here skips the tick listener.
                if (!generalconfig.EnableFloorPlates)
                {
                    var item = new ItemStack(OwnBlock, 1);

                    serverApi.World.BlockAccessor.SetBlock(0, Pos);
                    if (item?.Collectible != null)
                    {
                        serverApi.World.SpawnItemEntity(item, Pos.ToVec3d().Add(  .5,  .5,  .5));
                    }

                    return;
                }
                VanillaFenceGateOpenedTimeMillis = generalconfig.VanillaFenceGateOpenedTimeMillis;
                VanillaDoorsOpenedTimeMillis = generalconfig.VanillaDoorsOpenedTimeMillis;
            }

            // Polls for release every 200 ms; pressing happens in OnEntityCollide.
            this.RegisterGameTickListener(OnGameTick, 200);
        }





        private void OnGameTick(float tick)
        {
            // Only a pressed plate can be released. Example: a last collision at 10000 ms with a
            // 1500 ms wait releases on the first tick after 11500 ms.
            if (this.IsDown())
            {
                //auto close fencegate
                if (this.Api.World.ElapsedMilliseconds > this.lastCollideMillisPlayer + timeToWaitInMillis)
                {
                    this.lastCollideMillisPlayer = 0;
                    this.OwnBlock = GetBlockByUpState();
                    // ExchangeBlock swaps the block id at this position; the neighbour search then
                    // runs with isOpend true, so only a neighbour that is currently open gets
                    // toggled.
                    this.Api.World.BlockAccessor.ExchangeBlock(OwnBlock.BlockId, this.Pos);
                    SearchAndInteractWithState(true);
                    this.byPlayer = null;
                }


            }

        }

        private IPlayer DeterminePlayerOfEntiy(Entity entity)
        {
            IPlayer[] players = Api.World.AllPlayers;
            foreach (IPlayer player in players)
            {
                if (player.Entity == entity)
                {
                    return player;
                }
            }
            return null;
        }

        /// <summary>
        /// Besides answering, this stores the matching player in byPlayer, which the neighbour
        /// interaction that follows relies on.
        /// </summary>
        private bool DetermineIsPlayerOfEntity(Entity entity)
        {
            IPlayer[] players = Api.World.AllPlayers;
            foreach (IPlayer player in players)
                if (player.Entity == entity)
                {
                    this.byPlayer = player;
                    return true;
                }

            return false;

        }

        internal void OnEntityCollide(Entity entity)
        {
            // Any collision refreshes the timestamp and keeps a pressed plate down, but only a
            // player can press an up plate.
            this.lastCollideMillisPlayer = Api.World.ElapsedMilliseconds;

            if (!this.IsDown() && this.DetermineIsPlayerOfEntity(entity))
            {
                this.OwnBlock = GetBlockByDownState();
                Api.World.BlockAccessor.ExchangeBlock(OwnBlock.BlockId, this.Pos);
                // With isOpend false, only a neighbour that is currently closed is opened.
                SearchAndInteractWithState(false);
            }
        }


        /// <summary>
        /// Tries the four horizontal neighbours in the order north, east, south, west and stops at
        /// the first one DoInteract toggles, so at most one neighbour changes per press or release.
        /// </summary>
        private void SearchAndInteractWithState(bool isOpend)
        {
            if (byPlayer != null)
            {
                if (!this.DoInteract(Api.World.BlockAccessor.GetBlock(Pos.NorthCopy(1)), Pos.NorthCopy(1), isOpend))
                {
                    if (!this.DoInteract(Api.World.BlockAccessor.GetBlock(Pos.EastCopy(1)), Pos.EastCopy(1), isOpend))
                    {
                        if (!this.DoInteract(Api.World.BlockAccessor.GetBlock(Pos.SouthCopy(1)), Pos.SouthCopy(1), isOpend))
                        {
                            _ = this.DoInteract(Api.World.BlockAccessor.GetBlock(Pos.WestCopy(1)), Pos.WestCopy(1), isOpend);
                        }
                    }
                }
            }
            else
            {
                Api.World.Logger.VerboseDebug("tryInteract with neighbour-blockpositions skippen. ByPlayer was null");
            }
        }

        /// <summary>
        /// isOpend is the state a neighbour must already be in to be toggled. The method returns
        /// true only when it toggled something, and each successful branch also sets
        /// timeToWaitInMillis for that kind. Doors are found through the door behaviour before the
        /// block's class is checked.
        /// </summary>
        private bool DoInteract(Block block, BlockPos pos, bool isOpend)
        {

            var doorblock = BlockBehaviorDoor.getDoorAt(Api.World, pos);
            if (doorblock != null)
            {
                if (doorblock.Opened == isOpend)
                {
                    this.timeToWaitInMillis = VanillaDoorsOpenedTimeMillis;
                    if (Api.Side == EnumAppSide.Server)
                    {
                        // The sound matches the transition about to happen: an opened door plays
                        // its close sound.
                        this.Api.World.PlaySoundAt(doorblock.Opened ? doorblock.Block.GetBehavior<BlockBehaviorDoor>().CloseSound : doorblock.Block.GetBehavior<BlockBehaviorDoor>().OpenSound, pos.X, pos.Y, pos.Z, null);
                    }
                    doorblock.ToggleDoorState(this.byPlayer, !doorblock.Opened);
                    return true;
                }

            }
            else if (block is BlockFenceGate || block is BlockFenceGateRoughHewn)
            {
                var soundPath = "sounds/block/door";
                if (block is BlockFenceGateRoughHewn)
                {
                    soundPath = "sounds/block/hewnfancegate";
                }

                // Fence gates are checked through their state variant, "opened" or "closed".
                if (IsInState(block, isOpend ? "opened" : "closed"))
                {
                    this.timeToWaitInMillis = VanillaFenceGateOpenedTimeMillis;
                    BlockSelection clickPos = new BlockSelection { Position = pos };
                    if (Api.Side == EnumAppSide.Server)
                    {
                        this.Api.World.PlaySoundAt(new AssetLocation("game:" + soundPath), pos.X, pos.Y, pos.Z, null);
                    }
                    block.OnBlockInteractStart(Api.World, this.byPlayer, clickPos);
                    return true;
                }
            }
            else if (block is Portcullis || block is Gate)
            {
                // A multiblock keeps its state on its start block, so the check reads that block
                // rather than the touched neighbour; the interaction itself still goes to the
                // neighbour, with no player.
                BlockPos startOfGates = ((AbstractMultiBlock)block).FindStartPositionOfMultiblockByPos(pos);
                AbstractMultiBlock blockOfGate = (AbstractMultiBlock)this.Api.World.BlockAccessor.GetBlock(startOfGates);
                if (IsInState(blockOfGate, isOpend ? blockOfGate.GetOpenedStateString() : "closed"))
                {
                    // Portcullises and gates use a fixed 7000 ms hold that does not come from the
                    // config.
                    this.timeToWaitInMillis = 7000;
                    BlockSelection clickPos = new BlockSelection { Position = pos };
                    block.OnBlockInteractStart(Api.World, null, clickPos);
                    return true;


                }
            }
            return false;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);

            // Restores the two config-derived delays that ToTreeAttributes writes under the same
            // keys.
            this.VanillaDoorsOpenedTimeMillis = tree.GetLong("VanillaDoorsOpenedTimeMillis");

            this.VanillaFenceGateOpenedTimeMillis = tree.GetLong("VanillaFenceGateOpenedTimeMillis");

        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetLong("VanillaDoorsOpenedTimeMillis", this.VanillaDoorsOpenedTimeMillis);
            tree.SetLong("VanillaFenceGateOpenedTimeMillis", VanillaFenceGateOpenedTimeMillis);
        }








    }
}
