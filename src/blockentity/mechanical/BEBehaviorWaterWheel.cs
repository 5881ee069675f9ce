/*
 * Drives a mechanical-power rotor whose output depends on an inserted wheel item that carries its
 * own durability. Players insert and repair the wheel through OnInteract. On the server, three
 * timers run: every 500 ms wear is removed while the rotor is powered and turning, every second
 * the entity is resent to clients, and every 2 s power is requested from WaterwheelHelper or
 * zeroed once durability sits at its floor of 1. The client picks one of four damage shapes from
 * the durability percentage, and DropSpin turns the durability already lost into item damage.
 */
#region

using System;
using System.Text;
using gates.src;
using gates.src.util;
using medievalexpansion.src.interfaces;
using medievalexpansion.src.model;
using medievalexpansion.src.util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent.Mechanics;

#endregion

namespace medievalexpansion.src.blockentity.mechanical;

public class BEBehaviorWaterWheel : BEBehaviorMPRotor
{
    /// <summary>
    /// Item code path of the wheel; TryAddWheel compares only the path, while Initialize and
    /// DropSpin prefix it with the mod's asset domain.
    /// </summary>
    private readonly string spinName = "waterwheelspin-oak";

    private readonly AssetLocation nothing = new("game:block/basic/nothing.json");

        /// <summary>
        /// Calendar hour of the last wear step, advanced only when wear is applied, so after an
        /// idle stretch the first turning tick is due at once.
        /// </summary>
        private double runningTotalHours;
        private float lastTickAngleRad;

        /// <summary>
        /// A value of 1 marks the maximum as not yet known: Initialize then reads it from the wheel
        /// item, and GetDurabilityPercantage reports 100 %.
        /// </summary>
        private int defaultDurability = 1;
        private float configuredDamageModifier = 1;
        /// <summary>
        /// Stays -1 until Initialize, FromTreeAttributes or TryAddWheel sets it. Wear never takes
        /// it below 1, and 1 counts as broken.
        /// </summary>
        private float durability = -1;
        private float durabilityCheckInterval = 0.016f;
        public bool hasSpin;

        /// <summary>
        /// Wear per step before the configured modifier; with a modifier of 2, each step removes 2
        /// points.
        /// </summary>
        private float damagePerTick = 1;
        public WaterwheelPower power;
        public BlockPos overshotDropParticlePos;
        public BlockPos overshotSplashpParticlePos;
        public BlockPos undershotSplashParticlePos;
        public BlockPos breastshotDownParticlePos;
        public BlockFacing Facing { get; private set; }
        protected override AssetLocation Sound
        {
            get { return null; }
        }

        protected override float Resistance
        {
            get { return 0.4f; }
        }

        protected override double AccelerationFactor
        {
            get { return 0.5; }
        }

        protected override float TargetSpeed
        {
            // Linear in the power setting: a setting of 50 gives a target speed of 0.5.
            get { return 0.01f * power.PowerSetting; }
        }

        protected override float TorqueFactor
        {
            get { return power.TorqueFactor; }
        }

