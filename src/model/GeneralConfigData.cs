/*
 * Holds general settings; the property initializers give the values a new instance starts with.
 */
namespace medievalexpansion.src.model
{
    class GeneralConfigData
    {
        /// <summary>
        /// WaterwheelHelper.Instance(api) reads this once as its damage modifier.
        /// </summary>
        public float WaterWheelDamageMultiplier { get; set; } = 1.0f;
        public float RoomRefrigeMultiplier { get; set; } = 0.5f;
        public double PileCoolingHoursPerLayer { get; set; } = 8;
        public long VanillaFenceGateOpenedTimeMillis { get; set; } = 2500L;
        public long VanillaDoorsOpenedTimeMillis { get; set; } = 7000L;
        public bool EnableAurochs { get; set; } = true;

        public bool EnableIceMix { get; set; } = true;

        public bool EnableFloorPlates { get; set; } = true;
    }
}
