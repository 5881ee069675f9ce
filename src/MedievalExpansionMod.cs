/*
 * Registers the mod's block, block entity, behavior and item classes under string names, applies
 * Harmony patches once, and sets up the singletons that live for a session. Start runs on both
 * client and server. The client side creates the room refrigeration position manager and disposes
 * it when the player leaves the world. The server side creates the repairer, prepares the config
 * and power data files, and creates the same position manager. On server shutdown those singletons
 * and the water wheel helper are disposed, so their Instance or Create calls must run again on the
 * next start.
 */
using medievalexpansion.src.busineslogic;
using medievalexpansion.src.interfaces;
using medievalexpansion.src.util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace gates.src
{
    public class MedievalExpansionMod : ModSystem
    {
        public static string MOD_ID = "medievalexpansion";
        /// <summary>
        /// The mod id followed by a colon, the prefix form of an asset domain.
        /// </summary>
        public static string ASSET_DOMAIN = MOD_ID + ":";

        /// <summary>
        /// Set only in StartServerSide; stays null on a pure client.
        /// </summary>
        private ICoreServerAPI sapi;


        /// <summary>
        /// Runs on both sides, so every class registered here is known to client and server alike.
        /// The string names are the class names that block and item assets refer to.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            api.RegisterBlockClass("BlockGrasIceMixPile",
                typeof(medievalexpansion.src.block.BlockGrasIceMixPile));
            api.RegisterBlockEntityClass("BEGrasIceMixPile",
                typeof(medievalexpansion.src.blockentity.BEGrasIceMixPile));
            api.RegisterBlockEntityBehaviorClass("BEBehaviorRoomRefridge",
                typeof(medievalexpansion.src.blockentity.BEBehaviorRoomRefridge));

            api.RegisterBlockClass("BlockFireBrazier",
                typeof(medievalexpansion.src.block.BlockFireBrazier));
            api.RegisterBlockEntityClass("BEFireBrazier",
                typeof(medievalexpansion.src.blockentity.BEFireBrazier));

            // Portcullis, gate, drawbridge and floor plate types live in the gates namespace; the
            // other types live under medievalexpansion.
            api.RegisterBlockClass("Portcullis", typeof(gates.src.block.Portcullis));
            api.RegisterBlockEntityClass("PortcullisEntity",
                typeof(gates.src.blockentity.PortcullisEntity));

            api.RegisterBlockClass("Gate",
                typeof(gates.src.block.Gate));
            api.RegisterBlockEntityClass("GateEntity",
                typeof(gates.src.blockentity.GateEntity));


            api.RegisterBlockClass("Drawbridge",
                typeof(gates.src.block.Drawbridge));
            api.RegisterBlockEntityClass("DrawbridgeEntity",
                typeof(gates.src.blockentity.DrawbridgeEntity));

            api.RegisterBlockClass("Streetlight",
                typeof(medievalexpansion.src.block.Streetlight));
            api.RegisterBlockClass("BlockStreetLightLantern",
                typeof(medievalexpansion.src.block.BlockStreetlightLantern));
            api.RegisterBlockEntityClass("BEStreetLightLantern",
                typeof(medievalexpansion.src.blockentity.BEStreetlightLantern));

            api.RegisterBlockClass("WaterWheel",
                typeof(medievalexpansion.src.block.mechanical.WaterWheel));
            api.RegisterBlockEntityClass("BEWaterWheel",
                typeof(medievalexpansion.src.blockentity.mechanical.BEWaterWheel));
            api.RegisterBlockEntityBehaviorClass("BEBehaviorWaterWheel",
                typeof(medievalexpansion.src.blockentity.mechanical.BEBehaviorWaterWheel));
            api.RegisterBlockClass("WaterWheelPenstock",
                typeof(medievalexpansion.src.block.mechanical.WaterWheelPenstock));
            api.RegisterBlockEntityClass("BEWaterWheelPenstock",
                typeof(medievalexpansion.src.blockentity.mechanical.BEWaterWheelPenstock));
            api.RegisterBlockEntityBehaviorClass("BEBehaviorWaterWheelPenstock",
                typeof(medievalexpansion.src.blockentity.mechanical.BEBehaviorWaterWheelPenstock));

            api.RegisterItemClass("ItemRepairKit",
                typeof(medievalexpansion.src.item.ItemRepairKit));

            api.RegisterItemClass("ItemGrasIceMix",
                typeof(medievalexpansion.src.item.ItemGrasIceMix));

            api.RegisterBlockClass("FloorPlate", typeof(gates.src.block.FloorPlate));
            api.RegisterBlockEntityClass("FloorPlateEntity",
                typeof(gates.src.blockentity.FloorPlateEntity));


            api.World.Logger.Event("Medieval Expansion Mod Patch v1.3.4 loading");

            var harmony = new HarmonyLib.Harmony("de.syvolor.medievalexpansion.patch");
            // Harmony patches are process-wide, and Start can run for both sides in one process.
            // The HasAnyPatches check keeps PatchAll from applying the same patches twice.
            if (!HarmonyLib.Harmony.HasAnyPatches(harmony.Id)) harmony.PatchAll();
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            // Creates the singleton before any room refrigeration behavior on the client asks for
            // it.
            RoomRefridgePositionManager.Instance();
            api.Event.LeftWorld += OnWorldLeft;
        }

        private void OnWorldLeft()
        {
            // Drops the client-side manager so the next world starts with a fresh instance.
            RoomRefridgePositionManager.Dispose();
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            this.sapi = api;

            Repairer.Create(api);
            // The default general config is written first, then the toggle-key step runs, then the
            // default power data is written.
            FileManager.Instance(api).CreateDefaultGeneralConfig();
            FileManager.Instance(api).EnsureNewToggleKeys();
            FileManager.Instance(api).CreateDefaultPowerData();
            RoomRefridgePositionManager.Instance();

            // Registers cleanup for the shutdown phase instead of overriding Dispose.
            sapi.Event.ServerRunPhase(EnumServerRunPhase.ShutdownRunning, OnShutDown);
        }

        private void OnShutDown()
        {
            Repairer.Dispose();
            FileManager.Dispose();
            WaterwheelHelper.Dispose();
            RoomRefridgePositionManager.Dispose();
        }
    }
}
