/*
 * Holds the mutable result of a waterwheel calculation: the summed power, the torque factor, the
 * detected type and the count of contributing blocks.
 */
using medievalexpansion.src.util;

namespace medievalexpansion.src.model 
{
    public class WaterwheelPower
    {
        public float PowerSetting { get; set; } 
        public float TorqueFactor { get; set; } = 0.75f;
        public WaterwheelType type { get; set; }

        public int effectiveBlocks = 0;

        public void UpdateTorqueFactor(float bonusTorqueEfficency = 0)
        {
            // Example: 3 blocks with bonus 0 give 3 / 4 = 0.75. One block gives 0.25, which the
            // floor raises to 0.5.
            float newval = effectiveBlocks / (4 - bonusTorqueEfficency);
            this.TorqueFactor = newval <= 0.5f ? 0.5f : newval ;
        }

    }
}
