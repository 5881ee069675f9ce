/*
 * Drives a multi-block gate's open/close cycle: once a change starts and a timed animation has
 * run, the block at the entity's position and every spacer position in its grid are swapped
 * between opened and closed variants. Grid size comes from the block's attributes once and is then
 * kept in tree attributes. Subclasses start a change by setting IsChanging,
 * lastInteractionInMillis and milliSecondsForAnimationDelay on the server. The server tick raises
 * somebodyIsInteracting and syncs it, the client tick plays the animation for that delay, and both
 * sides then call SwitchEntityBlock on their own clock.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using medievalexpansion.src.util;
using gates.src.model;
using Vintagestory.API.Common;
using gates.src.util;
using System;
using System.Collections.Generic;

namespace gates.src.blockentity;

public abstract class AbstractMultiBlockEntity : BlockEntity
{
    /// <summary>
    /// Cached grid size and last indices; -1 means not yet captured, which CaptureGridIfMissing and
    /// the index getters test for.
    /// </summary>
    protected int me_gridFields = -1;
    protected int me_gridRows = -1;
    protected int me_lastFieldIdx = -1;
    protected int me_lastRowIdx = -1;

    protected virtual int LastFieldIndex()
    {
        if (me_lastFieldIdx >= 0) return me_lastFieldIdx;
        // Without a cached value the last index defaults to fieldsToCheck - 1, e.g. fieldsToCheck
        // 3 gives 2; a missing fieldsToCheck gives 0.
        return AttrInt(OwnBlock.Attributes, AttrInt(OwnBlock.Attributes, 1, "fieldsToCheck") - 1, "lastFieldIndex", "lastfieldIndex");
    }

    protected virtual int LastrowIndex()
    {
        if (me_lastRowIdx >= 0) return me_lastRowIdx;
        return AttrInt(OwnBlock.Attributes, AttrInt(OwnBlock.Attributes, 1, "rowsToCheck") - 1, "lastRowIndex", "lastrowIndex");
    }

    protected int AttrInt(JsonObject attrs, int def, params string[] keys)
    {
        // Keys are tried in order and the first whose lookup returns a non-null JsonObject
        // decides, with def passed to AsInt as fallback.
        foreach (string key in keys)
        {
            JsonObject val = attrs?[key];
            if (val != null) return val.AsInt(def);
        }
        return def;
    }

    protected string AttrStr(JsonObject attrs, string def, params string[] keys)
    {
        foreach (string key in keys)
        {
            JsonObject val = attrs?[key];
            // Unlike AttrInt, a key only counts when its value exists, so a missing first key
            // falls through to the next one and finally to def.
            if (val?.Exists == true) return val.AsString(def);
        }
        return def;
    }

    /// Captures the grid dimensions from the block JSON once.
    protected void CaptureGridIfMissing()
    {
        // Only the first call reads the attributes; non-negative values restored from tree
        // attributes also count as captured.
        if (me_gridFields >= 0) return;
        var attrs = OwnBlock.Attributes;
        me_gridFields  = AttrInt(attrs, 1, "fieldsToCheck");
        me_gridRows    = AttrInt(attrs, 1, "rowsToCheck");
        // Last indices default to size minus one, so rowsToCheck 2 yields a last row index of 1
        // unless the attribute overrides it.
        me_lastFieldIdx= AttrInt(attrs, me_gridFields - 1, "lastFieldIndex", "lastfieldIndex");
        me_lastRowIdx  = AttrInt(attrs, me_gridRows - 1,  "lastRowIndex", "lastrowIndex");
        MarkDirty(false);
    }


    protected virtual List<OrientationEnum> SupportedOrientation
    {
        // A new list is built on each access; subclasses override it to add HORIZONTAL, which also
        // changes how GenerateSpacerList treats row 0.
        get => new List<OrientationEnum>() { OrientationEnum.VERTICAL};
    }


    protected virtual string SpacerBlockNameHorizontal()
    {
        return AttrStr(OwnBlock.Attributes, "", "spacerBlockNameHorizontal", "spacerBlockName");
    }

    protected virtual string SpacerBlockNameVertical()
    {
        return AttrStr(OwnBlock.Attributes, "", "spacerBlockNameVertical", "spacerBlockName");
    }



    public virtual Boolean IsClosed()
    {
        return OwnBlock.Variant["state"] == "closed";
    }

    protected virtual Block GetOpenState()
    {
        return CoreApi.World.BlockAccessor.GetBlock(OwnBlock.CodeWithVariant("state", "opened"));
    }

    protected virtual Block GetClosedState()
    {
        return CoreApi.World.BlockAccessor.GetBlock(OwnBlock.CodeWithVariant("state", "closed"));
    }

    protected virtual Block GetBetweenState()
    {
        return null;
    }

    protected virtual Block GetOtherClosedBlock(BlockPos pos)
    {
        Block tmpCheckBlock = CoreApi.World.BlockAccessor.GetBlock(pos);

        // A missing block or code falls back to this entity's own closed variant.
        if (tmpCheckBlock?.Code == null) return GetClosedState();
        
        // The target keeps its own code but takes state closed and a facing read from its last
        // code part, so each spacer switches within its own variants.
        AssetLocation newCode = tmpCheckBlock.CodeWithVariants(new Dictionary<string, string>()
        {
            {"state","closed"},
            {"horizontalorientation", BlockFacing.FromCode(tmpCheckBlock.LastCodePart()).Code}
        });
        return CoreApi.World.BlockAccessor.GetBlock(newCode) ?? GetClosedState();
    }

    protected virtual Block GetOtherOpenBlock(BlockPos pos)
    {
        Block tmpCheckBlock = CoreApi.World.BlockAccessor.GetBlock(pos);

        if (tmpCheckBlock?.Code == null) return GetOpenState();
        
        AssetLocation newCode = tmpCheckBlock.CodeWithVariants(new Dictionary<string, string>()
        {
            {"state","opened"},
            {"horizontalorientation", BlockFacing.FromCode(tmpCheckBlock.LastCodePart()).Code}
        });
        return CoreApi.World.BlockAccessor.GetBlock(newCode) ?? GetOpenState();
    }

    protected virtual AssetLocation GetOpenSound()
    {
        // Sounds are looked up under the medievalexpansion sounds folder by the openSound
        // attribute; GetCloseSound uses closeSound.
        return new AssetLocation("medievalexpansion:sounds/"+OwnBlock.Attributes["openSound"].AsString());
    }

    protected virtual AssetLocation GetCloseSound()
    {
        return new AssetLocation("medievalexpansion:sounds/"+OwnBlock.Attributes["closeSound"].AsString());
    }

    protected virtual String GetAnimationName()
    {
        return OwnBlock.Attributes["animKey"] + "";
    }

    protected virtual int GetAnimationLengthForOpening()
    {
        return OwnBlock.Attributes["animOpenLength"].AsInt();
    }
    protected virtual int GetAnimationLengthForClosing()
    {
        return OwnBlock.Attributes["animCloseLength"].AsInt();
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        // OwnBlock is refreshed from the world, since the block at this position changes variant
        // on each toggle.
        OwnBlock = api.World.BlockAccessor.GetBlock(CurrentPos);
        CaptureGridIfMissing();

        // Blocks in the gates domain get no tickers or animation here; those whose path contains
        // model are only passed to Repairer.
        if (OwnBlock.Code.Domain.ToLower().Equals("gates"))
        {
            if (OwnBlock.Code.Path.ToLower().Contains("model"))
            {
                Repairer.Instance.TryRepair(OwnBlock, CurrentPos);
            }
            
        }
        else if (!OwnBlock.Code.ToString().Contains(SpacerBlockNameHorizontal()) && !OwnBlock.Code.ToString().Contains(SpacerBlockNameVertical()))
        {
            if (OwnBlock.Id != 0 &&  api.World.Side == EnumAppSide.Client)
            {
                InitiateAnimUtil();
            }
            SetupGameTickers();
        }
    }
    

    /// <summary>
    /// Walks rows up to LastrowIndex and fields up to LastFieldIndex, skipping cell (0,0), the
    /// entity's own block, while i still counts it, so suffixes start at 1. Vertical only with last
    /// indices 1,1 gives suffix 1 at field 1 row 0, 2 at field 0 row 1, 3 at field 1 row 1.
    /// </summary>
    protected List<SpacerHelper> GenerateSpacerList()
    {
        int i = 0;
        List<SpacerHelper> spacerPositions = new List<SpacerHelper>();
     
        for (int row = 0; row <= LastrowIndex(); row++)
        {
            for (int field = 0; field <= LastFieldIndex(); field++)
            {
                if (row == 0 && field == 0)
                {
                    i++;
                    continue;
                }

                if (SupportedOrientation.Contains(OrientationEnum.VERTICAL))
                {
                    int heightOffset = 0;
                    // With both orientations, vertical spacers start at row 1, so row 0 gets only
                    // horizontal spacers.
                    if (SupportedOrientation.Count == 2)
                    {
                        heightOffset = 1;
                    }

                    if (row >= heightOffset)
                    {
                        spacerPositions.Add(SpacerHelperFactory.CreateSpacerHelper(field, row,SpacerBlockNameVertical() +i,OrientationEnum.VERTICAL));
                    }
                }
                if (SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
                {
                    spacerPositions.Add(SpacerHelperFactory.CreateSpacerHelper(field, row,SpacerBlockNameHorizontal() +i,OrientationEnum.HORIZONTAL));
                }

                i++;
            }
        }
        return spacerPositions;
    }

    protected void InitiateAnimUtil()
    {
        AnimUtil = new BlockEntityAnimationUtil(CoreApi,this);
        AnimKey = GetAnimationName();
        // The animator is keyed by block code and rotated like the block's shape, so it must be
        // rebuilt when OwnBlock changes.
        AnimUtil.InitializeAnimator(OwnBlock.Code + "",  null,null,new Vec3f(OwnBlock.Shape.rotateX,OwnBlock.Shape.rotateY,OwnBlock.Shape.rotateZ));
    }

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();
        if (AnimUtil != null)
        {
            AnimUtil.StopAnimation(AnimKey);
            AnimUtil.renderer.Dispose();
        }
    }

   

    protected int AnimCount
    {
        get
        {
            if (AnimUtil != null)
            {
                return AnimUtil.activeAnimationsByAnimCode.Count;
            }

            return 0;
        }
    }

    protected BlockEntityAnimationUtil AnimUtil { set; get; }
    protected string AnimKey { set; get; }
    protected Block OwnBlock { get; set; }
    protected BlockPos CurrentPos => Pos;
    /// <summary>
    /// IsChanging is the server's flag for a change in progress; somebodyIsInteracting is the
    /// synced flag that tells the client to animate.
    /// </summary>
    protected bool IsChanging=false;
    /// <summary>
    /// World elapsed milliseconds when the change started; it completes once
    /// lastInteractionInMillis + milliSecondsForAnimationDelay is reached.
    /// </summary>
    protected long lastInteractionInMillis;
    protected int milliSecondsForAnimationDelay;
    protected float speed = 1.0f;
    protected bool somebodyIsInteracting;
    protected ICoreAPI CoreApi => Api;
    


    protected void SetupGameTickers()
    {
        if (Api.Side == EnumAppSide.Client)
        {
            RegisterGameTickListener(OnClientGameTick, 50);
        }
        else
        {
            RegisterGameTickListener(OnServerGameTick, 50);
        }
    }

    protected void OnServerGameTick(float dt)
    {
        // The first tick of a change raises the synced flag so clients start animating.
        if (IsChanging && !somebodyIsInteracting)
        {
            somebodyIsInteracting = true;
            MarkDirty(false);
        }
        if (IsChanging && lastInteractionInMillis + milliSecondsForAnimationDelay <= Api.World.ElapsedMilliseconds)
        {
            
            somebodyIsInteracting = false;

            SwitchEntityBlock();
                    
            IsChanging = false;
            // This sync sends somebodyIsInteracting false, which FromTreeAttributes ignores on a
            // client still animating; the client clears it on its own timer.
            MarkDirty(false);
           
        }
    }

    protected void OnClientGameTick(float tickLength)
    {
        if (OwnBlock == null || Api == null || Api.World == null )
        {
            return;
        }
        if (!somebodyIsInteracting)
        {
            return;
        }
        // lastInteractionInMillis is not synced, so a zero here means the client starts timing the
        // delay from its own first tick of the change.
        if (lastInteractionInMillis == 0)
        {
            lastInteractionInMillis = Api.World.ElapsedMilliseconds - (long) tickLength;
        }
        AnimationMetaData animMeta = new AnimationMetaData
        {
            Animation = AnimKey,
            Code = AnimKey,
            AnimationSpeed = 1f
        };
        AnimUtil.StartAnimation(animMeta);
        // The client swaps the blocks on its own clock too, then rebuilds the animator for the new
        // OwnBlock.
        if (lastInteractionInMillis + milliSecondsForAnimationDelay <= Api.World.ElapsedMilliseconds)
        {
            somebodyIsInteracting = false;
            lastInteractionInMillis = 0;

            SwitchEntityBlock();
            
            if (AnimUtil != null)
            {
                AnimUtil.renderer.Dispose();
                AnimUtil.StopAnimation(AnimKey);
            }
           
            InitiateAnimUtil();
           
        }
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        // Returning true while an animation runs suppresses the static block mesh so the animated
        // one is shown instead.
        return AnimCount > 0;
    }

    protected void SwitchEntityBlock()
    {
        
        List<SpacerHelper> spacerList = GenerateSpacerList();
        if (IsClosed())
        {
            BlockFacing orientation =
                BlockFacing.FromCode(GetClosedState().LastCodePart()); // orientation same on all open states
            // ExchangeBlock replaces the block while keeping this block entity in place.
            Api.World.BlockAccessor.ExchangeBlock(GetOpenState().BlockId, CurrentPos);

            OwnBlock = GetOpenState();
           foreach (SpacerHelper spacer in spacerList)
            {
                // Each spacer's world position comes from its field and row, the gate's facing and
                // this entity's position, laid out horizontally or vertically by its orientation.
                BlockPos targetPos = spacer.Orientation == OrientationEnum.HORIZONTAL
                    ? BlockPosCalculator.GetLeftToRightPositionHorizontal(spacer.Field,
                        spacer.Row, orientation, CurrentPos)
                    : BlockPosCalculator.GetLeftToRightPositionVertical(spacer.Field,
                        spacer.Row, orientation, CurrentPos);
                Block block =  GetOtherOpenBlock(targetPos) ?? GetOpenState();
                Api.World.BlockAccessor.ExchangeBlock(block.BlockId, targetPos);
            }
        }
        else
        {
            BlockFacing orientation =
                BlockFacing.FromCode(GetOpenState().LastCodePart()); // orientation same on all closed states
            Api.World.BlockAccessor.ExchangeBlock(GetClosedState().BlockId, CurrentPos);
            OwnBlock = GetClosedState();
            foreach (SpacerHelper  spacer in spacerList)
            {
                BlockPos targetPos = spacer.Orientation == OrientationEnum.HORIZONTAL
                    ? BlockPosCalculator.GetLeftToRightPositionHorizontal(spacer.Field,
                        spacer.Row, orientation, CurrentPos)
                    : BlockPosCalculator.GetLeftToRightPositionVertical(spacer.Field,
                        spacer.Row, orientation, CurrentPos);
                Block block =  GetOtherClosedBlock(targetPos) ?? GetClosedState();
                Api.World.BlockAccessor.ExchangeBlock(block.BlockId, targetPos);
            }
        }
    }
    
    
    protected void DebugMessage(string message)
    {
        if (Api != null && Api.World != null && Api.World.Logger != null)
        {
            Api.World.Logger.Debug(message);
        }
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
    {
        base.FromTreeAttributes(tree, world);
        // A sync can set the interaction flag but never clear it, so a client mid-animation keeps
        // running until its own timer ends.
        if (!somebodyIsInteracting)
            somebodyIsInteracting = tree.GetBool("somebodyIsInteracting", false);
        milliSecondsForAnimationDelay = tree.GetInt("milliSecondsForAnimationDelay", 0);
        // Missing keys keep the current values, leaving CaptureGridIfMissing to read them from
        // block attributes.
        me_gridFields = tree.GetInt("me_gridFields", me_gridFields);
        me_gridRows   = tree.GetInt("me_gridRows",   me_gridRows);
        me_lastFieldIdx=tree.GetInt("me_lastFieldIdx", me_lastFieldIdx);
        me_lastRowIdx = tree.GetInt("me_lastRowIdx", me_lastRowIdx);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        tree.SetBool("somebodyIsInteracting", somebodyIsInteracting);
        tree.SetInt("milliSecondsForAnimationDelay", milliSecondsForAnimationDelay);
        tree.SetInt("me_gridFields", me_gridFields);
        tree.SetInt("me_gridRows",   me_gridRows);
        tree.SetInt("me_lastFieldIdx", me_lastFieldIdx);
        tree.SetInt("me_lastRowIdx",  me_lastRowIdx);
    }
}
