/*
 * Tracks whether a block acts as a room cooler and, while it is cooling, keeps its position in the
 * shared list held by RoomRefridgePositionManager. On the server, Initialize reads the multiplier
 * from the general config and switches cooling on at once when the block's properties set
 * isAlwaysCooling. UpdateCooling is the one path that changes the flag: it adds or removes the
 * position, and on the server marks the block entity dirty so clients get the new state. Breaking
 * or removing the block clears the entry, and loading from tree attributes applies the saved state
 * again.
 */
using gates.src;
using medievalexpansion.src.businesslogic;
using medievalexpansion.src.busineslogic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace medievalexpansion.src.blockentity
{
    public class BEBehaviorRoomRefridge : BlockEntityBehavior, IRefrigeSource
    {
        /// <summary>
        /// Read from config only on the server; clients get it from the synced tree attributes.
        /// </summary>
        private float refridgeMultiplier;
        private bool isCooling;
        private bool isAlwaysCooling;
        public bool IsCooling
        {
            get { return isCooling; }
            set { isCooling = value; }
        }

        public BEBehaviorRoomRefridge(BlockEntity blockEntity) : base(blockEntity) { }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            if (api is ICoreServerAPI serverAPI)
            {
                refridgeMultiplier = FileManager.Instance(serverAPI).LoadGeneralConfig().RoomRefrigeMultiplier;
                // Not written to the tree attributes, so on a client this stays false and
                // GetRefrigeBonus there depends on the synced isCooling.
                isAlwaysCooling = properties["isAlwaysCooling"].AsBool(false);
                if (isAlwaysCooling)
                {
                    UpdateCooling(isAlwaysCooling, skipClientUpdate: false);
                }
            }
        }

        public void UpdateCooling(bool isCooling, bool skipClientUpdate)
        {
            IsCooling = isCooling;
            if (IsCooling)
            {
                // UpdateCooling runs again on every load and sync, so this check keeps a single
                // entry per position.
                if (!RoomRefridgePositionManager.Instance().RoomRefridgerPosition.Contains(Blockentity.Pos))
                {
                    RoomRefridgePositionManager.Instance().RoomRefridgerPosition.Add(Blockentity.Pos);
                }
            }
            else
            {
                // Removing a position that is not in the list changes nothing, so repeated calls
                // with false are harmless.
                RoomRefridgePositionManager.Instance().RoomRefridgerPosition.Remove(Blockentity.Pos);
            }

            // The null check covers calls that happen before Api is assigned, and only the server
            // pushes state to clients.
            if(Api != null && Api.Side == EnumAppSide.Server && !skipClientUpdate)
            {
                Blockentity.MarkDirty(false);
            }
        }

        /// <summary>
        /// A result of 1 leaves refrigeration unchanged; while cooling, the configured value is
        /// returned as is, for example 0.5 from the config gives 0.5.
        /// </summary>
        public float GetRefrigeBonus()
        {
            if(!isAlwaysCooling && !IsCooling)
            {
                return 1;
            }
            return refridgeMultiplier;
        }

        public override void OnBlockRemoved()
        {
            UpdateCooling(false, skipClientUpdate: false);
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer)
        {
            UpdateCooling(false, skipClientUpdate: false);
            base.OnBlockBroken(byPlayer);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("refridgeMultiplier", refridgeMultiplier);
            tree.SetBool("isCooling", isCooling);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            refridgeMultiplier = tree.GetFloat("refridgeMultiplier");
            isCooling = tree.GetBool("isCooling");
            // Applies the loaded flag through UpdateCooling so that the shared position list
            // agrees with the saved state on both sides.
            UpdateCooling(isCooling, skipClientUpdate: false);
        }
    }
}
