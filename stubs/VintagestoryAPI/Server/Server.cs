// Stand-in for Vintage Story's server API (Vintagestory.API.Server) and its config helpers (Vintagestory.API.Config).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Server
{
    public interface ICoreServerAPI : ICoreAPI
    {
        new IServerWorldAccessor World { get; }
        new IServerEventAPI Event { get; }
    }

    public interface IServerWorldAccessor : IWorldAccessor
    {
        List<GridRecipe> GridRecipes { get; }
        Dictionary<long, Entity> LoadedEntities { get; }
        void DespawnEntity(Entity entity, EntityDespawnData despawnData);
    }

    public interface IServerPlayer : IPlayer
    {
        void SendMessage(int groupId, string message, EnumChatType chatType, string data = null);
    }

    public enum EnumServerRunPhase { RunGame, ShutdownRunning }

    public delegate void BlockPlacedDelegate(IServerPlayer byPlayer, int oldblockId, BlockSelection blockSel, ItemStack withItemStack);

    public delegate bool TrySpawnEntityDelegate(IBlockAccessor blockAccessor, ref EntityProperties properties, Vec3d spawnPosition, long herdId);

    public interface IServerEventAPI : IEventAPI
    {
        event BlockPlacedDelegate DidPlaceBlock;
        event TrySpawnEntityDelegate OnTrySpawnEntity;
        void ServerRunPhase(EnumServerRunPhase runPhase, Action handler);
    }
}

namespace Vintagestory.API.Config
{
    public static class GlobalConstants
    {
        public const int GeneralChatGroup = 0;
    }

    public static class GamePaths
    {
        /// <summary>The data folder the server was started on.</summary>
        public static string DataPath;
        public static string ModConfig => Path.Combine(DataPath, "ModConfig");
    }

    /// <summary>Translations from each domain's lang/en.json; an unknown key comes back as itself.</summary>
    public static class Lang
    {
        private static readonly Dictionary<string, string> entries = new();

        internal static void Load(string domain, IDictionary<string, string> domainEntries)
        {
            foreach (var (key, value) in domainEntries) entries[domain + ":" + key.ToLowerInvariant()] = value;
        }

        public static string Get(string key, params object[] args)
        {
            string full = (key.Contains(':') ? key : "game:" + key).ToLowerInvariant();
            return entries.TryGetValue(full, out string value) ? string.Format(value, args) : key;
        }
    }
}

namespace Vintagestory.API.Util
{
    public delegate T CreateCachableObjectDelegate<T>();

    public static class ObjectCacheUtil
    {
        public static T GetOrCreate<T>(ICoreAPI api, string key, CreateCachableObjectDelegate<T> onRequireCreate)
        {
            if (api.ObjectCache.TryGetValue(key, out object cached) && cached is T value) return value;
            value = onRequireCreate();
            api.ObjectCache[key] = value;
            return value;
        }
    }

    public static class ArrayExtensions
    {
        /// <summary>Both arrays in one. As in the game, the first must exist; a missing second counts as empty.</summary>
        public static T[] Append<T>(this T[] array, T[] other) => array.Concat(other ?? Array.Empty<T>()).ToArray();

        public static void Fill<T>(this T[] array, T value) => Array.Fill(array, value);
    }
}
