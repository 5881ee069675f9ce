/*
 * Declares a contract for any type that can report a refrige bonus as a float through one
 * parameterless method.
 */
using gates.src.block;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.CommandAbbr;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace medievalexpansion.src.businesslogic
{
    public interface IRefrigeSource
    {
        /// <summary>
        /// Each implementer computes its own value, and the interface sets no range or unit for it.
        /// </summary>
        float GetRefrigeBonus();
    }
}
