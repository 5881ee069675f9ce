/*
 * Draws the waterwheel base model turned by a facing offset plus SpinAngle, snapped to one of 36
 * ten-degree steps. Each block position and step gets its own entry in the client object cache, so
 * each angle is tesselated once.
 */
using gates.src;
using gates.src.util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

using Vintagestory.API.MathTools;
using Vintagestory.API.Util;


namespace medievalexpansion.src.blockentity.mechanical
{
    public class BEWaterWheel : BlockEntity
    {
        private BlockFacing Facing;
        private float baseYaw;
        private const int STEP_COUNT = 36;
        private const float STEP_ANGLE = 360f / STEP_COUNT; // 10°

        public float SpinAngle { get; set; } = 0f;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            Facing = BlockFacing.FromCode(Block.Variant["side"]) ?? BlockFacing.NORTH;
            // Index 0 gives 180°, 1 gives 90°, 3 gives 270°, and any other index 0°.
            baseYaw = Facing.Index switch
            {
                0 => 180f,
                1 => 90f,
                3 => 270f,
                _ => 0f,
            };
            SpinAngle = 0f;
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            base.OnTesselation(mesher, tesselator);
            if (Api is not ICoreClientAPI client) return false;

            float spinDeg = baseYaw + SpinAngle;
            // MathF.Round rounds halves to even and % keeps the sign, hence the correction below.
            // Example: 270 + 95 = 365 gives 36.5, rounded to 36, step 0; -15 gives -1.5, rounded
            // to -2, corrected to step 34, which is 340°.
            int stepIndex = (int)System.MathF.Round(spinDeg / STEP_ANGLE) % STEP_COUNT;
            if (stepIndex < 0) stepIndex += STEP_COUNT;

            float snappedYaw = stepIndex * STEP_ANGLE;

            // Because the key holds both position and step, up to 36 meshes are cached per block.
            string key = $"medexp-waterwheel-{Pos.X}_{Pos.Y}_{Pos.Z}-step{stepIndex}";
            MeshData baseMesh = ObjectCacheUtil.GetOrCreate(client, key, () =>
            {
                // Load the base shape, turned by snappedYaw
                Shape shape = client.Assets
                    .TryGet(new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-base.json"), true)
                    .ToObject<Shape>();

                client.Tesselator.TesselateShape(
                    Block,
                    shape,
                    out MeshData meshData,
                    new Vec3f(0f, snappedYaw, 0f)
                );
                return meshData;
            });

            // Add the finished mesh data
            mesher.AddMeshData(baseMesh, 1);
            // Returning true tells the chunk tesselator the mesh was supplied here, so the block's
            // default mesh is not added.
            return true;
        }
    }
}
