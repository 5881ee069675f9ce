/*
 * An ItemPileable whose pile block is "grasicemixpile" in the mod's asset domain. A new location
 * is built on each read.
 */
using gates.src;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace medievalexpansion.src.item
{
    public class ItemGrasIceMix : ItemPileable
    {

        protected override AssetLocation PileBlockCode
        {
           
            get => new AssetLocation(MedievalExpansionMod.ASSET_DOMAIN + "grasicemixpile");
        }


    }
}
