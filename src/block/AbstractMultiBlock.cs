/*
 * Base class for blocks that fill a grid of positions: one model block, whose code carries the
 * facing, and spacer blocks in every other cell. Grid size and spacer block names come from the
 * block's JSON attributes, and each key is accepted in two spellings. GenerateSpacerList lists
 * every cell except the origin as a SpacerHelper. BlockPosCalculator turns a cell's field, row and
 * facing into a world position. When the model is placed on the server, the spacers are set around
 * it. When the model is removed, its origin and all spacer cells are cleared.
 */
using System.Collections.Generic;
using gates.src.util;
using gates.src.model;
using Vintagestory.API.MathTools;
using medievalexpansion.src.util;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace gates.src.block
{
    public abstract class AbstractMultiBlock : Block
    {
        /// <summary>
        /// Builds a new list on every access from the overridable GetSupportedOrientations.
        /// </summary>
        protected List<OrientationEnum> SupportedOrientation
        {
            get => GetSupportedOrientations();
        }

        /// <summary>
        /// Tries the keys in order and returns the first entry the lookup yields, read with def as
        /// the fallback. Null attributes give def.
        /// </summary>
        protected int AttrInt(JsonObject attrs, int def, params string[] keys)
        {
            foreach (string key in keys)
            {
                JsonObject obj = attrs?[key];
                if (obj != null) return obj.AsInt(def);
            }
            return def;
        }

        /// <summary>
        /// Unlike AttrInt, this requires the key to exist. A missing first key falls through to the
        /// next one. For example, if only "spacerBlockName" is set, the horizontal and vertical
        /// spacer names both use it.
        /// </summary>
        protected string AttrStr(JsonObject attrs, string def, params string[] keys)
        {
            foreach (string key in keys)
            {
                JsonObject obj = attrs?[key];
                if (obj?.Exists == true) return obj.AsString(def);
            }
            return def;
        }
        /// <summary>
        /// Defaults to one less than FieldsToCheck. For example, fieldsToCheck 3 gives index 2, so
        /// fields 0 to 2 are generated.
        /// </summary>
        public virtual int LastFieldIndex()
        {
            int fieldsToCheck = FieldsToCheck();
            return AttrInt(Attributes, fieldsToCheck - 1, "lastFieldIndex", "lastfieldIndex");
        }

        public virtual int LastrowIndex()
        {
            int rowsToCheck = RowsToCheck();
            return AttrInt(Attributes, rowsToCheck - 1, "lastRowIndex", "lastrowIndex");
        }

        /// <summary>
        /// Defaults to 1, a single row.
        /// </summary>
        protected virtual int RowsToCheck()
        {
            return AttrInt(Attributes, 1, "rowsToCheck", "rowstoCheck");
        }

        protected virtual int FieldsToCheck()
        {
            return AttrInt(Attributes, 1, "fieldsToCheck", "fieldstoCheck");
        }

        /// <summary>
        /// Looks up the same code with the "block" variant set to "model". Comparing Code with this
        /// block's code is how a block tells whether it is the model itself or a spacer.
        /// </summary>
        protected virtual Block ModelBlock()
        {
            return api.World.BlockAccessor.GetBlock(CodeWithVariant("block", "model"));
        }

        protected virtual string SpacerBlockNameHorizontal()
        {
            return AttrStr(Attributes, "", "spacerBlockNameHorizontal", "spacerBlockName");
        }

        protected virtual string SpacerBlockNameVertical()
        {
            return AttrStr(Attributes, "", "spacerBlockNameVertical", "spacerBlockName");
        }

        protected virtual T GetBlock<T>(BlockPos blockPos, IWorldAccessor world) where T : Block
        {
            return world.BlockAccessor.GetBlock(blockPos) as T;
        }

        protected virtual T GetBlockEntityOfInteraction<T>(BlockPos blockPos, IWorldAccessor world)
            where T : BlockEntity
        {
            return world.BlockAccessor.GetBlockEntity(blockPos) as T;
        }

        /// <summary>
        /// The generator argument is not used here. The spacer is the variant whose "block" part
        /// equals blocktype.
        /// </summary>
        protected virtual Block CloneBlockByBlocktype(string blocktype, SpacerGeneratorEnum generator)
        {
            return api.World.BlockAccessor.GetBlock(CodeWithVariant("block", blocktype));
        }

        public virtual List<OrientationEnum> GetSupportedOrientations()
        {
            return new List<OrientationEnum>() { OrientationEnum.VERTICAL };
        }


        /// <summary>
        /// Computes the far corner of the grid and walks the box between it and selectedPos,
        /// including selectedPos itself. Any block with an Id other than 0 (not air) makes the
        /// result false. For example, a vertical-only grid of 3 fields and 2 rows facing north
        /// checks from pos up to 1 above and 2 to the east.
        /// </summary>
        protected bool BlockPositionsAvailable(int fields, int rows, BlockFacing facing, BlockPos selectedPos,
            IWorldAccessor world)
        {
            bool available = true;
            BlockPos toCheckPos = selectedPos;

            if (SupportedOrientation.Contains(OrientationEnum.VERTICAL) &&
                SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
            {
                // With both planes, the corner is rows-1 up, rows-1 forward along the facing, and
                // fields-1 sideways, so the box covers the standing and the lying part together.
                toCheckPos = BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(fields - 1, rows - 1,
                    rows - 1, facing, selectedPos);
            }
            else if (SupportedOrientation.Contains(OrientationEnum.VERTICAL))
            {
                toCheckPos =
                    BlockPosCalculator.GetLeftToRightPositionVertical(fields - 1, rows - 1, facing, selectedPos);
            }
            else if (SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
            {
                toCheckPos = BlockPosCalculator.GetLeftToRightPositionHorizontal(fields - 1, rows - 1, facing,
                    selectedPos);
            }

            world.BlockAccessor.WalkBlocks(selectedPos, toCheckPos, (block, x, y, z) =>
            {
                if (block.Id != 0)
                {
                    available = false;
                }
            });
            return available;
        }

        /// <summary>
        /// Walks rows 0 to LastrowIndex and fields 0 to LastFieldIndex and skips cell (0,0), which
        /// is the model. The counter still counts every cell, so each spacer's name suffix is row
        /// times the field count plus field. In a 2 by 2 vertical grid, cells (1,0), (0,1) and
        /// (1,1) get suffixes 1, 2 and 3. With NONE, Block stays null.
        /// </summary>
        protected List<SpacerHelper> GenerateSpacerList(SpacerGeneratorEnum withBlock = SpacerGeneratorEnum.NONE)
        {
            int spacercounter = 0;
            List<SpacerHelper> ret = new List<SpacerHelper>();
            for (int row = 0; row <= LastrowIndex(); row++)
            {
                for (int field = 0; field <= LastFieldIndex(); field++)
                {
                    if (field == 0 && row == 0)
                    {
                        spacercounter++;
                        continue;
                    }

                    if (SupportedOrientation.Contains(OrientationEnum.VERTICAL))
                    {
                        int heightOffset = 0;
                        // When both planes are used, vertical row 0 would land on the same
                        // positions as horizontal row 0. Vertical spacers therefore start at row
                        // 1.
                        if (SupportedOrientation.Count == 2)
                        {
                            heightOffset = 1;
                        }

                        if (row >= heightOffset)
                        {
                            ret.Add(SpacerHelperFactory.CreateSpacerHelper(field, row,
                                SpacerBlockNameVertical() + spacercounter.ToString(), OrientationEnum.VERTICAL,
                                withBlock != SpacerGeneratorEnum.NONE
                                    ? CloneBlockByBlocktype(SpacerBlockNameVertical(), withBlock)
                                    : null));
                        }
                    }

                    if (SupportedOrientation.Contains(OrientationEnum.HORIZONTAL))
                    {
                        ret.Add(SpacerHelperFactory.CreateSpacerHelper(field, row,
                            SpacerBlockNameHorizontal() + spacercounter.ToString(), OrientationEnum.HORIZONTAL,
                            withBlock != SpacerGeneratorEnum.NONE
                                ? CloneBlockByBlocktype(SpacerBlockNameHorizontal(), withBlock)
                                : null));
                    }

                    spacercounter++;
                }
            }

            return ret;
        }

        /// <summary>
        /// If this block is startBlock, pos is returned as is. Otherwise, for each helper the code
        /// steps back by the negated field and row offsets and checks whether the start block's
        /// code is there. The first match wins, and pos is the fallback. For example, a vertical
        /// spacer at field 1, row 2 facing north finds the model 2 below and 1 to the west.
        /// </summary>
        protected BlockPos DefineStartPosition(BlockPos pos, List<SpacerHelper> availableBlocks, Block startBlock)
        {
            BlockFacing facing = BlockFacing.FromCode(startBlock.LastCodePart());
            BlockPos blockPotStart = pos;

            if (Code.ToString() != startBlock.Code.ToString())
            {
                foreach (var spacer in availableBlocks)
                {
                    BlockPos testPos = spacer.Orientation == OrientationEnum.VERTICAL
                        ? BlockPosCalculator.GetLeftToRightPositionVertical(-1 * spacer.Field, -1 * spacer.Row, facing,
                            pos)
                        : BlockPosCalculator.GetLeftToRightPositionHorizontal(-1 * spacer.Field, -1 * spacer.Row,
                            facing, pos);
                    if (api.World.BlockAccessor.GetBlock(testPos).Code.ToString() == startBlock.Code.ToString())
                    {
                        blockPotStart = testPos;
                        break;
                    }
                }
            }

            return blockPotStart;
        }

        /// <summary>
        /// Sets air at every helper cell. The origin is not part of the list, so callers clear it
        /// separately.
        /// </summary>
        protected void RemoveHelperBlocks(BlockFacing facing, BlockPos blockPosStart, IWorldAccessor world,
            List<SpacerHelper> blocksToCheck)
        {
            blocksToCheck.ForEach((SpacerHelper helper) =>
            {
                BlockPos blockPos = helper.Orientation == OrientationEnum.VERTICAL
                    ? BlockPosCalculator.GetLeftToRightPositionVertical(helper.Field, helper.Row, facing,
                        blockPosStart)
                    : BlockPosCalculator.GetLeftToRightPositionHorizontal(helper.Field, helper.Row, facing,
                        blockPosStart);
                world.BlockAccessor.SetBlock(0, blockPos);
            });
        }

        /// <summary>
        /// Only the server spawns spacers. The code check makes spacer blocks skip this, so only
        /// placing the model fills the grid. The facing is read from the last part of the model's
        /// code.
        /// </summary>
        public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);
            if (!world.Side.IsServer())
            {
                return;
            }

            if (Code.ToString() != ModelBlock().Code.ToString())
            {
                return;
            }

            BlockFacing facing = BlockFacing.FromCode(ModelBlock().LastCodePart());
            // CLONE makes every helper carry a Block, which the placement calls below need.
            List<SpacerHelper> list = GenerateSpacerList(SpacerGeneratorEnum.CLONE);

            list.ForEach((SpacerHelper spacerHelper) =>
            {
                if (spacerHelper.Orientation == OrientationEnum.VERTICAL)
                {
                    PlaceBlockVertical(spacerHelper.Block, spacerHelper.Field, spacerHelper.Row, facing, blockPos,
                        world);
                }
                else if (spacerHelper.Orientation == OrientationEnum.HORIZONTAL)
                {
                    PlaceBlockHorizontal(spacerHelper.Block, spacerHelper.Field, spacerHelper.Row, facing, blockPos,
                        world);
                }
            });
            list.Clear();
        }

        /// <summary>
        /// Runs on both sides and acts only for the model. Here DefineStartPosition returns
        /// blockPos itself, because this block is the model.
        /// </summary>
        public override void OnBlockRemoved(IWorldAccessor world, BlockPos blockPos)
        {
            base.OnBlockRemoved(world, blockPos);
            if (Code.ToString() != ModelBlock().Code.ToString())
            {
                return;
            }

            BlockFacing facing = BlockFacing.FromCode(ModelBlock().LastCodePart());

            List<SpacerHelper> list = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
            BlockPos blockPosStart = DefineStartPosition(blockPos, list, ModelBlock());

            BlockPos toplace = BlockPosCalculator.GetLeftToRightPositionVertical(0, 0, facing, blockPosStart);
            // The origin is cleared explicitly because RemoveHelperBlocks never touches cell
            // (0,0).
            world.BlockAccessor.SetBlock(0, toplace);
            RemoveHelperBlocks(facing, blockPosStart, world, list);
        }

        /// <summary>
        /// The block must be non-null, which holds only for lists built with a generator other than
        /// NONE.
        /// </summary>
        protected void PlaceBlockHorizontal(Block block, int addField, int addRrow, BlockFacing facing, BlockPos blockPos,
            IWorldAccessor world)
        {
            BlockPos toplace =
                BlockPosCalculator.GetLeftToRightPositionHorizontal(addField, addRrow, facing, blockPos);
            world.BlockAccessor.SetBlock(block.Id, toplace);
        }

        protected void PlaceBlockVertical(Block block, int addField, int addRrow, BlockFacing facing, BlockPos blockPos,
            IWorldAccessor world)
        {
            BlockPos toplace =
                BlockPosCalculator.GetLeftToRightPositionVertical(addField, addRrow, facing, blockPos);
            world.BlockAccessor.SetBlock(block.Id, toplace);
        }


        /// <summary>
        /// Lets other code find the origin of the grid from the position of any of its parts.
        /// </summary>
        public BlockPos FindStartPositionOfMultiblockByPos(BlockPos pos)
        {
            var helpers = GenerateSpacerList(SpacerGeneratorEnum.VARIANT);
            return DefineStartPosition(pos, helpers, ModelBlock());
        }

        public virtual string GetOpenedStateString()
        {
            return "opened";
        }

        /// <summary>
        /// Gives each block behavior a chance to handle the interaction first. The first behavior
        /// that changes the handling from PassThrough stops the loop and returns false, so the
        /// caller skips its own interaction. With no behaviors, the result is true.
        /// </summary>
        protected virtual bool DoesBehaviorAllow(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            var allow = true;
            foreach (var behavior in BlockBehaviors)
            {
                EnumHandling handled = EnumHandling.PassThrough;

                behavior.OnBlockInteractStart(world, byPlayer, blockSel, ref handled);
                if (handled != EnumHandling.PassThrough)
                {
                    allow = false;
                    break;
                }
            }

            return allow;
        }
    }
}
