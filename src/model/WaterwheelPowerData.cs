/*
 * Holds per-type waterwheel tuning: the torque bonus and the upper cap applied to power.
 */
using medievalexpansion.src.util;

namespace medievalexpansion.src.model
{
	class WaterwheelPowerData 
	{
		public float TorqueBonus { get; set; }
		public float MaxStrength { get; set; } = -1;
	}
}
