/*
 * Implements a mechanical-power water wheel block that connects to the power network on a single
 * face. It refuses placement near another wheel, and spawns client-side water particles according
 * to how its block entity behaviour reports it is driven. Placement first checks the surrounding
 * area, then picks the oriented variant that faces an adjacent power connector, if there is one.
 * Interaction, naming, breaking and particle spawning all defer to the BEBehaviorWaterWheel on the
 * block entity, reading its power type, spin angle and particle anchor positions. The last angle
 * seen at each position is kept between client particle ticks to derive the rotation speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gates.src;
using gates.src.util;
using medievalexpansion.src.blockentity.mechanical;
using medievalexpansion.src.model;
using medievalexpansion.src.util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace medievalexpansion.src.block.mechanical
{
    public class WaterWheel : BlockMPBase
    {

        /// <summary>
        /// Reused on every particle tick: it is cleared and refilled, so it holds only the
        /// particles of the current call.
        /// </summary>
        private List<AdvancedParticleProperties> particles = [];

        /// <summary>
        /// The opposite of the "side" variant. This is the only face where HasMechPowerConnectorAt
        /// reports a connector.
        /// </summary>
        private BlockFacing orientation;
        /// <summary>
        /// Rotation angle in radians recorded at each wheel position on the last particle tick that
        /// spawned particles. The next tick subtracts it from the current angle.
        /// </summary>
        private readonly Dictionary<BlockPos, float> lastAngleRad = new();
        private WorldInteraction[]? interactions = null;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Set on both sides, because connector checks and neighbour handling need it on the
            // server as well.
            this.orientation = BlockFacing.FromCode(base.Variant["side"]).Opposite;
            if (!api.Side.IsClient())
            {
                return;
            }
            ICoreClientAPI capi = api as ICoreClientAPI;

            // Cached under a fixed key in the client API, so the interaction list is built once
            // and shared by every water wheel block on that client.
            interactions = ObjectCacheUtil.GetOrCreate(
                capi,
                "WaterWheelBlockInteractions",
                delegate
                {
                    var repairmaterialStacks = new List<ItemStack>();
                    // Gathers the handbook stacks of every item whose attributes set
                    // canRepairConstructions, to show as repair materials.
                    api.World.Collectibles.FindAll(
                        (CollectibleObject x) =>
                            x.ItemClass == EnumItemClass.Item
                            && x.Attributes != null
                            && x.Attributes["canRepairConstructions"].AsBool()
                    )
                        .ForEach(
                            (CollectibleObject x) =>
                                repairmaterialStacks.AddRange(x.GetHandBookStacks(capi))
                        );
                    return new WorldInteraction[]
                    {
                        new WorldInteraction
                        {
                            ActionLangCode = $"{Code.Domain}:blockhelp-repair",
                            MouseButton = EnumMouseButton.Right,
                            HotKeyCode = "sneak",
                            Itemstacks = repairmaterialStacks.ToArray(),
                            GetMatchingStacks = (
                                (WorldInteraction wi,
                                BlockSelection bs,
                                EntitySelection es) =>
                                {
                                    // The hint appears only when the targeted block entity has a
                                    // water wheel behaviour reporting IsComplete. Returning null
                                    // hides it otherwise.
                                    if (
                                        api.World.BlockAccessor.GetBlockEntity(bs.Position)
                                            ?.GetBehavior<BEBehaviorWaterWheel>()
                                        is not { IsComplete: true }
                                    )
                                    {
                                        return null;
                                    }
                                    return wi.Itemstacks;
                                }
                            )
                        }
                    };
                }
            );
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(
            IWorldAccessor world,
            BlockSelection selection,
            IPlayer forPlayer
        )
        {
            // The cached repair hint comes first, followed by whatever the base block offers.
            return this.interactions.Append(
                base.GetPlacedBlockInteractionHelp(world, selection, forPlayer)
            );
        }

        public override bool HasMechPowerConnectorAt(
            IWorldAccessor world,
            BlockPos pos,
            BlockFacing face
        )
        {
            // Only the face equal to orientation connects, so the wheel links to the power network
            // on one side only.
            return face == this.orientation;
        }

        public override bool TryPlaceBlock(
            IWorldAccessor world,
            IPlayer byPlayer,
            ItemStack itemstack,
            BlockSelection blockSel,
            ref string failureCode
        )
        {
            if (!this.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode))
            {
                return false;
            }

            // Example: if the block to the north exposes a connector on its south face, the
            // variant code ends in "-south". That variant's orientation is then the opposite of
            // south, which is north, so its connector points back at the neighbour.
            foreach (BlockFacing facing in BlockFacing.HORIZONTALS)
            {
                BlockPos pos = blockSel.Position.AddCopy(facing);
                if (
                    world.BlockAccessor.GetBlock(pos) is IMechanicalPowerBlock mech
                    && mech.HasMechPowerConnectorAt(world, pos, facing.Opposite)
                )
                {
                    AssetLocation assetLocation = new AssetLocation(
                        MedievalExpansionMod.ASSET_DOMAIN
                            + base.FirstCodePart()
                            + "-"
                            + facing.Opposite.Code
                    );
                    Block orientedBlock = world.GetBlock(assetLocation);

                    // Only on a successful placement is the neighbour told about the connection
                    // and WasPlaced called with that facing. A failed attempt moves on to the next
                    // horizontal side.
                    if (orientedBlock.DoPlaceBlock(world, byPlayer, blockSel, itemstack))
                    {
                        mech.DidConnectAt(world, pos, facing.Opposite);
                        this.WasPlaced(world, blockSel.Position, facing);
                        return true;
                    }
                }
            }

            // With no connectable neighbour, the block's own variant is placed and WasPlaced gets
            // a null facing.
            if (base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode))
            {
                this.WasPlaced(world, blockSel.Position, null);
                return true;
            }
            return false;
        }

        public override void WasPlaced(
            IWorldAccessor world,
            BlockPos ownPos,
            BlockFacing connectedOnFacing
        ) => base.WasPlaced(world, ownPos, connectedOnFacing);

        public override bool CanPlaceBlock(
            IWorldAccessor world,
            IPlayer byPlayer,
            BlockSelection blockSel,
            ref string failureCode
        )
        {
            // The search box spans offsets −5 to 5, −5 to 5 and −3 to 3 along the helper's axes
            // relative to the "side" facing, which is 11 × 11 × 7 = 847 positions.
            BlockPos startPos = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(
                -5,
                -5,
                -3,
                BlockFacing.FromCode(base.Variant["side"]),
                blockSel.Position
            );
            BlockPos endPos = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(
                5,
                5,
                3,
                BlockFacing.FromCode(base.Variant["side"]),
                blockSel.Position
            );

            bool waterwheelInArea = false;
            world.BlockAccessor.WalkBlocks(
                startPos,
                endPos,
                delegate(Block block, int x, int y, int z)
                {
                    // Any block whose code path starts with this block's first code part counts as
                    // a wheel. Finding one refuses placement before the base checks run.
                    if (block.Code.Path.StartsWith(FirstCodePart()))
                    {
                        waterwheelInArea = true;
                    }
                },
                false
            );

            if (waterwheelInArea)
            {
                return false;
            }

            return base.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode);
        }

        /// <summary>
        /// Left with an empty body, so a neighbour connecting to this wheel changes nothing on it.
        /// </summary>
        public override void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face)
        {
        }

        public override void OnNeighbourBlockChange(
            IWorldAccessor world,
            BlockPos pos,
            BlockPos neibpos
        )
        {
            // Checks the blocks on both sides of the wheel along orientation for angled gears.
            BlockPos aboveWaterwheel = pos.AddCopy(this.orientation);
            BlockAngledGears mech =
                world.BlockAccessor.GetBlock(aboveWaterwheel) as BlockAngledGears;
            // A gear is broken, with no player, only if its single facing points back toward the
            // wheel. Gears with more than one facing are kept.
            if (
                mech != null
                && mech.Facings.Contains(this.orientation.Opposite)
                && mech.Facings.Length == 1
            )
            {
                world.BlockAccessor.BreakBlock(aboveWaterwheel, null);
            }

            BlockPos aboveWaterwheelOpposite = pos.AddCopy(this.orientation.Opposite);
            BlockAngledGears mechOpposite =
                world.BlockAccessor.GetBlock(aboveWaterwheelOpposite) as BlockAngledGears;
            if (
                mechOpposite != null
                && mechOpposite.Facings.Contains(this.orientation)
                && mechOpposite.Facings.Length == 1
            )
            {
                world.BlockAccessor.BreakBlock(aboveWaterwheelOpposite, null);
            }

            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        public override bool OnBlockInteractStart(
            IWorldAccessor world,
            IPlayer byPlayer,
            BlockSelection blockSel
        )
        {
            // With no block entity, or with a block entity lacking the water wheel behaviour, the
            // base interaction handles the click. Otherwise the behaviour's OnInteract result is
            // returned.
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntity te)
            {
                return base.OnBlockInteractStart(world, byPlayer, blockSel);
            }

            BEBehaviorWaterWheel? be = te.GetBehavior<BEBehaviorWaterWheel>();

            bool? interacted = be?.OnInteract(byPlayer, blockSel);

            return interacted ?? base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override bool ShouldReceiveClientParticleTicks(
            IWorldAccessor world,
            IPlayer player,
            BlockPos pos,
            out bool isWindAffected
        )
        {
            // Particles are requested every tick, and wind plays no part in deciding that.
            isWindAffected = false;
            return true;
        }

        public override void OnAsyncClientParticleTick(
            IAsyncParticleManager manager,
            BlockPos pos,
            float windAffectednessAtPos,
            float secondsTicking
        )
        {
            if (
                manager == null
                || pos == null
            )
            {
                return;
            }

            try
            {
                this.particles.Clear();
                // If the position has no block entity, GetBehavior throws a
                // NullReferenceException, which the catch below logs at debug level.
                BEBehaviorWaterWheel? beWaterWheel = this.api.World.BlockAccessor.GetBlockEntity(pos)
                        .GetBehavior<BEBehaviorWaterWheel>();
                // Particles spawn only when the behaviour has a power object, is spinning and has
                // a PowerSetting above 5. Returning early leaves lastAngleRad unchanged for this
                // position.
                if (beWaterWheel is not { power: not null, hasSpin: true, power.PowerSetting: > 5 })
                {
                    return;
                }

                // The change in angle since the last stored value. It is the full current angle on
                // the first tick at a position, because the default is 0.
                float spin = beWaterWheel.AngleRad - this.lastAngleRad.GetValueOrDefault(pos);
                // Undershot wheels get one upward spray. Breastshot wheels get that spray plus a
                // sideways run-off. Overshot wheels get a splash and a drop, neither of which uses
                // spin.
                if (beWaterWheel.power.type == WaterwheelType.UNDERSHOT)
                {
                    this.particles.Add(this.CreateUpSpinWater(beWaterWheel.power, spin, beWaterWheel.undershotSplashParticlePos));
                }
                if (beWaterWheel.power.type == WaterwheelType.BREASTSHOT)
                {
                    this.particles.Add(this.CreateUpSpinWater(beWaterWheel.power, spin, beWaterWheel.undershotSplashParticlePos));
                    this.particles.Add(this.CreateBreastDownSpinWater(beWaterWheel.power, spin, beWaterWheel.breastshotDownParticlePos));
                }
                if (beWaterWheel.power.type == WaterwheelType.OVERSHOT)
                {
                    this.particles.Add(this.CreateSplashWater(beWaterWheel.overshotSplashpParticlePos));
                    this.particles.Add(this.CreateOverShotSpinWater(beWaterWheel.overshotDropParticlePos));
                }


                for (int i = 0; i < this.particles.Count; i++)
                {
                    AdvancedParticleProperties particle = this.particles[i];
                    particle.WindAffectednesAtPos = windAffectednessAtPos;
                    manager.Spawn(particle);
                }

                // The key is a copy of pos, so the dictionary entry does not share the caller's
                // BlockPos instance.
                this.lastAngleRad[pos.Copy()] = beWaterWheel.AngleRad;
            }
            catch (NullReferenceException ex)
            {
                this.api.World.Logger.Debug("Seems there was a null reference for particles: ");
                this.api.World.Logger.Debug(ex.Message);
                this.api.World.Logger.Debug("--- Stackstrace --- ");
                this.api.World.Logger.Debug(ex.StackTrace);
                this.api.World.Logger.Debug("--- Stackstrace end --- ");
            }
        }

        /// <summary>
        /// Each builder starts from CreateWaterParticle and overrides the spawn offset, quantity,
        /// velocity and lifetime. It then anchors the particle at the given block position plus
        /// this block's TopMiddlePos.
        /// </summary>
        private AdvancedParticleProperties CreateOverShotSpinWater(BlockPos overshotDropParticlePos)
        {

            AdvancedParticleProperties particle = this.CreateWaterParticle();
            particle.PosOffset = [
                NatFloat.createUniform(0, 0.15f),
                NatFloat.createUniform(0f, 0.2f),
                NatFloat.createUniform(0, 0.5f)
            ];
            // NatFloat.createUniform takes an average and a variance, so 0.6 with variance 0 is a
            // fixed quantity.
            particle.Quantity = NatFloat.createUniform(0.6f, 0f);
            particle.Velocity = [
                NatFloat.createUniform(0.2f, 0.1f),
                NatFloat.createUniform(0.2f, 0),
                NatFloat.createUniform(0.2f, 0.1f)
            ];
            particle.LifeLength = NatFloat.createUniform(0.33f, 0);

            particle.basePos.X = overshotDropParticlePos.X + TopMiddlePos.X;
            particle.basePos.Y = overshotDropParticlePos.Y + TopMiddlePos.Y;
            particle.basePos.Z = overshotDropParticlePos.Z + TopMiddlePos.Z;

            return particle;
        }

        private AdvancedParticleProperties CreateSplashWater(BlockPos overshotSplashpParticlePos)
        {
            AdvancedParticleProperties particle = this.CreateWaterParticle();
            particle.PosOffset = [
                NatFloat.createUniform(0, 0.15f),
                NatFloat.createUniform(0f, 0.2f),
                NatFloat.createUniform(0, 0.5f)
            ];
            particle.Quantity = NatFloat.createUniform(0.6f, 0f);
            // A straight upward speed of 1 with horizontal spread of ±0.5. TerrainCollision and
            // SwimOnLiquid let the splash stop on terrain and float on water.
            particle.Velocity = [
                NatFloat.createUniform(0, 0.5f),
                NatFloat.createUniform(1f, 0f),
                NatFloat.createUniform(0, 0.5f)
            ];
            particle.LifeLength = NatFloat.createUniform(0.33f, 0);
            particle.TerrainCollision = true;
            particle.SwimOnLiquid = true;

            particle.basePos.X = overshotSplashpParticlePos.X + TopMiddlePos.X;
            particle.basePos.Y = overshotSplashpParticlePos.Y + TopMiddlePos.Y;
            particle.basePos.Z = overshotSplashpParticlePos.Z + TopMiddlePos.Z;

            return particle;
        }

        private AdvancedParticleProperties CreateUpSpinWater(WaterwheelPower power, float rotationSpeed, BlockPos undershotSplashParticlePos)
        {
            AdvancedParticleProperties particle = this.CreateWaterParticle();
            particle.PosOffset = [
                NatFloat.createUniform(0, 0.15f),
                NatFloat.createUniform(0f, 0.2f),
                NatFloat.createUniform(0, 0.5f)
            ];
            particle.Quantity = NatFloat.createUniform(0.4f, 0f);
            // Upward speed averages ParticleUpVelocityWithMax(spin, 2) with ±1 spread. A spin of
            // 0.05 rad gives 1.0, and a spin of 0.15 rad gives 3, which is capped at 2.
            particle.Velocity = [
                NatFloat.createUniform(0f, 0.2f),
                NatFloat.createUniform(this.ParticleUpVelocityWithMax(rotationSpeed, 2), 1f),
                NatFloat.createUniform(0f, 0.2f)
            ];
            particle.LifeLength = NatFloat.createUniform(1f, 0);

            particle.basePos.X = undershotSplashParticlePos.X + TopMiddlePos.X;
            particle.basePos.Y = undershotSplashParticlePos.Y + TopMiddlePos.Y;
            particle.basePos.Z = undershotSplashParticlePos.Z + TopMiddlePos.Z;

            return particle;
        }

        private AdvancedParticleProperties CreateBreastDownSpinWater(WaterwheelPower power, float rotationSpeed, BlockPos breastshotDownParticlePos)
        {
            AdvancedParticleProperties particle = this.CreateWaterParticle();
            particle.PosOffset = [
                NatFloat.createUniform(0, 0.15f),
                NatFloat.createUniform(0f, 0.2f),
                NatFloat.createUniform(0, 0.5f)
            ];
            // A smaller, shorter-lived spray than the upward one, with quantity 0.2 and lifetime
            // 0.4, moving 0.3 ± 0.1 on both horizontal axes.
            particle.Quantity = NatFloat.createUniform(0.2f, 0f);
            particle.Velocity = [
                NatFloat.createUniform(0.3f, 0.1f),
                NatFloat.createUniform(0.2f, 0f),
                NatFloat.createUniform(0.3f, 0.1f)
            ];
            particle.LifeLength = NatFloat.createUniform(0.4f, 0);

            particle.basePos.X = breastshotDownParticlePos.X + TopMiddlePos.X;
            particle.basePos.Y = breastshotDownParticlePos.Y + TopMiddlePos.Y;
            particle.basePos.Z = breastshotDownParticlePos.Z + TopMiddlePos.Z;

            return particle;
        }

        private AdvancedParticleProperties CreateWaterParticle()
        {
            // A new instance on each call, so overrides made by one builder never affect another
            // particle. The opacity evolves quadratically, the size starts at 0.4 ± 0.05 and grows
            // linearly, and gravity is halved. Terrain collision is off unless a builder turns it
            // on.
            AdvancedParticleProperties particle = new();
            particle.ParticleModel = EnumParticleModel.Quad;
            particle.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.QUADRATIC, -16f);
            particle.GravityEffect = NatFloat.createUniform(0.5f, 0f);
            particle.Velocity = [
                NatFloat.createUniform(0f, 0.1f),
                NatFloat.createUniform(0, 0),
                NatFloat.createUniform(0f, 0.1f)
            ];
            particle.Quantity = NatFloat.createUniform(0.2f, 0f);
            particle.LifeLength = NatFloat.createUniform(0.33f, 0f);
            particle.Size = NatFloat.createUniform(0.4f, 0.05f);
            particle.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 0.7f);
            particle.HsvaColor = [
                NatFloat.createUniform(110f, 0.1f),
                NatFloat.createUniform(80f, 40f),
                NatFloat.createUniform(210f, 30f),
                NatFloat.createUniform(150f, 25f)
            ];
            particle.TerrainCollision = false;

            return particle;
        }

        private float ParticleUpVelocityWithMax(float rotationSpeed, float maxVelocity)
        {
            // Scales the per-tick angle change by 20 and caps it at maxVelocity. There is no lower
            // bound, so a negative spin passes through as a negative speed.
            float speed = 20f * rotationSpeed;
            if (speed > maxVelocity)
            {
                return maxVelocity;
            }
            return speed;
        }

        public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
        {
            BEBehaviorWaterWheel? beWaterWheel =
                this.api.World.BlockAccessor.GetBlockEntity(pos)
                    ?.GetBehavior<BEBehaviorWaterWheel>();

            // A complete wheel uses the "waterwheel-complete" language key in this block's domain.
            // Any other state falls back to the base name.
            if (beWaterWheel is { IsComplete: true })
            {
                return Lang.Get($"{Code.Domain}:waterwheel-complete");
            }

            return base.GetPlacedBlockName(world, pos);
        }

        public override string GetPlacedBlockInfo(
            IWorldAccessor world,
            BlockPos pos,
            IPlayer forPlayer
        ) => base.GetPlacedBlockInfo(world, pos, forPlayer);

        public override void OnBlockBroken(
            IWorldAccessor world,
            BlockPos pos,
            IPlayer byPlayer,
            float dropQuantityMultiplier = 1f
        )
        {
            if (
                this.api.World.BlockAccessor.GetBlockEntity(pos)
                    ?.GetBehavior<BEBehaviorWaterWheel>()
                is { } beGen
            )
            {
                // The behaviour's DropSpin runs before the base break, while the block entity is
                // still reachable at pos.
                beGen.DropSpin(world, pos, byPlayer);
            }

            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }
    }
}
