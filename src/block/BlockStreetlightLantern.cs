/*
 * Lets a streetlight keep the attributes of the lantern hung on it and give them back when broken.
 * DoPlaceBlock copies the placing stack's attributes into the BEStreetlightLantern after the base
 * placement succeeds, and GetDrops always returns one game:lantern-up, carrying those attributes
 * when that entity is found.
 */
using medievalexpansion.src.blockentity;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.block
{
    public class BlockStreetlightLantern : Block
    {
        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            if (!base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack))
            {
                return false;
            }

            if (byItemStack != null && world.BlockAccessor.GetBlockEntity(blockSel.Position) is BEStreetlightLantern blockEntity)
            {
                // The clone keeps the entity's copy apart from the held stack, so later changes to
                // that stack don't reach the placed lantern.
                blockEntity.LanternAttributes = byItemStack.Attributes.Clone();
                blockEntity.MarkDirty(true);
            }

            return true;
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            ItemStack lantern = new ItemStack(world.GetBlock(new AssetLocation("game:lantern-up")), 1);
            if (world.BlockAccessor.GetBlockEntity(pos) is BEStreetlightLantern blockEntity)
            {
                lantern.Attributes = blockEntity.LanternAttributes.Clone();
            }

            return new[] { lantern };
        }
    }
}
