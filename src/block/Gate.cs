/*
 * Places a gate as one closed model block and makes every other part of the gate defer to that
 * model block. TryPlaceBlock accepts only the top face of a block and a free grid, then sets the
 * model variant facing the player. Interacting with the model block passes the click to its
 * GateEntity. Interacting with any other part re-issues the call at the model block's position,
 * computed from the variant spacer list, and OnBlockRemoved forwards removal the same way.
 */
using medievalexpansion.src.util;
using gates.src.model;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using System.Collections.Generic;
using gates.src.blockentity;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace gates.src.block;

public class Gate:AbstractMultiBlock
{

    protected override string SpacerBlockNameVertical()
    {
        return Attributes["spacerBlockName"].AsString();
    }
    
    
    
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        // A vetoing behavior still gets true back, so the click counts as handled without toggling
        // anything.
        if (!DoesBehaviorAllow(world, byPlayer, blockSel))
        {
            return true;
        }
        
        //only put entity on lower rendered block
        if (Code.ToString() == ModelBlock().Code.ToString())
        {
            GateEntity  blockEntity = GetBlockEntityOfInteraction<GateEntity>(blockSel.Position, world);
            blockEntity?.OnBlockInteract();
        }
        else
        {
            List<SpacerHelper> spacerList = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
            BlockPos lowerPos = DefineStartPosition(blockSel.Position, spacerList, ModelBlock());
            // Cloning keeps the caller's selection untouched; the copy points at the model block,
            // so the recursive call lands in the first branch.
            BlockSelection ownBlockSelection = blockSel.Clone();
            ownBlockSelection.Position = lowerPos;
            GetBlock<Gate>(lowerPos,world).OnBlockInteractStart(world, byPlayer, ownBlockSelection);
        }
        

        return true;
    }


    public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack,
        BlockSelection blockSel, ref string failureCode)
    {
       
        IBlockAccessor blockAccessor = world.BlockAccessor;
        // Anything but a click on the upward face fails without setting failureCode.
        if (blockSel == null || blockSel.Position == null || blockSel.Face != BlockFacing.UP)
        {
            return false;
        }
        
        
        BlockFacing facing = SuggestedHVOrientation(byPlayer, blockSel)[0];
        // The grid from FieldsToCheck and RowsToCheck is tested against the chosen facing before
        // anything is written.
        if (!BlockPositionsAvailable(FieldsToCheck(),RowsToCheck(), facing, blockSel.Position, world))
        {
            return false;
        }
        
      
        AssetLocation newCode = CodeWithVariants(new Dictionary<string, string>()
        {
            {"horizontalorientation", facing.Code},
            {"block","model"},
            {"state","closed"}

        }); 
        Block block = blockAccessor.GetBlock(newCode);
        // Only the model block is written here, in its closed state and the player's facing.
        blockAccessor.SetBlock(block.BlockId, blockSel.Position);
      
        return true;
    }
    

    public override void OnBlockRemoved(IWorldAccessor world, BlockPos blockPos)
    {
        base.OnBlockRemoved(world, blockPos);
        
        if (Code.ToString() != ModelBlock().Code.ToString())
        {
            List<SpacerHelper> spacerList = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
            BlockPos lowerPos = DefineStartPosition(blockPos, spacerList, ModelBlock());
           
            // The null-conditional skips forwarding when the computed position holds no Gate.
            GetBlock<Gate>(lowerPos,world)?.OnBlockRemoved(world, lowerPos);
        }

    }
    
    
    
    
}
