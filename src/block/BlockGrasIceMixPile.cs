/*
 * Builds a pile of this block from a held stack and passes right-clicks on it to its block entity.
 * Construct sets the block first so that its BEGrasIceMixPile exists, moves DefaultTakeQuantity
 * items from the slot into the pile's first slot, then starts the room cooling and marks the
 * entity to be sent.
 */
using medievalexpansion.src.blockentity;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace medievalexpansion.src.block
{
    public class BlockGrasIceMixPile : Block, IBlockItemPile
    {
        public bool Construct(ItemSlot slot, IWorldAccessor world, BlockPos pos, IPlayer player)
        {
            world.BlockAccessor.SetBlock(BlockId, pos);
            if (world.BlockAccessor.GetBlockEntity(pos) is not BEGrasIceMixPile pile)
            {
                return false;
            }

            pile.inventory[0].Itemstack = slot.TakeOut(pile.DefaultTakeQuantity);
            slot.MarkDirty();
            pile.UpdateCooling();
            pile.MarkDirty(true);
            return true;
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return world.BlockAccessor.GetBlockEntity(blockSel.Position) is BEGrasIceMixPile pile && pile.OnPlayerInteract(byPlayer);
        }
    }
}
