/*
 * Adjusts the perish rate that in-world containers compute. The prefix returns true, so the game's
 * own calculation always runs first. The postfix then scales that result by the bonus of the first
 * registered refrigerator position that lies inside the container's room. Containers with no room
 * are skipped, and so are rooms that have exits while their skylights are at least as many as
 * their non-skylights.
 */
using HarmonyLib;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using System;
using medievalexpansion.src.busineslogic;

namespace medievalexpansion.src.blockentity.harmony;

[ HarmonyPatch( typeof( InWorldContainer ), "GetPerishRate" ) ]
public class BlockEntityContainer_Harmony_PerishRate
{
  [ HarmonyPrefix ]
  private static bool Prefix( InWorldContainer __instance, ref float __result )
  {
    return true;
  }

  [ HarmonyPostfix ]
  private static void Postfix( ref float __result, InWorldContainer __instance )
  {
    Room room = __instance.Room;
    // As an example, a room with 0 exits always qualifies, while a room with 2 exits qualifies
    // only when skylights are fewer than non-skylights.
    if ( room == null || ( room.ExitCount != 0 && room.SkylightCount >= room.NonSkylightCount ) )
    {
      return;
    }

    BlockPos refridgePos = RoomRefridgePositionManager.Instance().RoomRefridgerPosition.Find( ( BlockPos pos ) => room.Location.Contains(pos) );
    if ( refridgePos != null )
    {
      BEBehaviorRoomRefridge refridge = __instance.Inventory.Api.World.BlockAccessor.GetBlockEntity( refridgePos )?.GetBehavior<BEBehaviorRoomRefridge>();
      if ( refridge != null )
      {
        __result *= refridge.GetRefrigeBonus();
      }
    }
  }
}
