/*
 * Holds the state of a water-wheel penstock block: whether it is open, whether it is watered, and
 * whether its hatch is fitted. These three flags are saved in the tree attributes. For the "door"
 * model, right-clicking first fits a hatch item from the hand, and after that it toggles the
 * penstock open or closed. On the client, every load rebuilds the mesh from the base shape, an
 * optional hatch that is raised when open, and optional water tinted by the climate color map, all
 * rotated to match the "side" variant. The block's drops add the hatch back when one was fitted.
 */
using System.Text;
using gates.src;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace medievalexpansion.src.blockentity.mechanical;

public class BEWaterWheelPenstock : BlockEntity
{
  /// <summary>
  /// Only the code path of a held item is compared with this name; the mod's asset domain is
  /// prefixed only when the hatch drop is created.
  /// </summary>
  private readonly string hatchName = "penstockhatch-oak";
  private MeshData     currentMesh;

  /// <summary>
  /// This water portion supplies the texture and climate tint used for the water mesh, and it is
  /// created only on the client in Initialize.
  /// </summary>
  private ItemStack stack;
  public  bool      hasHatch;

  public BlockFacing Facing { get; protected set; } = BlockFacing.NORTH;

  public string BlockModelType => Block.Variant[ "model" ];

  public bool IsOpen     { get; set; }
  public bool IsDoorModel => BlockModelType.Equals( "door" );
  public bool Watered    { get; set; }

  public bool IsComplete
  {
    get
    {
      if ( hasHatch )
      {
        return true;
      }

      return false;
    }
  }

  public override void Initialize( ICoreAPI api )
  {
    // The "normal" model has no hatch, so it starts open every time it is initialized; door models
    // keep their saved state.
    if ( Block.Variant[ "model" ].Equals( "normal" ) )
    {
      IsOpen = true;
    }

    Facing = BlockFacing.FromCode( Block.Variant[ "side" ] );
    if ( Facing == null )
    {
      Facing = BlockFacing.NORTH;
    }

    base.Initialize( api );

    // The mesh is built here only when FromTreeAttributes has not already built one on the client.
    if ( api.Side == EnumAppSide.Client && currentMesh == null )
    {
      stack       = new ItemStack( api.World.GetItem( new AssetLocation( "game:waterportion" ) ), 1 );
      currentMesh = GenMesh( (ICoreClientAPI)api );
      MarkDirty();
    }
  }

  /// <summary>
  /// Only door models respond to interaction. Every call returns true, so the interaction counts as
  /// handled even when nothing changes.
  /// </summary>
  internal bool OnInteract( IPlayer byPlayer, BlockSelection blockSel )
  {
    if ( IsDoorModel )
    {
      if ( IsComplete )
      {
        IsOpen = !IsOpen;
        MarkDirty();
      }
      else
      {
        var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
        if ( !slot.Empty )
        {
          TryAddHatch( slot );
        }
      }
    }

    return true;
  }

  private void TryAddHatch( ItemSlot slot )
  {
    // The caller has already checked that the slot is not empty; a second hatch, or any item with
    // another path, is ignored.
    if ( hasHatch || slot.Itemstack.Collectible.Code.Path != hatchName )
    {
      return;
    }

    slot.TakeOut( 1 );
    slot.MarkDirty();
    hasHatch = true;
    MarkDirty();
  }

  public ItemStack[ ] getDrops( IWorldAccessor world, ItemStack penstock )
  {
    // The array holds one entry, or two when a hatch is fitted, so the hatch item drops alongside
    // the penstock stack.
    var stacks = new ItemStack[ !hasHatch ? 1 : 2 ];
    stacks[ 0 ] = penstock;
    if ( hasHatch )
    {
      stacks[ 1 ] = new ItemStack( world.GetItem( new AssetLocation( MedievalExpansionMod.ASSET_DOMAIN + hatchName ) ) );
    }

    return stacks;
  }

  public override bool OnTesselation( ITerrainMeshPool mesher, ITesselatorAPI tesselator )
  {
    mesher.AddMeshData( currentMesh );
    return true;
  }

  public override void FromTreeAttributes( ITreeAttribute tree, IWorldAccessor worldAccessForResolve )
  {
    base.FromTreeAttributes( tree, worldAccessForResolve );
    IsOpen   = tree.GetBool( "isopen",   false );
    Watered  = tree.GetBool( "watered",  false );
    hasHatch = tree.GetBool( "hasHatch", false );

    if ( Api == null || Api.Side != EnumAppSide.Client )
    {
      return;
    }

    // Each load rebuilds the mesh so the saved open, watered and hatch state is shown.
    currentMesh = GenMesh( (ICoreClientAPI)Api );

    if ( currentMesh.CustomInts != null )
    {
      for ( var i = 0; i < currentMesh.CustomInts.Count; i++ )
      {
        // Besides the bit 26 that GenMesh fills in, a load also ORs in bit 27 for every vertex
        // flag.
        currentMesh.CustomInts.Values[ i ] |= 1 << 27;
        currentMesh.CustomInts.Values[ i ] |= 1 << 26;
      }
    }

    MarkDirty();
  }

