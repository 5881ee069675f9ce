/*
 * Holds the attributes of the lantern hung on a streetlight and saves them under
 * lanternAttributes. Loading and saving both clone the tree, so the entity's copy and the saved
 * one never share state, and a save without that key loads as an empty tree.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace medievalexpansion.src.blockentity
{
    public class BEStreetlightLantern : BlockEntity
    {
        /// <summary>The attributes of the hung vanilla lantern (material, lining, glass), given back when it breaks.</summary>
        public ITreeAttribute LanternAttributes { get; set; } = new TreeAttribute();

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            LanternAttributes = tree.GetTreeAttribute("lanternAttributes")?.Clone() ?? new TreeAttribute();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree["lanternAttributes"] = LanternAttributes.Clone();
        }
    }
}
