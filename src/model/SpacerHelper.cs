/*
 * One grid cell of a multiblock: its plane, its offsets from the model, a generated name and an
 * optional block to place there.
 */
using gates.src.util;
using Vintagestory.API.Common;

namespace gates.src.model
{
    public class SpacerHelper
    {
        public OrientationEnum Orientation { get; set; }
        public int Field { get; set; }
        public int Row { get; set; }
        public string Name { get; set; }
        public Block Block { get; set; }
    }
}
