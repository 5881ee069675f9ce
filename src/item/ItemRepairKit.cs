/*
 * Extends the item tooltip, after a blank line, with the durability it restores and an optional
 * note that it can repair constructions, both read from item attributes.
 */
using medievalexpansion.src.model;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace medievalexpansion.src.item
{
    public class ItemRepairKit : Item
    {
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            dsc.AppendLine("");
            if (Attributes != null)
            {
                // A missing repairDurability shows as 0, and a missing canRepairConstructions
                // counts as false.
                dsc.AppendLine(Lang.Get("medievalexpansion:restore-durability", Attributes["repairDurability"].AsInt(0)));
                if (Attributes["canRepairConstructions"].AsBool(false))
                {
                    dsc.AppendLine(Lang.Get("medievalexpansion:can-repair-constructions"));
                }
            }

        }
    }
}
