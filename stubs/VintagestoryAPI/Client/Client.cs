// Stand-in for Vintage Story's client API (Vintagestory.API.Client). Rendering and sound are records only:
// a mesh is an empty MeshData, a sound is a logged line, a particle is counted.
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public interface ICoreClientAPI : ICoreAPI
    {
        new IClientWorldAccessor World { get; }
        new IClientEventAPI Event { get; }
        ITesselatorAPI Tesselator { get; }
    }

    public interface IClientWorldAccessor : IWorldAccessor
    {
        ILoadedSound LoadSound(SoundParams param);
        int ApplyColorMapOnRgba(string climateColorMap, string seasonColorMap, int color, int rain, int temp, bool flipRb = true);
    }

    public interface IClientEventAPI : IEventAPI
    {
        event Action LeftWorld;
    }

    public interface ITexPositionSource { }

    public interface ITesselatorAPI
    {
        void TesselateShape(CollectibleObject collObj, Shape shape, out MeshData modeldata, Vec3f meshRotationDeg = null);
        void TesselateShape(string typeForLogging, Shape shapeBase, out MeshData modeldata, ITexPositionSource texSource,
            Vec3f meshRotationDeg = null, int generalGlowLevel = 0, byte climateColorMapId = 0, byte seasonColorMapId = 0);
    }

    public interface ITerrainMeshPool
    {
        void AddMeshData(MeshData data, int lodlevel = 1);
    }

    public class MeshData
    {
        public byte[] Rgba = Array.Empty<byte>();
        public int FlagsCount;
        public CustomMeshDataPartInt CustomInts;
        public CustomMeshDataPartFloat CustomFloats;
        public int Parts = 1;

        /// <summary>
        /// Both methods return this and leave the mesh unchanged; in the game, Translate and Rotate
        /// move or turn the vertices in place and then return the same mesh.
        /// </summary>
        public MeshData Translate(Vec3f offset) => this;
        public MeshData Rotate(Vec3f origin, float radX, float radY, float radZ) => this;
        /// <summary>
        /// Only adds the other mesh's Parts count to this one, where the game's AddMeshData copies
        /// the other mesh's vertices and indices into this mesh.
        /// </summary>
        public void AddMeshData(MeshData data) => Parts += data?.Parts ?? 0;
    }

    public class CustomMeshDataPartInt
    {
        public int[] Values;
        public int Count;
        public CustomMeshDataPartInt(int arraySize) { Values = new int[arraySize]; }
    }

    public class CustomMeshDataPartFloat
    {
        public float[] Values;
        public int Count;
        public CustomMeshDataPartFloat(int arraySize) { Values = new float[arraySize]; }
    }

    public interface IAsyncParticleManager
    {
        int Spawn(AdvancedParticleProperties particleProperties);
    }

    public class SoundParams
    {
        public AssetLocation Location;
        public bool ShouldLoop, DisposeOnFinish;
        public Vec3f Position;
        public float Volume = 1;
    }

    public interface ILoadedSound : IDisposable
    {
        bool IsPlaying { get; }
        float SoundLengthSeconds { get; }
        float PlaybackPosition { get; set; }
        void Start();
        void Stop();
    }

    public enum EnumMouseButton { Left, Middle, Right }

    public delegate ItemStack[] InteractionStacksDelegate(WorldInteraction wi, BlockSelection blockSelection, EntitySelection entitySelection);

    public class WorldInteraction
    {
        public string ActionLangCode, HotKeyCode;
        public EnumMouseButton MouseButton;
        public ItemStack[] Itemstacks;
        public InteractionStacksDelegate GetMatchingStacks;
    }
}
