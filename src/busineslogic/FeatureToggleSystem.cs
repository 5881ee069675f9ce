/*
 * Applies three server config switches, for aurochs, floor plates and ice mix, by removing this
 * mod's content. Grid recipes whose name or output path contains a disabled term are dropped when
 * assets finalize on the server, and dropped again once the game runs if aurochs are enabled. With
 * aurochs off, spawns of this mod's entities whose path starts with "aurochs" are refused, and
 * loaded ones are despawned when the game starts running. Placed floor plates or ice mix piles are
 * removed and their stack returned, and matching entries are hidden from creative tabs.
 */
using System;
using System.Linq;
using gates.src; // For MOD_ID
using Newtonsoft.Json.Linq;
using medievalexpansion.src.model;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace medievalexpansion.src.busineslogic
{
    public class FeatureToggleSystem : ModSystem
    {
        private ICoreServerAPI sapi;
        /// <summary>
        /// Loaded by whichever of AssetsFinalize or StartServerSide runs first. A null load falls
        /// back to default values, and all handlers below read this one object.
        /// </summary>
        private GeneralConfigData config;

        public override void AssetsFinalize(ICoreAPI api)
        {
            if (api.Side == EnumAppSide.Server && api is ICoreServerAPI serverApi)
            {
                if (config == null)
                {
                    config = FileManager.Instance(serverApi).LoadGeneralConfig() ?? new GeneralConfigData();
                }

                TryDisableRecipesAtFinalize(serverApi);
            }
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;
            if (config == null)
            {
                config = FileManager.Instance(api).LoadGeneralConfig() ?? new GeneralConfigData();
            }

            // Aurochs killer & Spawn block
            if (!config.EnableAurochs)
            {
                // Returning false refuses the spawn. Only this mod's domain is checked, and the
                // path prefix is compared ignoring case, so "Aurochs-x" matches as well.
                sapi.Event.OnTrySpawnEntity += (IBlockAccessor blockAccessor, ref EntityProperties props, Vec3d pos, long herdId) =>
                {
                    var code = props?.Code;
                    if (code?.Domain == MedievalExpansionMod.MOD_ID)
                    {
                        string pathName = code.Path ?? "";
                        if (pathName.StartsWith("aurochs", StringComparison.OrdinalIgnoreCase))
                        {
                            return false; // Block spawn
                        }
                    }
                    return true;
                };

                // Deferred to the RunGame phase so the purge sees entities that were loaded by
                // then.
                sapi.Event.ServerRunPhase(EnumServerRunPhase.RunGame, () => 
                {
                    PurgeLoadedAurochs();
                });
            }
            else
            {
                // With aurochs enabled, the recipe removal runs a second time at RunGame. With
                // aurochs disabled, it runs only from AssetsFinalize.
                sapi.Event.ServerRunPhase(EnumServerRunPhase.RunGame, () => TryDisableRecipesAtFinalize(sapi));
            }

            // Individual blocks
            sapi.Event.DidPlaceBlock += (IServerPlayer byPlayer, int oldBlockId, BlockSelection blockSel, ItemStack withItemStack) =>
            {
                BlockPos pos = blockSel?.Position;
                if (pos == null) return;

                // The placed block is read back from the world at the target position, and other
                // mods' blocks are ignored.
                Block placedBlock = sapi.World.BlockAccessor.GetBlock(pos);
                if (placedBlock?.Code?.Domain != MedievalExpansionMod.MOD_ID) return;

                // Floor Plate
                if (!config.EnableFloorPlates && placedBlock.Code.Path?.Contains("floorplate") == true)
                {
                    // Block id 0 clears the position. The stack is given back to the player's
                    // inventory, or dropped at the block centre when there is no player or the
                    // give fails, and each call uses its own clone.
                    sapi.World.BlockAccessor.SetBlock(0, pos);
                    if (withItemStack != null && (byPlayer == null || !(byPlayer.InventoryManager?.TryGiveItemstack(withItemStack.Clone()) ?? false)))
                    {
                        sapi.World.SpawnItemEntity(withItemStack.Clone(), pos.ToVec3d().Add(0.5, 0.5, 0.5));
                    }
                    byPlayer?.SendMessage(GlobalConstants.GeneralChatGroup, "Floor plates are disabled by server config.", EnumChatType.Notification);
                    return;
                }

                // Ice mix
                if (!config.EnableIceMix && placedBlock.Code.Path?.Contains("grasicemixpile") == true)
                {
                    sapi.World.BlockAccessor.SetBlock(0, pos);
                    if (withItemStack != null && (byPlayer == null || !(byPlayer.InventoryManager?.TryGiveItemstack(withItemStack.Clone()) ?? false)))
                    {
                        sapi.World.SpawnItemEntity(withItemStack.Clone(), pos.ToVec3d().Add(0.5, 0.5, 0.5));
                    }
                    byPlayer?.SendMessage(GlobalConstants.GeneralChatGroup, "Ice mix is disabled by server config.", EnumChatType.Notification);
                    return;
                }
            };

            // Hide from creative menu
            if (!config.EnableIceMix)
            {
                // Only the ice mix item is hidden here. Placed piles are handled by the placement
                // check above.
                var itemIceMix = sapi.World.GetItem(new AssetLocation(MedievalExpansionMod.MOD_ID, "grasicemix"));
                if (itemIceMix != null) itemIceMix.CreativeInventoryTabs = null;
            }

            if (!config.EnableFloorPlates)
            {
                // Every registered block is scanned, and any path of this mod containing
                // "floorplate" is removed from creative tabs.
                foreach (var block in sapi.World.Blocks)
                {
                    if (block?.Code?.Domain == MedievalExpansionMod.MOD_ID && block.Code.Path?.Contains("floorplate") == true)
                    {
                        block.CreativeInventoryTabs = null;
                    }
                }
            }
        }

        private void PurgeLoadedAurochs()
        {
            try
            {
                var ents = sapi.World.LoadedEntities;
                if (ents == null || ents.Count == 0) return;

                // ToArray takes a snapshot so despawning does not change the collection being
                // enumerated.
                foreach (var e in ents.Values.ToArray())
                {
                    if (e?.Code?.Domain == MedievalExpansionMod.MOD_ID)
                    {
                        string pathName = e.Code.Path ?? "";
                        if (pathName.StartsWith("aurochs", StringComparison.OrdinalIgnoreCase))
                            sapi.World.DespawnEntity(e, new EntityDespawnData { Reason = EnumDespawnReason.Removed });
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so server start continues.
                sapi.Logger.Error("[MedievalExpansion] Aurochs purge failed: {0}", ex);
            }
        }

        private void TryDisableRecipesAtFinalize(ICoreServerAPI api)
        {
            try
            {
                var world = api.World;
                if (world == null) return;

                var recipes = world.GridRecipes;
                if (recipes == null) return;

                // Each RemoveAll drops a recipe when its name or its output path contains the
                // term. For example, an output path containing "grasicemixpile" is removed even if
                // the name lacks "icemix".
                if (!config.EnableIceMix)
                    recipes.RemoveAll(recipe => isMedievalExpansionRecipe(recipe, "icemix") || isMedievalExpansionOutputRecipe(recipe, "icemix") || isMedievalExpansionOutputRecipe(recipe, "grasicemixpile"));
                
                if (!config.EnableFloorPlates)
                    recipes.RemoveAll(recipe => isMedievalExpansionRecipe(recipe, "floorplate") || isMedievalExpansionOutputRecipe(recipe, "floorplate"));

                if (!config.EnableAurochs)
                    recipes.RemoveAll(recipe => isMedievalExpansionRecipe(recipe, "aurochs") || isMedievalExpansionOutputRecipe(recipe, "aurochs"));
            }
            catch (Exception ex)
            {
                api.Logger.Error("[MedievalExpansion] TryDisableRecipesAtFinalize failed: {0}", ex);
            }
        }

        /// <summary>
        /// A null recipe, name or path gives false. The match is a substring test on the name path
        /// within this mod's domain.
        /// </summary>
        internal static bool isMedievalExpansionRecipe(GridRecipe recipe, string term)
        {
            return recipe?.Name?.Domain == MedievalExpansionMod.MOD_ID && 
                   recipe.Name.Path?.Contains(term) == true;
        }

        internal static bool isMedievalExpansionOutputRecipe(GridRecipe recipe, string term)
        {
            // Prefers the output's declared code and falls back to the resolved stack's
            // collectible code.
            var code = recipe?.Output?.Code ?? recipe?.Output?.ResolvedItemstack?.Collectible?.Code;
            return code?.Domain == MedievalExpansionMod.MOD_ID && 
                   code.Path?.Contains(term) == true;
        }
    }
}
