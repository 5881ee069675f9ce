/*
 * Serves as one process-wide object that reads and writes this mod's JSON data files through the
 * server API. Instance returns the lazily created object and keeps the first server API passed to
 * it. Dispose clears that API so the next Instance call stores a new one. The general config comes
 * from config.json, which is created if absent. Waterwheel settings live in one file per
 * WaterwheelType, and default-filling methods rewrite a file only when they changed something.
 */
using System;
using System.Collections.Generic;
using SharedLibrary;
using Vintagestory.API.Server;
using gates.src; // For MOD_ID
using medievalexpansion.src.model;
using medievalexpansion.src.util;

namespace medievalexpansion.src.busineslogic
{
    internal class FileManager
    {
        public static string GENERAL_CONFIG = "config.json";
        /// <summary>
        /// {0} is filled with the lower-cased enum name, for example OVERSHOT gives
        /// waterwheelconfig.overshot.json.
        /// </summary>
        public static string WATERWHEEL_TYPE_CONFIG_FILE_NAME = "waterwheelconfig.{0}.json";

        private ICoreServerAPI serverAPI;

        public static FileManager Instance(ICoreServerAPI serverAPI)
        {
            FileManager i = instance.Value;
            // Only the first non-null API is kept. Later calls with a different API still get the
            // stored one until Dispose runs.
            if (i.serverAPI == null)
            {
                i.serverAPI = serverAPI;
            }

            return i;
        }

        public static void Dispose()
        {
            if (instance.Value.serverAPI != null)
            {
                instance.Value.serverAPI = null;
            }
        }

        /// <summary>
        /// Loading and saving again writes the file back from the full GeneralConfigData object,
        /// with defaults used when loading yields null.
        /// </summary>
        internal void EnsureNewToggleKeys()
        {
            GeneralConfigData generalConfigData = LoadGeneralConfig() ?? new GeneralConfigData();
            serverAPI.SaveModDataFile(GENERAL_CONFIG, generalConfigData, MedievalExpansionMod.MOD_ID);
        }

        public void CreateDefaultPowerData()
        {
            foreach (WaterwheelType waterwheelType in (WaterwheelType[])Enum.GetValues(typeof(WaterwheelType)))
            {
                string fileName = string.Format(WATERWHEEL_TYPE_CONFIG_FILE_NAME, waterwheelType.ToString().ToLower());
                WaterwheelPowerData waterwheelPowerData = serverAPI.LoadOrCreateModDataFile<WaterwheelPowerData>(fileName, MedievalExpansionMod.MOD_ID);
                // A MaxStrength of -1 marks a file without settings. Only then are defaults
                // written, so edited values are left alone.
                if (waterwheelPowerData.MaxStrength == -1f)
                {
                    switch (waterwheelType)
                    {
                        case WaterwheelType.OVERSHOT:
                            waterwheelPowerData.MaxStrength = 85f;
                            waterwheelPowerData.TorqueBonus = 1f; break;
                        case WaterwheelType.BREASTSHOT:
                            waterwheelPowerData.MaxStrength = 45f;
                            waterwheelPowerData.TorqueBonus = 0;
                            break;
                        case WaterwheelType.UNDERSHOT:
                            waterwheelPowerData.MaxStrength = 30f;
                            waterwheelPowerData.TorqueBonus = 0;
                            break;
                        // Any enum value not listed above gets zero strength and no torque bonus.
                        default:
                            waterwheelPowerData.MaxStrength = 0;
                            waterwheelPowerData.TorqueBonus = 0;
                            break;
                    }
                    serverAPI.SaveModDataFile(fileName, waterwheelPowerData, MedievalExpansionMod.MOD_ID);
                }
            }
        }

        internal void CreateDefaultGeneralConfig()
        {
            bool hasConfigProblem = false;
            GeneralConfigData generalConfig = LoadGeneralConfig();
            // Each check resets only a negative value to its default and flags a save. A value of
            // zero is kept.
            if (generalConfig.WaterWheelDamageMultiplier < 0)
            {
                serverAPI.Logger.Warning("Medieval expansion mod detected invalid value for WaterWheelDamageModifier, auto restore valid value");
                generalConfig.WaterWheelDamageMultiplier = 1;
                hasConfigProblem = true;
            }
            if (generalConfig.RoomRefrigeMultiplier < 0)
            {
                serverAPI.Logger.Warning("Medieval expansion mod detected invalid value for RoomRedrigeBonus, auto restore valid value");
                generalConfig.RoomRefrigeMultiplier = 0.5f;
                hasConfigProblem = true;
            }
            if (generalConfig.PileCoolingHoursPerLayer < 0)
            {
                serverAPI.Logger.Warning("Medieval expansion mod detected invalid value for PileCoolingHoursPerLayer, auto restore valid value");
                generalConfig.PileCoolingHoursPerLayer = 8;
                hasConfigProblem = true;
            }
            if (generalConfig.VanillaFenceGateOpenedTimeMillis < 0)
            {
                serverAPI.Logger.Warning("Medieval expansion mod detected invalid value for VanillaFenceGateOpenedTimeMillis, auto restore valid value");
                generalConfig.VanillaFenceGateOpenedTimeMillis = 2500;
                hasConfigProblem = true;
            }
            if (generalConfig.VanillaDoorsOpenedTimeMillis < 0)
            {
                serverAPI.Logger.Warning("Medieval expansion mod detected invalid value for VanillaDoorsOpenedTimeMillis, auto restore valid value");
                generalConfig.VanillaDoorsOpenedTimeMillis = 7000;
                hasConfigProblem = true;
            }
            // The file is written once, however many values were corrected.
            if (hasConfigProblem)
            {
                serverAPI.SaveModDataFile(GENERAL_CONFIG, generalConfig, MedievalExpansionMod.MOD_ID);
            }
        }

        public GeneralConfigData LoadGeneralConfig()
        {
            return serverAPI.LoadOrCreateModDataFile<GeneralConfigData>(GENERAL_CONFIG, MedievalExpansionMod.MOD_ID);
        }

        internal Dictionary<WaterwheelType, WaterwheelPowerData> LoadWaterwheelsPowerData()
        {
            Dictionary<WaterwheelType, WaterwheelPowerData> dictionary = new Dictionary<WaterwheelType, WaterwheelPowerData>();
            foreach (WaterwheelType waterwheelType in (WaterwheelType[])Enum.GetValues(typeof(WaterwheelType)))
            {
                // Every call reads each file again, creating missing ones, with no caching between
                // calls.
                dictionary.Add(waterwheelType, serverAPI.LoadOrCreateModDataFile<WaterwheelPowerData>(string.Format(WATERWHEEL_TYPE_CONFIG_FILE_NAME, waterwheelType.ToString().ToLower()), MedievalExpansionMod.MOD_ID));
            }
            return dictionary;
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the single instance on first access, once, even
        /// under concurrent calls.
        /// </summary>
        private static Lazy<FileManager> instance = new Lazy<FileManager>(() => new FileManager());
    }
}
