/*
 * Lists three spacer generator modes (none, clone and variant) with underlying values 0 to 2.
 */
using Vintagestory.GameContent;

namespace medievalexpansion.src.util
{
    public enum SpacerGeneratorEnum
    {
        NONE,
        CLONE,
        VARIANT
    }
}
