/*
 * Computes a waterwheel's power on the server from nearby water. The first Instance(api) call
 * stores the API and loads per-type power data and the damage modifier; EmitPowerSetting needs
 * that to have happened. EmitPowerSetting takes the block one step ahead as the spin position and
 * detects the wheel type. It then sums the water strength over a type-specific range, divides the
 * sum by 3, caps it at MaxStrength and sets the torque factor from the number of blocks that
 * contributed.
 */
using gates.src.util;
using medievalexpansion.src.blockentity.mechanical;
using medievalexpansion.src.busineslogic;
using medievalexpansion.src.model;
using medievalexpansion.src.util;

using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace medievalexpansion.src.interfaces
{
    public sealed class WaterwheelHelper
    {
		private ICoreServerAPI serverAPI;
		private static Lazy<WaterwheelHelper> instance = new Lazy<WaterwheelHelper>(() => new WaterwheelHelper());
		Dictionary<WaterwheelType, WaterwheelPowerData> powerDataDict = new Dictionary<WaterwheelType, WaterwheelPowerData>();
		public float WaterwheelDamageModifier => waterwheelDamageModifier;
		private float waterwheelDamageModifier = 1f;
		
		/// <summary>
		/// Only the first call after creation or Dispose uses the given API. Later calls return the
		/// loaded instance unchanged, whatever API they pass.
		/// </summary>
		public static WaterwheelHelper Instance(ICoreServerAPI api)
		{
			var instance = WaterwheelHelper.instance.Value;
			if(instance.serverAPI == null)
			{
				instance.serverAPI  = api;
				instance.powerDataDict = FileManager.Instance(api).LoadWaterwheelsPowerData();
				instance.waterwheelDamageModifier = FileManager.Instance(api).LoadGeneralConfig().WaterWheelDamageMultiplier;

			}
            return instance;
		}

		public static WaterwheelHelper Instance()
		{
			return WaterwheelHelper.instance.Value;
		}

		/// <summary>
		/// Only the API is cleared, so the next Instance(api) reloads the data. Reading Value also
		/// creates the instance if none exists.
		/// </summary>
		public static void Dispose()
		{
			if(instance != null && instance.Value != null)
			{
				instance.Value.serverAPI = null;
			}
		}

		/// <summary>
		/// Index 1 gives the block to the east, 2 the block to the south and 3 the block to the
		/// west. Any other index gives the block to the north.
		/// </summary>
		public static BlockPos CalculateSpinPosition(BlockPos blockposition,BlockFacing facing)
		{
			BlockPos upPosition;
			switch (facing.Index)
			{
				case 1:
					upPosition = blockposition.EastCopy(1);
					break;
				case 2:
					upPosition = blockposition.SouthCopy(1);
					break;
				case 3:
					upPosition = blockposition.WestCopy(1);
					break;
				default:
					upPosition = blockposition.NorthCopy(1);
					break;
			}

			return upPosition;
		}

		/// <summary>
		/// The first hit wins. Water above level 1 at (-2, 0) means breastshot. Otherwise, a
		/// penstock at (0, 2) ending in the clockwise facing, or at (-2, 2) ending in the
		/// counterclockwise facing, means overshot. Anything else is undershot.
		/// </summary>
		private WaterwheelType DetectType(BlockPos spinPosition, BlockFacing facing)
		{
			BlockPos pos = BlockPosCalculator.GetLeftToRightPositionVertical(-2, 0, facing, spinPosition);
			Block block = serverAPI.World.BlockAccessor.GetBlock(pos);

			if (block.Code.Path.StartsWith("water-") && block.LiquidLevel > 1)
			{
				return WaterwheelType.BREASTSHOT;
			}

			BlockPos pos2 = BlockPosCalculator.GetLeftToRightPositionVertical(0, 2, facing, spinPosition);
			Block block2 = serverAPI.World.BlockAccessor.GetBlock(pos2);

			BlockPos pos3 = BlockPosCalculator.GetLeftToRightPositionVertical(-2, 2, facing, spinPosition);
			Block block3 = serverAPI.World.BlockAccessor.GetBlock(pos3);


			if ((block2.Code.Path.StartsWith("waterwheelpenstock-") && block2.Code.Path.EndsWith(facing.GetCW().Code)) ||
				(block3.Code.Path.StartsWith("waterwheelpenstock-") && block3.Code.Path.EndsWith(facing.GetCCW().Code)))
			{
				return WaterwheelType.OVERSHOT;
			}

			return WaterwheelType.UNDERSHOT;
		}

		private float CheckLimit(float current, float max)
		{

            if (current > max)
            {
				return max;
            }
            else
            {
                return current;
            }
        }

		public void EmitPowerSetting(BEBehaviorWaterWheel blockEntityBehavior, BlockFacing facing, WaterwheelPower power)
		{

			BlockPos spinPosition = CalculateSpinPosition(blockEntityBehavior.GetPosition(), facing);
			var waterFacingRequirement = facing.GetCW();
			power.type = DetectType(spinPosition, facing);
			// Only effectiveBlocks is reset. PowerSetting is not, so the sums below add to
			// whatever power already holds.
			power.effectiveBlocks = 0;
			// powerData stays null for a type missing from the loaded data, and it is read below
			// without a check, so every type needs an entry.
			powerDataDict.TryGetValue(power.type, out WaterwheelPowerData powerData);


			switch (power.type)
			{
				case WaterwheelType.OVERSHOT:
					{
						// Overshot scans x fixed at -1 with y from 1 to -1. The other types scan y
						// fixed at -1 with x from -1 to 1.
						EmitPowerSetting(power, spinPosition, facing, waterFacingRequirement, -1, 1, -1, -1);
						//Effectivity so that it is not that strong 
						power.PowerSetting = power.PowerSetting != 0 ? power.PowerSetting / 3f : power.PowerSetting;
					}
					break;

				case WaterwheelType.BREASTSHOT:
					{
						//Special because we need the first block to force it.
						BlockPos fromPos = BlockPosCalculator.GetLeftToRightPositionVertical(-1, 0, facing, spinPosition);
						Block block = serverAPI.World.BlockAccessor.GetBlock(fromPos);
						power.PowerSetting += GetWaterStrength(block, waterFacingRequirement);
						if (power.PowerSetting > 0)
						{
							power.effectiveBlocks = 1;
						}

						EmitPowerSetting(power, spinPosition, facing, waterFacingRequirement, -1, -1, 1, -1);
						//Effectivity so that it is not that strong 
						power.PowerSetting = power.PowerSetting != 0 ? power.PowerSetting / 3f : power.PowerSetting;
					}
					break;

				default:
					{
						// Example: three flowing level 6 blocks, each whose flow has only the
						// required letter, give 3 × 100 = 300, which becomes 100 after the
						// division by 3.
						EmitPowerSetting(power, spinPosition, facing, waterFacingRequirement, -1, -1, 1, -1);
						//Effectivity so that it is not that strong 
						power.PowerSetting = power.PowerSetting != 0 ? power.PowerSetting / 3f : power.PowerSetting;
					}
					break;

			}

			power.PowerSetting = CheckLimit(power.PowerSetting, powerData.MaxStrength);

			power.UpdateTorqueFactor(powerData.TorqueBonus);
		}

		private void EmitPowerSetting(WaterwheelPower power, BlockPos spinPosition, BlockFacing facing, BlockFacing waterFacingRequirement, int startX = -1, int startY = -1, int endX = 1, int endY = -1)
		{

			BlockPos fromPos = BlockPosCalculator.GetLeftToRightPositionVertical(startX, startY, facing, spinPosition);
			BlockPos toPos = BlockPosCalculator.GetLeftToRightPositionVertical(endX, endY, facing, spinPosition);

			// Returning true keeps the search going over the whole range. Zero-strength blocks add
			// nothing and are not counted.
			serverAPI.World.BlockAccessor.SearchFluidBlocks(fromPos, toPos, (block, blockPos) =>
			{
				var strength = GetWaterStrength(block, waterFacingRequirement);
				if (strength > 0)
				{
					power.effectiveBlocks++;
				}
				power.PowerSetting += strength;
				return true;
			});
		}

		/// <summary>
		/// Only water above level 1 counts. Still water gives a quarter of the table value and "d"
		/// gives the full value. Other flows give a value only if one letter names
		/// waterFacingRequirement, and then it is scaled by (8 − letters) / 7.
		/// </summary>
		private float GetWaterStrength(Block block, BlockFacing waterFacingRequirement)
		{
			float blockStrength = 0;

			if (block.Code.Path.StartsWith("water") && block.LiquidLevel > 1)
			{
				string flow = block.Variant["flow"];
				if (flow.Equals("still"))
				{
					blockStrength += GetStrengthFromLiquidLevel(block.LiquidLevel) / 4f;
				}
				else if (flow.Equals("d"))
				{
					int lvl = block.LiquidLevel;
					// Level 7 is read as 6, so this flow gives 100 instead of the table's 60.
					if (lvl == 7)
					{
						lvl = 6;
					}
					blockStrength += GetStrengthFromLiquidLevel(lvl);
				}
				else
				{
					var chars = flow.ToCharArray();

					for (var x = 0; x < chars.Length; x++)
					{
						if (BlockFacing.FromFirstLetter(chars[x].ToString()) == waterFacingRequirement)
						{
							// Example: level 6 with flow "ne" and an east requirement gives 100 ×
							// 6/7 ≈ 85.7. A single matching letter keeps the full 100.
							var multi = 1f / 7 * (8 - chars.Length);
							blockStrength += GetStrengthFromLiquidLevel(block.LiquidLevel) * multi;
							break;
						}
					}
				}
			}

			return blockStrength;
		}

		private int GetStrengthFromLiquidLevel(int liquidlevel)
		{
			switch (liquidlevel)
			{
				case 7:
					return 60;
				case 6:
					return 100;
				case 5:
					return 80;
				case 4:
					return 60;
				case 3:
					return 40;
				case 2:
					return 20;
				default:
					return 0;

			}
		}



	}
}
