/*
 * Runs a fuel-burning brazier that also acts as a heat source. A server tick each second drains
 * fuel while it is lit, switches the block to its "extinct" variant when the fuel runs out, and
 * switches it to "cold" after more than two in-game hours without relighting. Players add fuel or
 * put the fire out through OnPlayerInteract. A "creative" mode variant never runs dry and lights
 * itself again. State goes into tree attributes and is pushed to clients every five seconds. On
 * the client, FromTreeAttributes starts or stops the looping fire sound, and OnTesselation adds a
 * log mesh picked from the remaining fuel.
 */
using System.Text;
using gates.src;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace medievalexpansion.src.blockentity
{
    public class BEFireBrazier : BlockEntity, IHeatSource
    {
        /// <summary>
        /// Fuel cap, replaced by the block attribute in Initialize. Interaction stops taking fuel
        /// once fuelBurnTime reaches it.
        /// </summary>
        public float maxFuelBurnTime = 1000f;
        /// <summary>
        /// Divisor for fuel drain: each unit of fuelBurnTime lasts 10 seconds of ticks, and
        /// GetBlockInfo multiplies by it again to show seconds.
        /// </summary>
        private float burnTimeSlowing = 10f;

        private ILoadedSound ambientSound;
        private bool clientSidePrevBurning;

        public virtual float SoundLevel => 0.66f;

        /// <summary>
        /// In-game hour at the last extinguish. The burn tick compares against it to decide when to
        /// go cold.
        /// </summary>
        public double extinguishedTotalHours = 0;

        /// <summary>
        /// True while burning and after running dry. False after a hand extinguish or going cold.
        /// It allows automatic relighting and gives a strength of 8 from GetHeatStrength while
        /// unlit.
        /// </summary>
        private bool canIgniteFuel;

        public bool IsBurning { get; private set; }

        public bool CanIgnite
        {
            get { return fuelBurnTime > 0; }
        }

        public float fuelBurnTime;

        public bool IsInfinite {  get; private set; }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (Block.Attributes != null)
            {
                maxFuelBurnTime = Block.Attributes["maxFuelBurnTime"].AsFloat(1000);
            }

            // The creative variant never runs out of fuel. Finite braziers have loaded fuel
            // clamped to the current cap.
            this.IsInfinite = Block.Variant["mode"] == "creative";
            if (!this.IsInfinite && this.fuelBurnTime > maxFuelBurnTime)
            {
                this.fuelBurnTime = maxFuelBurnTime;
            }


            // Burn logic runs every 1000 ms, and a state push to clients every 5000 ms.
            this.RegisterGameTickListener(OnBurnTick, 1000);
            this.RegisterGameTickListener(OnClientSyncTick, 5000);
        }

        private void OnClientSyncTick(float t1)
        {
            // Only the server marks the entity dirty, which sends fuel and burning state to
            // clients.
            if (Api is not ICoreClientAPI)
            {
                MarkDirty(true);
            }
        }

        private void OnBurnTick(float tick)
        {

            // All burning state changes are made on the server alone.
            if(Api is ICoreClientAPI)
            {
                return;
            }

            if (IsBurning)
            {
                canIgniteFuel = true;
                // tick is the elapsed seconds, so a 1.0 s tick removes 0.1 fuel units.
                fuelBurnTime -= tick / burnTimeSlowing;
                if (fuelBurnTime <= 0)
                {
                    fuelBurnTime = 0;
                    // An infinite brazier stays lit at zero fuel.
                    if (!IsInfinite)
                    {
                        Extinguish();
                    }
                }
            }
            else
            {
                // Relights on its own if infinite, or if it ran dry earlier and has since been
                // refuelled. For example, fuel hits 0, Extinguish leaves canIgniteFuel true, a
                // player adds fuel, and the next tick calls Ignite.
                if (!IsBurning && (IsInfinite || (canIgniteFuel && fuelBurnTime > 0)))
                {
                    Ignite();
                }
                else if (!IsInfinite && !IsBurning && Block.Variant["burnstate"] == "extinct" && Api.World.Calendar.TotalHours - extinguishedTotalHours > 2)
                {
                    // After more than two in-game hours extinct, the brazier loses automatic
                    // relighting and shows the cold variant.
                    canIgniteFuel = false;
                    setBlockState("cold");
                }
            }
        }

        /// <summary>
        /// autoIgnite is true when fuel ran out and false when a player puts the fire out, so in
        /// that case only TryIgnite lights it again.
        /// </summary>
        private void Extinguish(bool autoIgnite = true)
        {
            IsBurning = false;
            extinguishedTotalHours = Api.World.Calendar.TotalHours;
            canIgniteFuel = autoIgnite;
            setBlockState("extinct");
        }

        /// <summary>
        /// Entry point for outside ignition. It does nothing without fuel or while already lit.
        /// </summary>
        internal void TryIgnite()
        {
            if (!IsBurning && fuelBurnTime > 0)
            {
                Ignite();
            }
        }

        private void Ignite()
        {
            IsBurning = true;
            setBlockState("lit");
            MarkDirty();
        }

        /// <summary>
        /// Creative-mode braziers ignore interaction. An empty hand puts out a lit fire. Returning
        /// false for an empty hand on an unlit brazier marks the interaction as not handled.
        /// </summary>
        internal bool OnPlayerInteract(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!IsInfinite)
            {
                ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
                if (slot.Empty)
                {
                    if (IsBurning)
                    {
                        Extinguish(false);
                        return true;
                    }
                    return false;
                }
                CombustibleProperties combustibleProps = slot.Itemstack.Collectible.CombustibleProps;
                // Accepts only items, not blocks, that burn at 700 or hotter for 24 or more, and
                // only while below the cap. Each accepted item adds its full BurnDuration.
                if (slot.Itemstack.Item != null && combustibleProps != null && combustibleProps.BurnTemperature >= 700 && combustibleProps.BurnDuration >= 24 && fuelBurnTime < maxFuelBurnTime)
                {
                    fuelBurnTime += combustibleProps.BurnDuration;

                    MarkDirty(true);

                    // The item is consumed unless the player is in creative game mode.
                    if (byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
                    {
                        slot.TakeOut(1);
                        slot.MarkDirty();
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Strength is 20 while lit, 8 while unlit but able to relight, and 0 otherwise.
        /// </summary>
        public float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos)
        {
            float strength = 20;
            if (!IsBurning)
            {
                strength = canIgniteFuel ? 8 : 0;
            }

            return strength;
        }

        public void setBlockState(string state)
        {
            // Swaps only the burnstate variant. If no such block exists, nothing changes. Block is
            // reassigned so later Variant reads see the new state.
            AssetLocation location = Block.CodeWithVariant("burnstate", state);
            Block block = Api.World.GetBlock(location);
            if (block != null)
            {
                Api.World.BlockAccessor.ExchangeBlock(block.Id, Pos);
                Block = block;
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            fuelBurnTime = tree.GetFloat("fuelBurnTime");
            canIgniteFuel = tree.GetBool("canIgniteFuel");
            IsBurning = tree.GetBool("isBurning");
            extinguishedTotalHours = tree.GetDouble("extinguishedTotalHours");
            // Client side: the sound is toggled only when the burning state differs from the last
            // sync, and the entity is marked dirty so the mesh is redrawn to match.
            if (Api?.Side == EnumAppSide.Client)
            {
                if (clientSidePrevBurning != IsBurning)
                {
                    ToggleAmbientSounds(IsBurning);
                    clientSidePrevBurning = IsBurning;
                    MarkDirty(true);
                }
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("fuelBurnTime", fuelBurnTime);
            tree.SetBool("isBurning", IsBurning);
            tree.SetBool("canIgniteFuel", canIgniteFuel);
            tree.SetDouble("extinguishedTotalHours", extinguishedTotalHours);
        }

        public void ToggleAmbientSounds(bool on)
        {
            if (Api.Side != EnumAppSide.Client)
            {
                return;
            }
            if (on)
            {
                // Prevents a second looping sound from starting while one is already playing.
                if (ambientSound == null || !ambientSound.IsPlaying)
                {
                    this.ambientSound = (Api as ICoreClientAPI).World.LoadSound(new SoundParams()
                    {
                        Location = new AssetLocation("game:sounds/environment/fireplace.ogg"),
                        ShouldLoop = true,
                        Position = Pos.ToVec3f().Add(0.5f, 0.25f, 0.5f),
                        DisposeOnFinish = false,
                        Volume = SoundLevel
                    });

                    // A random start offset keeps nearby braziers from sounding in lockstep.
                    ambientSound.PlaybackPosition = ambientSound.SoundLengthSeconds * (float)Api.World.Rand.NextDouble();
                    ambientSound.Start();
                }
            }
            else
            {
                ambientSound.Stop();
                ambientSound.Dispose();
                ambientSound = null;
            }
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            base.OnTesselation(mesher, tesselator);
            ICoreClientAPI api = Api as ICoreClientAPI;
            // The log mesh is drawn only with fuel or in infinite mode. The file name is built as
            // log level plus burnstate, for example 200 fuel while lit gives
            // firebrazier-log2-lit.json. Returning false keeps the default block mesh as well.
            if (IsInfinite || fuelBurnTime > 0)
            {
                Shape blockShape = api.Assets
                    .TryGet(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/metal/firebrazier-log" + (IsInfinite ? 3 : EmitLogLevel(fuelBurnTime)) + "-" + Block.Variant["burnstate"] + ".json")
                    .ToObject<Shape>(null);
                api.Tesselator.TesselateShape(Block, blockShape, out MeshData fireMesh);
                mesher.AddMeshData(fireMesh);
            }
            return false;
        }

        /// <summary>
        /// Fuel of 120 or less gives level 1, 121 to 300 gives level 2, and above 300 gives level
        /// 3; for example, 200 gives 2.
        /// </summary>
        private int EmitLogLevel(float time)
        {
            if (time <= 2 * 60f)
            {
                return 1;
            }
            else if (time <= 5 * 60f)
            {
                return 2;
            }
            return 3;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            if (fuelBurnTime > 0)
            {
                // Shows fuel in seconds, so 30 fuel units display as 300.
                sb.AppendLine(Lang.Get(Block.Code.Domain + ":firebrazier-burningtime", (int)(fuelBurnTime * burnTimeSlowing)));
            }
        }

        public override void OnBlockBroken(IPlayer byPlayer)
        {
            base.OnBlockBroken(byPlayer);
            if (ambientSound != null)
            {
                ToggleAmbientSounds(on: false);
            }
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            if (ambientSound != null)
            {
                ToggleAmbientSounds(on: false);
            }
        }
    }
}
