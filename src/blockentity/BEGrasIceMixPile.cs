/*
 * Keeps an item pile that cools its room while it holds anything and loses one item per configured
 * number of game hours. Only on the server does Initialize read those hours from the general
 * config, start the melt clock at the current calendar hour unless one was loaded, and tick
 * OnMeltTick every second. The melt clock is saved with the pile under lastMeltTotalHours.
 */
using medievalexpansion.src.busineslogic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace medievalexpansion.src.blockentity
{
    public class BEGrasIceMixPile : BlockEntityItemPile
    {
        /// <summary>
        /// Stays 8 on the client and until the server reads the config.
        /// </summary>
        private double hoursPerLayer = 8;
        /// <summary>
        /// Below zero means no clock yet; Initialize then sets it to the current hour, while a
        /// loaded value is kept.
        /// </summary>
        private double lastMeltTotalHours = -1;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api.Side != EnumAppSide.Server)
            {
                return;
            }

            hoursPerLayer = FileManager.Instance((ICoreServerAPI)api).LoadGeneralConfig().PileCoolingHoursPerLayer;
            if (lastMeltTotalHours < 0)
            {
                lastMeltTotalHours = api.World.Calendar.TotalHours;
            }

            RegisterGameTickListener(OnMeltTick, 1000);
            UpdateCooling();
        }

        public override bool OnPlayerInteract(IPlayer byPlayer)
        {
            bool changed = base.OnPlayerInteract(byPlayer);
            UpdateCooling();
            return changed;
        }

        /// <summary>Cools the room while the pile holds ice mix.</summary>
        internal void UpdateCooling()
        {
            // True while any item is left; a pile without the BEBehaviorRoomRefridge behaviour
            // does nothing here.
            GetBehavior<BEBehaviorRoomRefridge>()?.UpdateCooling(!inventory.Empty, skipClientUpdate: false);
        }

        /// <summary>One layer melts every PileCoolingHoursPerLayer game hours; the empty pile removes itself.</summary>
        private void OnMeltTick(float dt)
        {
            // The loop melts several items in one tick after a gap: started at hour 100, at hour
            // 120 with 8 per layer it melts at 108 and 116, leaving the clock at 116. The 1e-6
            // lets a gap of exactly hoursPerLayer count despite rounding.
            while (!inventory.Empty && Api.World.Calendar.TotalHours - lastMeltTotalHours >= hoursPerLayer - 1e-6)
            {
                inventory[0].TakeOut(1);
                // Adding hoursPerLayer instead of setting the clock to now keeps the leftover time
                // for the next item.
                lastMeltTotalHours += hoursPerLayer;
                MarkDirty(true);
            }

            if (inventory.Empty)
            {
                // Setting block id 0 removes the pile once its last item has melted.
                Api.World.BlockAccessor.SetBlock(0, Pos);
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            lastMeltTotalHours = tree.GetDouble("lastMeltTotalHours", lastMeltTotalHours);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetDouble("lastMeltTotalHours", lastMeltTotalHours);
        }
    }
}
