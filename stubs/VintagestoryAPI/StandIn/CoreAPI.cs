// Stand-in for the game's implementation of the API: one ICoreAPI per side (server, client), the class
// registry, ModConfig files, assets, events, and the client's renderer and sound, which only record.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace Vintagestory.StandIn
{
    public abstract class CoreAPIBase : ICoreAPI
    {
        public readonly GameServer Game;
        public readonly GameWorld world;
        private readonly Dictionary<string, Type> classes = new();

        protected CoreAPIBase(GameServer game, EnumAppSide side)
        {
            Game = game;
            Side = side;
            world = new GameWorld(game, this, new Logger(side.ToString()));
            RegisterBlockClass("Block", typeof(Block));
            RegisterBlockClass("BlockWaterfall", typeof(BlockWaterfall));
            RegisterBlockClass("BlockFenceGate", typeof(BlockFenceGate));
            RegisterBlockClass("BlockFenceGateRoughHewn", typeof(BlockFenceGateRoughHewn));
            RegisterBlockClass("BlockAngledGears", typeof(BlockAngledGears));
            RegisterBlockEntityClass("Generic", typeof(BlockEntityGeneric));
            RegisterBlockEntityClass("GenericTypedContainer", typeof(BlockEntityGenericTypedContainer));
            RegisterBlockEntityBehaviorClass("Door", typeof(BEBehaviorDoor));
            classes["block behavior:Door"] = typeof(BlockBehaviorDoor);
            classes["block behavior:CanIgnite"] = typeof(BlockBehaviorCanIgnite);
            classes["block behavior:HorizontalOrientable"] = typeof(BlockBehaviorHorizontalOrientable);
            RegisterItemClass("Item", typeof(Item));
        }

        public EnumAppSide Side { get; }
        public ILogger Logger => world.Logger;
        IWorldAccessor ICoreAPI.World => world;
        IEventAPI ICoreAPI.Event => MainThreadEvents;
        internal abstract MainThreadEventAPI MainThreadEvents { get; }
        public IAssetManager Assets => Game.Assets;
        public Dictionary<string, object> ObjectCache { get; } = new();

        public void RegisterBlockClass(string className, Type blockType) => classes["block:" + className] = blockType;
        public void RegisterBlockEntityClass(string className, Type blockentityType) => classes["block entity:" + className] = blockentityType;
        public void RegisterBlockEntityBehaviorClass(string className, Type type) => classes["block entity behavior:" + className] = type;
        public void RegisterItemClass(string className, Type itemType) => classes["item:" + className] = itemType;

        /// <summary>The registered class of that kind and name; an unknown name fails loudly.</summary>
        public Type ClassFor(string kind, string className) =>
            classes.TryGetValue(kind + ":" + className, out Type type) ? type
                : throw new InvalidOperationException($"No {kind} class registered as '{className}'");

        public T LoadModConfig<T>(string filename)
        {
            string path = Path.Combine(GamePaths.ModConfig, filename);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
        }

        public void StoreModConfig<T>(T jsonSerializeableData, string filename)
        {
            string path = Path.Combine(GamePaths.ModConfig, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
        }
    }

    public class ServerCoreAPI : CoreAPIBase, ICoreServerAPI
    {
        public readonly ServerEventAPI Events = new();

        public ServerCoreAPI(GameServer game) : base(game, EnumAppSide.Server) { }

        public IServerWorldAccessor World => world;
        public IServerEventAPI Event => Events;
        internal override MainThreadEventAPI MainThreadEvents => Events;
    }

    public class ClientCoreAPI : CoreAPIBase, ICoreClientAPI
    {
        public readonly ClientEventAPI Events = new();
        public readonly Tesselator TesselatorRecord = new();

        public ClientCoreAPI(GameServer game) : base(game, EnumAppSide.Client) { }

        public IClientWorldAccessor World => world;
        public IClientEventAPI Event => Events;
        internal override MainThreadEventAPI MainThreadEvents => Events;
        public ITesselatorAPI Tesselator => TesselatorRecord;
    }

    /// <summary>Tasks enqueued from any thread run on the side's game loop, at its next step.</summary>
    public abstract class MainThreadEventAPI : IEventAPI
    {
        private readonly ConcurrentQueue<Action> mainThreadTasks = new();

        /// <summary>
        /// The code argument is ignored and only the action is queued, unlike the game, which keeps
        /// the code with the task.
        /// </summary>
        public void EnqueueMainThreadTask(Action action, string code) => mainThreadTasks.Enqueue(action);

        internal void RunMainThreadTasks()
        {
            while (mainThreadTasks.TryDequeue(out Action task)) task();
        }
    }

    public class ServerEventAPI : MainThreadEventAPI, IServerEventAPI
    {
        private readonly Dictionary<EnumServerRunPhase, List<Action>> phaseHandlers = new();

        public event BlockPlacedDelegate DidPlaceBlock;
        public event TrySpawnEntityDelegate OnTrySpawnEntity;

        public void ServerRunPhase(EnumServerRunPhase runPhase, Action handler)
        {
            if (!phaseHandlers.ContainsKey(runPhase)) phaseHandlers[runPhase] = new List<Action>();
            phaseHandlers[runPhase].Add(handler);
        }

        internal void TriggerRunPhase(EnumServerRunPhase runPhase)
        {
            foreach (Action handler in phaseHandlers.GetValueOrDefault(runPhase) ?? new List<Action>()) handler();
        }

        internal void TriggerDidPlaceBlock(IServerPlayer byPlayer, int oldblockId, BlockSelection blockSel, ItemStack withItemStack) =>
            DidPlaceBlock?.Invoke(byPlayer, oldblockId, blockSel, withItemStack);

        /// <summary>Every handler is asked; one false refuses the spawn.</summary>
        internal bool TriggerTrySpawnEntity(IBlockAccessor blockAccessor, ref EntityProperties properties, Vec3d position)
        {
            foreach (TrySpawnEntityDelegate handler in OnTrySpawnEntity?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                // The herd id is always 0 here, where the game passes the herd of the entity being
                // spawned.
                if (!handler(blockAccessor, ref properties, position, 0)) return false;
            }
            return true;
        }
    }

    public class ClientEventAPI : MainThreadEventAPI, IClientEventAPI
    {
        public event Action LeftWorld;
        internal void TriggerLeftWorld() => LeftWorld?.Invoke();
    }

    public class Asset : IAsset
    {
        public Asset(AssetLocation location, byte[] data)
        {
            Location = location;
            Data = data;
        }

        public AssetLocation Location { get; }
        public byte[] Data { get; }
        public string ToText() => Encoding.UTF8.GetString(Data);
        public T ToObject<T>(JsonSerializerSettings settings = null) => JsonConvert.DeserializeObject<T>(ToText(), settings);
    }

    /// <summary>Every asset of the game and the mod, by domain:path.</summary>
    public class AssetManager : IAssetManager
    {
        public readonly SortedDictionary<string, Asset> All = new();

        /// <summary>
        /// loadAsset is ignored, because every entry in All is already held with its data.
        /// </summary>
        public IAsset TryGet(AssetLocation location, bool loadAsset = true) => All.GetValueOrDefault(location.ToString());
        public IAsset TryGet(string location, bool loadAsset = true) => TryGet(new AssetLocation(location), loadAsset);
    }

    public class Tesselator : ITesselatorAPI
    {
        /// <summary>
        /// Counts the calls of both TesselateShape overloads; each call returns an empty mesh,
        /// where the game tesselates the shape into vertices.
        /// </summary>
        public int Count;

        public void TesselateShape(CollectibleObject collObj, Shape shape, out MeshData modeldata, Vec3f meshRotationDeg = null)
        {
            Count++;
            modeldata = new MeshData();
        }

        public void TesselateShape(string typeForLogging, Shape shapeBase, out MeshData modeldata, ITexPositionSource texSource,
            Vec3f meshRotationDeg = null, int generalGlowLevel = 0, byte climateColorMapId = 0, byte seasonColorMapId = 0)
        {
            Count++;
            modeldata = new MeshData();
        }
    }

    public class MeshPool : ITerrainMeshPool
    {
        public int Parts;
        /// <summary>
        /// Only sums the Parts count, where the game's pool adds the mesh's geometry to the terrain
        /// it draws.
        /// </summary>
        public void AddMeshData(MeshData data, int lodlevel = 1) => Parts += data?.Parts ?? 0;
    }

    public class ParticleManager : IAsyncParticleManager
    {
        public int Count;
        public int Spawn(AdvancedParticleProperties particleProperties) => ++Count;
    }

    /// <summary>A sound that is only logged.</summary>
    public class LoadedSound : ILoadedSound
    {
        private readonly SoundParams param;
        private readonly ILogger logger;

        public LoadedSound(SoundParams param, ILogger logger)
        {
            this.param = param;
            this.logger = logger;
        }

        public bool IsPlaying { get; private set; }
        /// <summary>
        /// Fixed at 10 s for every sound, where the game reports the length of the loaded audio.
        /// </summary>
        public float SoundLengthSeconds => 10;
        public float PlaybackPosition { get; set; }

        public void Start()
        {
            IsPlaying = true;
            logger.Notification("Sound {0} started{1}", param.Location, param.ShouldLoop ? " (looping)" : "");
        }

        public void Stop()
        {
            IsPlaying = false;
            logger.Notification("Sound {0} stopped", param.Location);
        }

        /// <summary>
        /// Does nothing here, where the game's sound frees its audio source.
        /// </summary>
        public void Dispose() { }
    }

    public class GameCalendar : IGameCalendar
    {
        private readonly GameServer game;
        public GameCalendar(GameServer game) { this.game = game; }

        /// <summary>One game hour per 120 s of game time.</summary>
        public double TotalHours => game.ElapsedMs / 120000.0;
    }
}
