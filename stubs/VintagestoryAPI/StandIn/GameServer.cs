// Stand-in for the game itself: it loads a mod folder the way the game does (finds the ModSystems in its dll,
// loads the game's and the mod's assets, runs the start phases on a server and a client side), moves game time,
// sends the server's blocks and block entities to the client, and keeps the world's entities between starts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.StandIn
{
    public partial class GameServer
    {
        public readonly object Sync = new();
        public readonly string ModFolder, DataPath;
        public readonly int Seed;
        public readonly AssetManager Assets = new();
        public readonly ServerCoreAPI ServerApi;
        public readonly ClientCoreAPI ClientApi;
        public readonly StandInPlayer Player;
        public long ElapsedMs;
        private readonly List<ModSystem> serverSystems = new(), clientSystems = new();

        public GameServer(string modFolder, string dataPath, int seed = 1)
        {
            ModFolder = modFolder;
            DataPath = Path.GetFullPath(dataPath);
            Seed = seed;
            ServerApi = new ServerCoreAPI(this);
            ClientApi = new ClientCoreAPI(this);
            Player = new StandInPlayer(ServerApi.world);
        }

        public GameWorld World => ServerApi.world;
        public GameWorld ClientWorld => ClientApi.world;
        private string SaveFile => Path.Combine(DataPath, "Saves", "entities.json");

        public void Start()
        {
            GamePaths.DataPath = DataPath;
            Directory.CreateDirectory(DataPath);
            JObject modinfo = JObject.Parse(File.ReadAllText(Path.Combine(ModFolder, "modinfo.json")));
            World.Logger.Notification("Loading mod {0} v{1} from {2}", modinfo["modid"], modinfo["version"], ModFolder);
            List<Type> systemTypes = Directory.GetFiles(ModFolder, "*.dll").Select(LoadAssembly)
                .SelectMany(a => a.GetTypes()).Where(t => typeof(ModSystem).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            LoadAssetFiles();
            // Only lang/en.json is read here, so every translated string comes out in English; the
            // game also loads the language the player chose, with English as the fallback.
            foreach (Asset asset in AssetsIn("lang").Where(a => a.Location.Path == "lang/en.json"))
            {
                Lang.Load(asset.Location.Domain, asset.ToObject<Dictionary<string, string>>());
            }

            lock (Sync)
            {
                StartSide(ServerApi, serverSystems, systemTypes);
                foreach (ModSystem system in serverSystems) system.StartServerSide(ServerApi);
                if (File.Exists(SaveFile))
                {
                    // Only each saved entity's code and position come back here. The game restores
                    // the whole world on start: its blocks and each entity's data.
                    foreach (JToken saved in JArray.Parse(File.ReadAllText(SaveFile)))
                    {
                        World.SpawnEntity(new AssetLocation((string)saved["code"]), new Vec3d((double)saved["x"], (double)saved["y"], (double)saved["z"]), false);
                    }
                }
                ServerApi.Events.TriggerRunPhase(EnumServerRunPhase.RunGame);
                StartSide(ClientApi, clientSystems, systemTypes);
                foreach (ModSystem system in clientSystems) system.StartClientSide(ClientApi);
                World.Logger.Notification("Server running, {0} blocks, {1} items, grid recipes [{2}]", World.Blocks.Count, World.Items.Count,
                    string.Join(", ", World.GridRecipes.Select(r => r.Name)));
            }
        }

        /// <summary>The player leaves, the server runs its ShutdownRunning phase and saves the entities.</summary>
        public void Shutdown()
        {
            lock (Sync)
            {
                ClientApi.Events.TriggerLeftWorld();
                ServerApi.Events.TriggerRunPhase(EnumServerRunPhase.ShutdownRunning);
                Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
                // Only code and X, Y, Z are written, and no blocks are saved; the game's savegame
                // keeps both the blocks and each entity's full data.
                File.WriteAllText(SaveFile, JsonConvert.SerializeObject(World.LoadedEntities.Values
                    .Select(e => new { code = e.Code.ToString(), x = e.Pos.X, y = e.Pos.Y, z = e.Pos.Z })));
            }
        }

        private static Assembly LoadAssembly(string path)
        {
            try
            {
                return AssemblyLoadContext.Default.LoadFromAssemblyName(AssemblyName.GetAssemblyName(path));
            }
            catch (FileNotFoundException)
            {
                return Assembly.LoadFrom(path);
            }
        }

        /// <summary>The game's assets (in this assembly) and the mod's (its assets/ folder), by domain:path.</summary>
        private void LoadAssetFiles()
        {
            Assembly own = typeof(GameServer).Assembly;
            foreach (string name in own.GetManifestResourceNames().Where(n => n.StartsWith("assets/")))
            {
                using var stream = own.GetManifestResourceStream(name);
                using var memory = new MemoryStream();
                stream.CopyTo(memory);
                AddAsset(name.Substring("assets/".Length), memory.ToArray());
            }
            string assets = Path.Combine(ModFolder, "assets");
            foreach (string file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories))
            {
                AddAsset(Path.GetRelativePath(assets, file).Replace('\\', '/'), File.ReadAllBytes(file));
            }
        }

        private void AddAsset(string domainAndPath, byte[] data)
        {
            int slash = domainAndPath.IndexOf('/');
            var location = new AssetLocation(domainAndPath.Substring(0, slash), domainAndPath.Substring(slash + 1));
            Assets.All[location.ToString()] = new Asset(location, data);
        }

        private IEnumerable<Asset> AssetsIn(string folder) => Assets.All.Values.Where(a => a.Location.Path.StartsWith(folder + "/"));

        private void StartSide(CoreAPIBase api, List<ModSystem> systems, List<Type> systemTypes)
        {
            systems.AddRange(systemTypes.Select(t => (ModSystem)Activator.CreateInstance(t)));
            foreach (ModSystem system in systems) system.Start(api);
            GameWorld world = api.world;
            world.Blocks.Add(new Block { Code = new AssetLocation("game:air"), TypeCode = "air" });
            world.ByCode[world.Blocks[0].Code] = world.Blocks[0];
            foreach (Asset asset in AssetsIn("blocktypes")) LoadCollectibles(api, asset, "block");
            foreach (Asset asset in AssetsIn("itemtypes")) LoadCollectibles(api, asset, "item");
            world.Collectibles.AddRange(world.Blocks);
            world.Collectibles.AddRange(world.Items);
            if (api.Side == EnumAppSide.Server)
            {
                foreach (Asset asset in AssetsIn("entities"))
                {
                    var entityCode = new AssetLocation(asset.Location.Domain, (string)JObject.Parse(asset.ToText())["code"]);
                    // An entity type gets only its code here, while the game reads the whole
                    // entity json into its properties.
                    world.EntityTypes.Add(new API.Common.Entities.EntityProperties { Code = entityCode });
                }
                foreach (Asset asset in AssetsIn("recipes/grid"))
                {
                    // Only a grid recipe's output is read. Its ingredients and pattern are left
                    // out, unlike in the game, which resolves them when it loads the recipe.
                    JObject output = (JObject)JObject.Parse(asset.ToText())["output"];
                    var code = new AssetLocation((string)output["code"]);
                    world.GridRecipes.Add(new GridRecipe
                    {
                        Name = asset.Location,
                        Output = new CraftingRecipeIngredient
                        {
                            Code = code, Type = (string)output["type"] == "item" ? EnumItemClass.Item : EnumItemClass.Block,
                            ResolvedItemstack = world.ByCode.TryGetValue(code, out var c) ? new ItemStack(c) : null
                        }
                    });
                }
            }
            foreach (ModSystem system in systems) system.AssetsFinalize(api);
            foreach (CollectibleObject collectible in world.Collectibles)
            {
                collectible.api = api;
                collectible.OnLoaded(api);
            }
        }

        private static string WithoutDomain(string code) => code.Contains(':') ? code.Substring(code.IndexOf(':') + 1) : code;

        /// <summary>One block or item per combination of the variant groups' states, in group order;
        /// a "xByType" property gives "x" from its first key that matches the code ('*' matches anything).</summary>
        private static void LoadCollectibles(CoreAPIBase api, Asset asset, string kind)
        {
            JObject type = JObject.Parse(asset.ToText());
            string domain = asset.Location.Domain, code = (string)type["code"];
            IEnumerable<List<(string, string)>> combinations = new[] { new List<(string, string)>() };
            // Every variant group multiplies the combinations here. The game also honours
            // skipVariants, allowedVariants and a group's combine and loadFromProperties settings;
            // this loader reads none of them.
            foreach (JToken group in type["variantgroups"] ?? new JArray())
            {
                var states = group["states"].Select(s => (string)s).ToList();
                combinations = combinations.SelectMany(c => states.Select(s => c.Append(((string)group["code"], s)).ToList())).ToList();
            }
            foreach (List<(string group, string state)> combination in combinations)
            {
                string path = code + string.Concat(combination.Select(c => "-" + c.state));
                var props = new JObject();
                foreach (JProperty property in type.Properties())
                {
                    if (!property.Name.EndsWith("ByType")) { props[property.Name] = property.Value; continue; }
                    JProperty match = ((JObject)property.Value).Properties().FirstOrDefault(p =>
                        Regex.IsMatch(path, "^" + Regex.Escape(WithoutDomain(p.Name)).Replace("\\*", ".*") + "$"));
                    if (match != null) props[property.Name.Substring(0, property.Name.Length - 6)] = match.Value;
                }
                var obj = (CollectibleObject)Activator.CreateInstance(api.ClassFor(kind, (string)props["class"] ?? (kind == "block" ? "Block" : "Item")));
                obj.Code = new AssetLocation(domain, path);
                obj.TypeCode = code;
                obj.Variant.Entries.AddRange(combination.Select(c => new KeyValuePair<string, string>(c.group, c.state)));
                obj.Attributes = props["attributes"] != null ? new JsonObject(props["attributes"]) : null;
                obj.CombustibleProps = props["combustibleProps"]?.ToObject<CombustibleProperties>();
                obj.CreativeInventoryTabs = (props["creativeinventory"] as JObject)?.Properties().Select(p => p.Name).ToArray();
                obj.Durability = (int?)props["durability"] ?? 0;
                api.world.ByCode[obj.Code] = obj;
                if (obj is Block block)
                {
                    block.Id = api.world.Blocks.Count;
                    api.world.Blocks.Add(block);
                    block.EntityClass = (string)props["entityClass"];
                    block.BlockEntityBehaviors = (props["entityBehaviors"] ?? new JArray()).Select(b =>
                        new BlockEntityBehaviorType { Name = (string)b["name"], properties = new JsonObject(b["properties"]) }).ToArray();
                    block.BlockBehaviors = (props["behaviors"] ?? new JArray()).Select(b =>
                    {
                        var behavior = (BlockBehavior)Activator.CreateInstance(api.ClassFor("block behavior", (string)b["name"]), block);
                        behavior.Initialize(new JsonObject(b["properties"]));
                        return behavior;
                    }).ToArray();
                    block.Drops = props["drops"] != null ? new JsonObject(props["drops"]) : null;
                    block.LiquidLevel = (int?)props["liquidLevel"] ?? 0;
                    block.LiquidCode = (string)props["liquidCode"];
                    block.ParticleProperties = props["particleProperties"]?.ToObject<AdvancedParticleProperties[]>();
                }
                else
                {
                    obj.Id = api.world.Items.Count + 1;
                    api.world.Items.Add((Item)obj);
                }
            }
        }

        /// <summary>Game time passes in steps of 50 ms: the server's tick listeners and main thread tasks run, the client
        /// receives what changed and runs its own. With realTime the steps keep pace with the clock, as on a running server.</summary>
        public void Run(long milliseconds, bool realTime)
        {
            var clock = Stopwatch.StartNew();
            for (long done = 0; done < milliseconds;)
            {
                long step = Math.Min(50, milliseconds - done);
                lock (Sync)
                {
                    ElapsedMs += step;
                    World.RunTicks();
                    ServerApi.Events.RunMainThreadTasks();
                    SyncClient();
                    ClientWorld.RunTicks();
                    ClientApi.Events.RunMainThreadTasks();
                    if (ElapsedMs % 250 < step) ClientParticleTick();
                    SyncClient();
                }
                done += step;
                if (realTime && done > clock.ElapsedMilliseconds) Thread.Sleep((int)(done - clock.ElapsedMilliseconds));
            }
        }

        /// <summary>Sends each changed position to the client: its blocks, and its block entity through
        /// ToTreeAttributes / FromTreeAttributes (a new one is created, given its behaviours, read, then initialized);
        /// then draws each changed client block entity again.</summary>
        public void SyncClient()
        {
            lock (Sync)
            {
                BlockPos[] changed = World.Dirty.ToArray();
                World.Dirty.Clear();
                foreach (BlockPos pos in changed)
                {
                    var (solidId, fluidId) = World.RawAt(pos);
                    ClientWorld.StoreRaw(pos, solidId, fluidId);
                    BlockEntity serverBe = World.GetBlockEntity(pos), clientBe = ClientWorld.GetBlockEntity(pos);
                    if (serverBe == null)
                    {
                        if (clientBe != null) ClientWorld.RemoveBlockEntity(pos);
                        continue;
                    }
                    var tree = new TreeAttribute();
                    serverBe.ToTreeAttributes(tree);
                    Block block = ClientWorld.GetBlock(pos, 1);
                    if (clientBe?.GetType() != serverBe.GetType())
                    {
                        if (clientBe != null) ClientWorld.RemoveBlockEntity(pos);
                        clientBe = (BlockEntity)Activator.CreateInstance(serverBe.GetType());
                        clientBe.Pos = pos.Copy();
                        clientBe.Block = block;
                        clientBe.CreateBehaviors(block, ClientWorld);
                        ClientWorld.AddBlockEntity(clientBe);
                        clientBe.FromTreeAttributes(tree, ClientWorld);
                        clientBe.Initialize(ClientApi);
                    }
                    else
                    {
                        clientBe.Block = block;
                        clientBe.FromTreeAttributes(tree, ClientWorld);
                    }
                }
                BlockPos[] redraw = ClientWorld.Dirty.ToArray();
                ClientWorld.Dirty.Clear();
                foreach (BlockPos pos in redraw)
                {
                    try { ClientWorld.GetBlockEntity(pos)?.OnTesselation(ClientWorld.Mesher, ClientApi.Tesselator); }
                    catch (Exception e) { ClientWorld.Logger.Error("Exception while drawing {0}: {1}", pos, e); }
                }
            }
        }

        private void ClientParticleTick()
        {
            foreach (BlockPos pos in ClientWorld.SolidPositions)
            {
                Block block = ClientWorld.GetBlock(pos, 1);
                if (block.ShouldReceiveClientParticleTicks(ClientWorld, Player, pos, out _))
                {
                    // This runs on the game thread every 250 ms of game time, with no wind (0) and
                    // a fixed 0.25 s; the game runs these ticks on its own particle thread.
                    block.OnAsyncClientParticleTick(ClientWorld.Particles, pos, 0, 0.25f);
                }
            }
        }
    }
}
