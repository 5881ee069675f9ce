// Stand-in for Vintage Story's API (Vintagestory.API.Common): the core types a mod's code sees.
// Written from the mod's callers and ../shared/standin.md; it is not the game's source.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common
{
    public class AssetLocation : IEquatable<AssetLocation>
    {
        public string Domain { get; set; }
        public string Path { get; set; }

        public AssetLocation(string domainAndPath)
        {
            int i = domainAndPath.IndexOf(':');
            Domain = i < 0 ? "game" : domainAndPath.Substring(0, i).ToLowerInvariant();
            Path = (i < 0 ? domainAndPath : domainAndPath.Substring(i + 1)).ToLowerInvariant();
        }

        public AssetLocation(string domain, string path)
        {
            Domain = (domain ?? "game").ToLowerInvariant();
            Path = path.ToLowerInvariant();
        }

        public string FirstPathPart(int posFromLeft = 0) => Path.Split('/')[posFromLeft];
        public AssetLocation Clone() => new(Domain, Path);
        public bool Equals(AssetLocation other) => other != null && other.Domain == Domain && other.Path == Path;
        public override bool Equals(object obj) => Equals(obj as AssetLocation);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => Domain + ":" + Path;
    }

    public enum EnumAppSide { Server = 1, Client = 2 }

    public static class EnumAppSideExtensions
    {
        public static bool IsServer(this EnumAppSide side) => side == EnumAppSide.Server;
        public static bool IsClient(this EnumAppSide side) => side == EnumAppSide.Client;
    }

    public enum EnumHandling { PassThrough, Handled, PreventDefault, PreventSubsequent }
    public enum EnumHandHandling { NotHandled, Handled, PreventDefault, PreventDefaultAction }
    public enum EnumGameMode { Guest, Survival, Creative }
    public enum EnumItemClass { Block, Item }
    public enum EnumChatType { Notification, OwnMessage, OthersMessage }
    public enum EnumIgniteState { NotIgnitable, NotIgnitablePreventDefault, Ignitable, IgniteNow }
    public enum EnumLogType { Event, Notification, Warning, Error, Debug, VerboseDebug }

    public delegate bool ActionConsumable<T1, T2>(T1 t1, T2 t2);

    public interface ILogger
    {
        void Log(EnumLogType logType, string format, params object[] args);
        void Event(string format, params object[] args);
        void Notification(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Error(string format, params object[] args);
        void Debug(string format, params object[] args);
        void VerboseDebug(string format, params object[] args);
    }

    /// <summary>Prints each line to the console and keeps it in Lines.</summary>
    public class Logger : ILogger
    {
        private readonly string side;
        public readonly List<string> Lines = new();

        public Logger(string side) { this.side = side; }

        public void Log(EnumLogType logType, string format, params object[] args)
        {
            string line = $"[{side} {logType}] " + (args == null || args.Length == 0 ? format : string.Format(format, args));
            lock (Lines) Lines.Add(line);
            Console.WriteLine(line);
        }

        public void Event(string format, params object[] args) => Log(EnumLogType.Event, format, args);
        public void Notification(string format, params object[] args) => Log(EnumLogType.Notification, format, args);
        public void Warning(string format, params object[] args) => Log(EnumLogType.Warning, format, args);
        public void Error(string format, params object[] args) => Log(EnumLogType.Error, format, args);
        public void Debug(string format, params object[] args) => Log(EnumLogType.Debug, format, args);
        public void VerboseDebug(string format, params object[] args) => Log(EnumLogType.VerboseDebug, format, args);
    }

    public abstract class ModSystem
    {
        public virtual void Start(ICoreAPI api) { }
        public virtual void AssetsFinalize(ICoreAPI api) { }
        public virtual void StartServerSide(ICoreServerAPI api) { }
        public virtual void StartClientSide(ICoreClientAPI api) { }
    }

    public interface IEventAPI
    {
        void EnqueueMainThreadTask(Action action, string code);
    }

    public interface ICoreAPI
    {
        EnumAppSide Side { get; }
        IEventAPI Event { get; }
        IWorldAccessor World { get; }
        ILogger Logger { get; }
        IAssetManager Assets { get; }
        Dictionary<string, object> ObjectCache { get; }
        void RegisterBlockClass(string className, Type blockType);
        void RegisterBlockEntityClass(string className, Type blockentityType);
        void RegisterBlockEntityBehaviorClass(string className, Type blockEntityBehaviorType);
        void RegisterItemClass(string className, Type itemType);
        T LoadModConfig<T>(string filename);
        void StoreModConfig<T>(T jsonSerializeableData, string filename);
    }

    public interface IAsset
    {
        AssetLocation Location { get; }
        byte[] Data { get; }
        string ToText();
        T ToObject<T>(JsonSerializerSettings settings = null);
    }

    public interface IAssetManager
    {
        IAsset TryGet(AssetLocation location, bool loadAsset = true);
        IAsset TryGet(string location, bool loadAsset = true);
    }

    public interface IGameCalendar
    {
        double TotalHours { get; }
    }

    public interface IPlayer
    {
        string PlayerUID { get; }
        EntityPlayer Entity { get; }
        IPlayerInventoryManager InventoryManager { get; }
        IWorldPlayerData WorldData { get; }
    }

    public interface IPlayerInventoryManager
    {
        ItemSlot ActiveHotbarSlot { get; }
        bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false);
    }

    public interface IWorldPlayerData
    {
        EnumGameMode CurrentGameMode { get; set; }
    }

    public interface IIgnitable
    {
        EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting);
        void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling);
        EnumIgniteState OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting);
    }

    public class BlockSelection
    {
        public BlockPos Position;
        public BlockFacing Face;
        public Vec3d HitPosition;

        public BlockSelection Clone() => new() { Position = Position?.Copy(), Face = Face, HitPosition = HitPosition };
    }

    public class EntitySelection { }

    public class CompositeShape
    {
        public AssetLocation Base;
        public float rotateX, rotateY, rotateZ;
    }

    public class CompositeTexture
    {
        public string Base;
    }

    public class Shape { }

    public class CombustibleProperties
    {
        public int BurnTemperature;
        public float BurnDuration;
    }

    public class CraftingRecipeIngredient
    {
        public EnumItemClass Type;
        public AssetLocation Code;
        public ItemStack ResolvedItemstack;
    }

    public class GridRecipe
    {
        public AssetLocation Name;
        public CraftingRecipeIngredient Output;
    }

    public enum EnumParticleModel { Quad, Cube }

    public class AdvancedParticleProperties
    {
        public NatFloat Quantity = NatFloat.createUniform(1, 0);
        public NatFloat[] PosOffset, Velocity, HsvaColor;
        public NatFloat LifeLength, GravityEffect, Size;
        public EvolvingNatFloat OpacityEvolve, SizeEvolve;
        public EnumParticleModel ParticleModel;
        public bool TerrainCollision, SwimOnLiquid;
        public float WindAffectednesAtPos;
        public Vec3d basePos = new();
    }

    public class AnimationMetaData
    {
        public string Animation, Code;
        public float AnimationSpeed = 1;
    }

    /// <summary>Animations are records: the running ones are the entries of activeAnimationsByAnimCode.</summary>
    public class BlockEntityAnimationUtil
    {
        public Dictionary<string, AnimationMetaData> activeAnimationsByAnimCode = new();
        public BEAnimatableRenderer renderer;

        public BlockEntityAnimationUtil(ICoreAPI api, BlockEntity be) { }

        /// <summary>
        /// Only makes a fresh renderer and returns an empty mesh, ignoring the shape, texture
        /// source and rotation; the game tesselates the shape and builds an animator from it.
        /// </summary>
        public MeshData InitializeAnimator(string cacheDictKey, Shape shape = null, ITexPositionSource texSource = null, Vec3f rotationDeg = null)
        {
            renderer = new BEAnimatableRenderer();
            return new MeshData();
        }

        public bool StartAnimation(AnimationMetaData animdata) => activeAnimationsByAnimCode.TryAdd(animdata.Code, animdata);
        public void StopAnimation(string code) => activeAnimationsByAnimCode.Remove(code);
    }

    public class BEAnimatableRenderer : IDisposable
    {
        public bool Disposed;
        /// <summary>
        /// Only sets the flag, where the game's renderer also unregisters itself from rendering and
        /// disposes its mesh.
        /// </summary>
        public void Dispose() => Disposed = true;
    }
}

namespace Vintagestory.API.Common.CommandAbbr
{
    // The game's chat-command shorthand lives here; the mod names the namespace and uses none of it.
    internal static class CmdAbbr { }
}