  public override void ToTreeAttributes( ITreeAttribute tree )
  {
    base.ToTreeAttributes( tree );
    tree.SetBool( "isopen",   IsOpen );
    tree.SetBool( "watered",  Watered );
    tree.SetBool( "hasHatch", hasHatch );
  }

  private float EmitRotationOfShape()
  {
    // Each facing index maps to a yaw in degrees, which GenMesh converts to radians; for example,
    // index 1 gives -90 degrees, which is about -1.5708 radians.
    return BlockFacing.FromCode( Block.Variant[ "side" ] ).Index switch
           {
             0 => 0f,
             1 => -90f,
             2 => -180f,
             _ => 90f
           };
  }

  private MeshData GenMesh( ICoreClientAPI api )
  {
    var shape    = Api.Assets.TryGet( $"{MedievalExpansionMod.ASSET_DOMAIN}shapes/block/wood/waterwheel-penstock-{Block.Variant[ "model" ]}.json" ).ToObject<Shape>();
    api.Tesselator.TesselateShape( Block, shape, out MeshData meshdata );

    if ( IsDoorModel && hasHatch )
    {
      var hatch     = Api.Assets.TryGet( $"{MedievalExpansionMod.ASSET_DOMAIN}shapes/block/wood/waterwheel-penstock-hatch.json" ).ToObject<Shape>();
      api.Tesselator.TesselateShape( Block, hatch, out MeshData hatchMesh );
      if ( IsOpen )
      {
        // When open, the hatch is raised by 0.5625 blocks (9/16); when closed, it stays at its
        // modeled position.
        hatchMesh.Translate( new Vec3f( 0f, 0.5625f, 0f ) );
      }
      else
      {
        hatchMesh.Translate( new Vec3f() );
      }

      meshdata.AddMeshData( hatchMesh );
    }

    if ( Watered )
    {
      Shape                  waterShape = Api.Assets.TryGet( $"{MedievalExpansionMod.ASSET_DOMAIN}shapes/block/wood/penstockwater.json" ).ToObject<Shape>();
      WaterTightContainableProps props      = BlockLiquidContainerBase.GetContainableProps( stack );
      var                  tex        = new ContainerTextureSource( api, stack, props.Texture );
      api.Tesselator.TesselateShape( "barrel", waterShape, out MeshData watermeshdata, tex, new Vec3f( 0f, 0f, 0f ), 0, 0, 0 );
      var colorMapData = ColorUtil.ToBGRABytes( api.World.ApplyColorMapOnRgba( props.ClimateColorMap, null, -1, 196, 128, false ) );
      for ( var i = 0; i < watermeshdata.Rgba.Length; i++ )
      {
        // Each byte is scaled channel by channel with the tint bytes cycling over four positions.
        // For example, a byte of 200 with a tint of 128 gives 200·128/255, which is 100 after
        // integer division.
        watermeshdata.Rgba[ i ] = (byte)( watermeshdata.Rgba[ i ] * colorMapData[ i % 4 ] / 255 );
      }

      meshdata.AddMeshData( watermeshdata );
    }

    // The rotation turns around the block's center, using 0.017453292 (π/180) to convert degrees
    // to radians.
    meshdata.Rotate( new Vec3f( 0.5f, 0.5f, 0.5f ), 0f, EmitRotationOfShape() * 0.017453292f, 0f );
    meshdata.CustomInts = new CustomMeshDataPartInt( meshdata.FlagsCount );
    meshdata.CustomInts.Values.Fill( 1 << 26 );
    meshdata.CustomInts.Count                                                                                                                   = meshdata.FlagsCount;
    meshdata.CustomFloats                                                                                       = new CustomMeshDataPartFloat( meshdata.FlagsCount * 2 );
    meshdata.CustomFloats.Count                                                                                 = meshdata.FlagsCount * 2;

    return meshdata;
  }

  /// <summary>
  /// Adds only a note for a door model that still lacks its hatch; the base block info is not
  /// called.
  /// </summary>
  public override void GetBlockInfo( IPlayer forPlayer, StringBuilder sb )
  {
    if ( IsDoorModel && !hasHatch )
    {
      sb.AppendLine( Lang.Get( $"{Block.Code.Domain}:penstock-requires-hatch" ) );
    }
  }
}