        public bool CanRepair
        {
            get {
                if (durability < defaultDurability)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool RequiresRepair
        {
            get
            {
                // Wear stops at 1, so reaching 1 means no power is emitted and the info text asks
                // for repair.
                if (durability <= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsComplete
        {
            get
            {
                if (hasSpin)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        public BEBehaviorWaterWheel(BlockEntity blockentity) : base(blockentity)
        {
        }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            Facing = BlockFacing.FromCode(Block.Variant["side"]);
            if (Facing == null)
            {
                Facing = BlockFacing.NORTH;
            }
            // Still 1 means nothing has set the maximum yet, so the wheel item's configured
            // durability is used.
            if (defaultDurability <= 1)
            {
                defaultDurability = api.World.GetItem(new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + spinName)).Durability;
            }

            // Catches the initial -1, a zero and values above the maximum, and resets them to
            // full.
            if (durability <= 0 || durability > defaultDurability)
            {
                durability = defaultDurability;
            }

                                
            base.Initialize(api, properties);
            if (power == null)
            {
                power = new WaterwheelPower();
            }

            if (api.Side == EnumAppSide.Server)
            {
                // The modifier is read only on the server; clients get it through the synced tree
                // attributes.
                configuredDamageModifier = WaterwheelHelper.Instance((ICoreServerAPI) api).WaterwheelDamageModifier;
            }
            // All three listeners are registered on both sides; each callback checks the side
            // itself.
            Blockentity.RegisterGameTickListener(OnServerTickAngleSync, 500);
            Blockentity.RegisterGameTickListener(OnServerTickClientSync, 1000);
            Blockentity.RegisterGameTickListener(OnServerTick, 2000);           

            // These are fixed offsets around the spin position, worked out once because Facing is
            // set only here.
            BlockPos spin = WaterwheelHelper.CalculateSpinPosition(Position, Facing);
            overshotSplashpParticlePos = BlockPosCalculator.GetLeftToRightPositionVertical(-1, -1, Facing, spin);
            overshotDropParticlePos = BlockPosCalculator.GetLeftToRightPositionVertical(-1, 1, Facing, spin);
            undershotSplashParticlePos = BlockPosCalculator.GetLeftToRightPositionVertical(1, -1, Facing, spin);
            breastshotDownParticlePos = BlockPosCalculator.GetLeftToRightPositionVertical(-1, 0, Facing, spin);
        }

        private void OnServerTickAngleSync(float tick)
        {
            if (!Api.Side.IsServer())
            {
                return;
            }

            // A modifier of zero or less turns wear off; the stored angle is then not refreshed
            // either.
            if (configuredDamageModifier <= 0)
            {
                return;
            }

            // Example: with modifier 1.5 and the wheel turning under power, each due step removes
            // 1.5, so a 1000-point wheel reaches the floor of 1 after 666 steps.
            if ((Api.World.Calendar.TotalHours - runningTotalHours) >= durabilityCheckInterval)
            {
                if (power.PowerSetting > 0 && isRotating())
                {
                        durability -= damagePerTick * configuredDamageModifier;
                        if (durability < 1)
                        {
                            durability = 1;
                        }

                        runningTotalHours = Api.World.Calendar.TotalHours;
                }
            }

            // Stored after the wear check, so isRotating compared against the previous tick's
            // angle.
            lastTickAngleRad = AngleRad;
        }

        /// <summary>
        /// may be inaccurate due to delta calc
        /// </summary>
        private bool isRotating()
        {
            // Needs both an angle change of more than 0.001 rad since the last 500 ms tick and a
            // network speed above 0.001.
            float delta = AngleRad - lastTickAngleRad;
            if (delta > 0.001f || delta < -0.001f)
            {
                return network.Speed > 0.001f;
            }
            return false;
        }


        private void OnServerTickClientSync(float tick)
        {
            if (Api.Side == EnumAppSide.Server)
            {
                Blockentity.MarkDirty(true);
            }
        }

            private void OnServerTick(float tick)
        {
            if (Api.Side == EnumAppSide.Server && IsComplete)
            {
                // At the floor, power and torque are zeroed, which also zeroes TargetSpeed and
                // TorqueFactor.
                if (durability > 1)
                {
                    WaterwheelHelper.Instance((ICoreServerAPI)Api).EmitPowerSetting(this, Facing, power);
                }
                else
                {
                    power.PowerSetting = 0;
                    power.TorqueFactor = 0;
                }
            }
        }


        protected override void updateShape(IWorldAccessor worldForResolve)
        {
            if (worldForResolve.Side != EnumAppSide.Client || Block == null)
            {
                return;
            }

            if (hasSpin)
            {
                AssetLocation shapeloc;
                // Example: 300 of 1000 is 30 %, which selects the lightly damaged shape; anything
                // at or below 1 % already shows the destroyed shape.
                if (GetDurabilityPercantage() >= 75)
                {
                    shapeloc = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-spin.json");
                }
                else if (GetDurabilityPercantage() >= 25)
                { 
                    shapeloc = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-spin-ldmg.json");
                }else if (GetDurabilityPercantage() > 1)
                {
                    shapeloc = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-spin-hdmg.json");
                }else if (GetDurabilityPercantage() <= 1)
                {
                    shapeloc = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-spin-destr.json");
                }
                else
                {
                    // Reached only when the percentage is NaN, which fails every comparison above.
                    Api?.Logger.VerboseDebug("Durability problem on Waterwheel, no durability calculation available, loading default shape");
                    shapeloc = new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "shapes/block/wood/waterwheel-spin.json");
                }

                float rotation = EmitRotationOfShape();
                Shape = new CompositeShape { Base = shapeloc, rotateY = rotation };
            }
            else
            {
                Shape = null;
            }
        }

        private float EmitRotationOfShape()
        {
            // Index 0, 1 and 2 give 0°, -90° and -180°; any other index gives 90°.
            switch (BlockFacing.FromCode(Block.Variant["side"]).Index)
            {
                case 0: return 0;   // South
                case 1: return -90;  // West
                case 2: return -180; // North
                default: return 90; // East
            }
        }

        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            if(!IsComplete) { 
                ItemSlot activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
                if (!activeSlot.Empty)
                {
                    TryAddWheel(activeSlot);
                }
            }

            // Runs after the insert step, so a single sneaking click can insert a damaged wheel
            // and then try to repair it with whatever is left in the hand.
            if (CanRepair)
            {
                if (byPlayer.Entity.Controls.Sneak)
                {
                    ItemSlot activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
                    if (!activeSlot.Empty)
                    {
                        TryRepair(activeSlot);
                    }
                }
            }
            // The interaction is always reported as handled.
            return true;
        }

        private void TryRepair(ItemSlot slot)
        {
            if(slot.Itemstack.Item!=null && slot.Itemstack.Item.Attributes != null)
            {
                // Each use adds repairDurability (500 if absent), capped at the maximum, so 700 +
                // 500 on a 1000-point wheel gives 1000. One item is consumed per click.
                if (slot.Itemstack.Item.Attributes["canRepairConstructions"].AsBool(false))
                {
                    durability+=slot.Itemstack.Item.Attributes["repairDurability"].AsInt(500);
                    if(durability > defaultDurability)
                    {
                        durability = defaultDurability;
                    }
                    slot.TakeOut(1);
                    slot.MarkDirty();
                }
            }
        }

        private void TryAddWheel(ItemSlot slot)
        {
            if(!hasSpin && slot.Itemstack.Collectible.Code.Path == spinName)
            {
                // Durability carries over from the item's durability attribute; when that
                // attribute is missing, as on a new item, the item's maximum is used.
                durability = slot.Itemstack.Attributes.GetInt("durability", slot.Itemstack.Item.GetMaxDurability(slot.Itemstack));
                defaultDurability = slot.Itemstack.Collectible.GetMaxDurability(slot.Itemstack);

                slot.TakeOut(1);
                slot.MarkDirty();
                hasSpin = true;
                // Resends the entity so clients pick up hasSpin and redraw with the wheel shape.
                Blockentity.MarkDirty(true);
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
        {
            // Power fields are restored only if power already exists. Missing keys read as 0 or
            // false.
            if (power != null)
            {
                power.type = (WaterwheelType)tree.GetInt("type");
                power.PowerSetting = tree.GetFloat("p");
                power.TorqueFactor = tree.GetFloat("t");
            }
            hasSpin = tree.GetBool("hasSpin");
            durability = tree.GetFloat("durability");
            configuredDamageModifier = tree.GetFloat("configuredDamageModifier");
            defaultDurability = tree.GetInt("defaultDurability");
            base.FromTreeAttributes(tree, world);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            // Keys must match those read in FromTreeAttributes.
            tree.SetInt("type", (int)power.type);
            tree.SetFloat("durability", durability);
            tree.SetFloat("configuredDamageModifier", configuredDamageModifier);
            tree.SetInt("defaultDurability", defaultDurability);
            tree.SetFloat("p", power.PowerSetting);
            tree.SetFloat("t", power.TorqueFactor);
            tree.SetBool("hasSpin", hasSpin);
            base.ToTreeAttributes(tree);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            // A working wheel shows durability and efficiency, a broken one shows the repair hint,
            // and any inserted wheel shows its type.
            if(!IsComplete)
            {
                sb.AppendLine(Lang.Get(Block.Code.Domain + ":waterwheel-requires-gear"));
            }
            else
            {
                if(RequiresRepair)
                {
                    sb.AppendLine(Lang.Get(Block.Code.Domain + ":waterwheel-requires-repair"));
                }
                else
                {
                    sb.AppendLine(Lang.Get(Block.Code.Domain + ":waterwheel-durability", (int)GetDurabilityPercantage()));
                    sb.AppendLine(Lang.Get(Block.Code.Domain + ":waterwheel-efficiency", (int)power.PowerSetting));
                }
                sb.AppendLine(Lang.Get(Block.Code.Domain + ":waterwheel-typ", Lang.Get(Block.Code.Domain + ":waterwheel-typ-" + power.type.ToString().ToLower())));
                
            }
        }

        private float GetDurabilityPercantage()
        {

            // A durability at the floor of 1 reads as 0 % rather than a tiny fraction; otherwise
            // 750 of 1000 gives 75.
            if (defaultDurability == 1)
            {
                return 100;
            }
            if (durability == 1)
            {
                return 0;
            }
            return (durability / defaultDurability) * 100;

        }

        internal void DropSpin(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
        {
            if (hasSpin)
            {
                // A fresh item spawns at the block center and is damaged by the lost durability,
                // measured against the item's own maximum: 1000 - 640 gives 360. Convert.ToInt32
                // rounds fractions to the nearest integer, with halves going to even.
                Item item = Api.World.GetItem(new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + spinName));
                ItemStack itemstack = new ItemStack(item, 1);
                Entity entity = Api.World.SpawnItemEntity(itemstack, (Blockentity.Pos.ToVec3d().Add(0.5, 0.5, 0.5)));
                if (entity != null)
                {
                    int damage = item.Durability - Convert.ToInt32(durability);
                    EntityItem entityItem = entity as EntityItem;
                    entityItem.Itemstack.Item.DamageItem(world, byPlayer.Entity, entityItem.Slot,damage);
                }
                // Cleared even when no entity spawned.
                hasSpin = false;
            }
        }
}
