/*
 * Makes a fire brazier block that can be lit like a campfire and that hands right-click
 * interactions to its BEFireBrazier block entity. On the client, OnLoaded builds one cached set of
 * help hints. One hint lists fuel blocks and shows only while the brazier has room for fuel. The
 * other lists igniter blocks and shows only while the brazier can be lit and is not burning.
 * Igniting is timed by the seconds the player has held the action: OnTryIgniteBlock shows sparks
 * and reports when lighting is done, and OnTryIgniteBlockOver then calls TryIgnite on the block
 * entity.
 */
using medievalexpansion.src.blockentity;
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace medievalexpansion.src.block;

public class BlockFireBrazier : Block, IIgnitable
{
  /// <summary>
  /// Stays null on the server and for the creative variant, because OnLoaded returns before filling
  /// it; GetPlacedBlockInteractionHelp replaces null with an empty array.
  /// </summary>
  private WorldInteraction[] interactions;
  public  bool               IsInfinite { get; private set; }

  public override void OnLoaded( ICoreAPI api )
  {
    base.OnLoaded( api );
    if ( api.Side != EnumAppSide.Client )
    {
      return;
    }

    ICoreClientAPI capi = api as ICoreClientAPI;

    try
    {
      // The server side returns above before reaching this line, so IsInfinite is set only on the
      // client; any exception from the variant lookup counts as not creative.
      IsInfinite = Variant[ "mode" ] == "creative";
    }
    catch ( Exception )
    {
      IsInfinite = false;
    }

    if ( IsInfinite )
    {
      return;
    }

    // ObjectCacheUtil keeps the result under this key for each api, so the search over all
    // collectibles runs once and every brazier block shares the same array.
    interactions = ObjectCacheUtil.GetOrCreate( api, "brazierBlockInteractions",
                                                delegate
                                                {
                                                  List<ItemStack> fuelStacks = new(),
                                                                  igniterStacks = new();
                                                  // Fuel means a block whose combustible properties
                                                  // burn at 700 degrees or more for at least 24
                                                  // seconds; for example, a block burning at 800
                                                  // degrees for 20 seconds is left out.
                                                  api.World.Collectibles.FindAll( ( CollectibleObject x ) => x.ItemClass == EnumItemClass.Block && x.CombustibleProps != null && x.CombustibleProps.BurnTemperature >= 700 && x.CombustibleProps.BurnDuration >= 24.0 ).ForEach( ( CollectibleObject x ) =>
                                                                                                                                                                                                                                                                                          {
                                                                                                                                                                                                                                                                                            List<ItemStack> handBookStacks = x.GetHandBookStacks( capi );
                                                                                                                                                                                                                                                                                            if ( handBookStacks != null )
                                                                                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                                                                              fuelStacks.AddRange( handBookStacks );
                                                                                                                                                                                                                                                                                            }
                                                                                                                                                                                                                                                                                          } );
                                                  // Igniters are blocks carrying
                                                  // BlockBehaviorCanIgnite; their handbook stacks are
                                                  // the items shown in the ignite hint.
                                                  api.World.Collectibles.FindAll( ( CollectibleObject x ) => x is Block && ( x as Block ).HasBehavior<BlockBehaviorCanIgnite>() ).ForEach( ( CollectibleObject x ) =>
                                                                                                                                                             {
                                                                                                                                                               List<ItemStack> handBookStacks = x.GetHandBookStacks( capi );
                                                                                                                                                               if ( handBookStacks != null )
                                                                                                                                                               {
                                                                                                                                                                 igniterStacks.AddRange( handBookStacks );
                                                                                                                                                               }
                                                                                                                                                             } );
                                                  return new WorldInteraction[ ]
                                                         {
                                                           new() { ActionLangCode = Code.Domain + ":blockhelp-firebrazier-fuel", HotKeyCode = null, MouseButton = EnumMouseButton.Right, Itemstacks = fuelStacks.ToArray(), GetMatchingStacks = delegate( WorldInteraction wi, BlockSelection bs, EntitySelection es )
                                                                                                                                                                                                                                 {
                                                                                                                                                                                                                                   BEFireBrazier brazier = api.World.BlockAccessor.GetBlockEntity( bs.Position ) as BEFireBrazier;
                                                                                                                                                                                                                                   // The fuel hint is shown only while the brazier's
                                                                                                                                                                                                                                   // stored burn time is below its maximum, so a full
                                                                                                                                                                                                                                   // brazier offers no fuel prompt.
                                                                                                                                                                                                                                   return ( brazier != null && brazier.fuelBurnTime < brazier.maxFuelBurnTime ) ? wi.Itemstacks : null;
                                                                                                                                                                                                                                 } },
                                                           new() { ActionLangCode = Code.Domain + ":blockhelp-firebrazier-ignite", HotKeyCode = "sneak", MouseButton = EnumMouseButton.Right, Itemstacks = igniterStacks.ToArray(), GetMatchingStacks = delegate( WorldInteraction wi, BlockSelection bs, EntitySelection es )
                                                                                                                                                                                                                                  {
                                                                                                                                                                                                                                    BEFireBrazier brazier = api.World.BlockAccessor.GetBlockEntity( bs.Position ) as BEFireBrazier;
                                                                                                                                                                                                                                    // The ignite hint needs sneak plus right-click and
                                                                                                                                                                                                                                    // is shown only when the brazier can be lit and is
                                                                                                                                                                                                                                    // not already burning.
                                                                                                                                                                                                                                    return ( brazier != null && brazier.CanIgnite && !brazier.IsBurning ) ? wi.Itemstacks : null;
                                                                                                                                                                                                                                  } }
                                                         };
                                                } );
  }

  public EnumIgniteState OnTryIgniteBlock( EntityAgent byEntity, BlockPos pos, float secondsIgniting )
  {
    BEFireBrazier brazier = byEntity.World.BlockAccessor.GetBlockEntity( pos ) as BEFireBrazier;
    // The check uses the block entity's own IsInfinite. A missing brazier, one that cannot be lit,
    // or an infinite one stops the attempt and blocks the default ignite handling.
    if ( !( brazier != null && brazier.CanIgnite && !brazier.IsInfinite ) )
    {
      return EnumIgniteState.NotIgnitablePreventDefault;
    }

    // Sparks appear only after a quarter second, and then only in frames where (int)(30·s) mod 9
    // is 1. For example, s = 0.34 gives 10 mod 9 = 1 and spawns a spark, while s = 0.30 gives 9
    // mod 9 = 0 and does not.
    if ( secondsIgniting > 0.25 && ( int ) ( 30f * secondsIgniting ) % 9 == 1 )
    {
      Random       rand = byEntity.World.Rand;
      Vec3d        particlePos = new( pos.X + 0.25 + 0.5 * rand.NextDouble(), pos.Y + 0.875, pos.Z + 0.25 + 0.5 * rand.NextDouble() );
      Block        block   = byEntity.World.GetBlock( new AssetLocation( "fire" ) );
      // The fire block's last particle entry is borrowed and changed in place. Because that object
      // belongs to the fire block, its quantity is set to 1 only for this one spawn.
      AdvancedParticleProperties properties = block.ParticleProperties[ block.ParticleProperties.Length - 1 ];
      properties.basePos     = particlePos;
      properties.Quantity.avg = 1f;
      IPlayer forPlayer = null;
      if ( byEntity is EntityPlayer )
      {
        forPlayer = byEntity.World.PlayerByUid( ( byEntity as EntityPlayer ).PlayerUID );
      }

      byEntity.World.SpawnParticles( properties, forPlayer );
      // Returns the borrowed particle properties to a quantity of 0 once the single particle has
      // been spawned.
      properties.Quantity.avg = 0f;
    }

    // After 1.5 seconds of holding the action, the caller is told to ignite now. Before that it is
    // told the block is still ignitable.
    if ( secondsIgniting >= 1.5f )
    {
      return EnumIgniteState.IgniteNow;
    }

    return EnumIgniteState.Ignitable;
  }

  public void OnTryIgniteBlockOver( EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling )
  {
    // Takes over from 1.45 seconds on, which is slightly earlier than the 1.5 second IgniteNow
    // threshold above.
    if ( !( secondsIgniting < 1.45f ) )
    {
      handling = EnumHandling.PreventDefault;
      IPlayer byPlayer = null;
      if ( byEntity is EntityPlayer )
      {
        byPlayer = byEntity.World.PlayerByUid( ( byEntity as EntityPlayer ).PlayerUID );
      }

      // TryIgnite runs only when a player is doing the lighting; any other entity still blocks the
      // default handling but lights nothing.
      if ( byPlayer != null )
      {
        ( byEntity.World.BlockAccessor.GetBlockEntity( pos ) as BEFireBrazier )?.TryIgnite();
      }
    }
  }

  public override bool OnBlockInteractStart( IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel )
  {
    // When a BEFireBrazier is present, its OnPlayerInteract result decides the outcome; the base
    // block handler is used only when that entity is missing.
    return ( world.BlockAccessor.GetBlockEntity( blockSel.Position ) as BEFireBrazier )?.OnPlayerInteract( world, byPlayer, blockSel ) ?? base.OnBlockInteractStart( world, byPlayer, blockSel );
  }

  public override WorldInteraction[ ] GetPlacedBlockInteractionHelp( IWorldAccessor world, BlockSelection selection, IPlayer forPlayer )
  {
    // The brazier's own hints come first, followed by the hints from the base block.
    return ( interactions ?? Array.Empty<WorldInteraction>() ).Append( base.GetPlacedBlockInteractionHelp( world, selection, forPlayer ) );
  }

  public EnumIgniteState OnTryIgniteStack( EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting )
  {
    // A burning brazier can light a held stack. The stack reports Ignitable until just over 1.45
    // seconds have passed, and IgniteNow after that.
    if ( ( api.World.BlockAccessor.GetBlockEntity( pos ) as BEFireBrazier ).IsBurning )
    {
      if ( !( secondsIgniting > 1.45f ) )
      {
        return EnumIgniteState.Ignitable;
      }

      return EnumIgniteState.IgniteNow;
    }

    return EnumIgniteState.NotIgnitable;
  }
}
