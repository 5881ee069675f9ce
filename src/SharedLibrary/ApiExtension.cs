using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Util;

namespace SharedLibrary
{
    public static class ApiExtension
    {

        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename) where TConfig : new()
        {
            return LoadOrCreateModDataFile<TConfig>(api, filename, false);
        }
        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, string subFolder) where TConfig : new()
        {
            return LoadOrCreateModDataFile<TConfig>(api, filename, subFolder, false);
        }

        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, bool useWorldIdSubSubfolder) where TConfig : new()
        {
            return LoadOrCreateModDataFile<TConfig>(api, filename, null, useWorldIdSubSubfolder);
        }

        /// <summary>
        /// Path is subFolder/worldId/filename; a null or empty subFolder is left out. A load
        /// exception or null result stores fresh defaults over the file.
        /// </summary>
        public static TConfig LoadOrCreateModDataFile<TConfig>(this ICoreAPI api, string filename, string subFolder, bool useWorldIdSubSubfolder) where TConfig : new()
        {
            var list = new List<string>();
            if (!String.IsNullOrEmpty(subFolder))
            {
                list.Add(subFolder);
            }
            if (useWorldIdSubSubfolder)
            {
                // Uses the world seed as text, so each world gets its own folder.
                list.Add(api.GetWorldId());
            }
            list.Add(filename);
            var file = Path.Combine(list.ToArray());

            try
            {
                TConfig conf = api.LoadModConfig<TConfig>(file);

                // A null result falls through to defaults, the same as a failed load.
                if (conf != null)
                {
                    return conf;
                }
            }
            catch (Exception)
            {
                // Logs only the file name, not the combined path.
                api.World.Logger.Event("Failed loading file {0}. Will initialize new one", filename);
            }

            TConfig newControlConf = new TConfig();
            api.StoreModConfig<TConfig>(newControlConf, file);
            return newControlConf;
        }

        public static string GetWorldId(this ICoreAPI api)
        {
            // Null when api or World is null.
            return api?.World?.Seed.ToString();
        }

        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, string subFolder, bool useWorldIdSubSubfolder) where TData : new()
        {
            var list = new List<string>();
            if (!String.IsNullOrEmpty(subFolder))
            {
                list.Add(subFolder);
            }
            if (useWorldIdSubSubfolder)
            {
                list.Add(api.GetWorldId());
            }
            list.Add(filename);
            var file = Path.Combine(list.ToArray());

            // Store failures are logged, not rethrown, so callers cannot tell a save failed.
            try
            {
                api.StoreModConfig<TData>(data, file);
            }
            catch (Exception e)
            {
                api.World.Logger.LogRaw(EnumLogType.Error, $"Failed save file ({file}), error {e}.");
            }
        }

        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data) where TData : new()
        {
            api.SaveModDataFile(filename, data, null, false);
        }
        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, string subFolder) where TData : new()
        {
            api.SaveModDataFile(filename, data, subFolder, false);
        }
        public static void SaveModDataFile<TData>(this ICoreAPI api, string filename, TData data, bool useWorldIdSubSubfolder) where TData : new()
        {
            api.SaveModDataFile(filename, data, null, useWorldIdSubSubfolder);
        }

        /// <summary>
        /// The message is passed as the "{0}" argument so braces in it are not read as format
        /// placeholders.
        /// </summary>
        public static void LogRaw(this ILogger logger, EnumLogType logType, string message)
        {
            logger.Log(logType, "{0}", message);
        }
    }
}
