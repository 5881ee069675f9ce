/*
 * Builds SpacerHelper instances. The four-argument overload leaves Block null, which matches a
 * list generated without a generator.
 */
using gates.src.model;
using Vintagestory.API.Common;

namespace gates.src.util
{
    public class SpacerHelperFactory
    {
        public static SpacerHelper CreateSpacerHelper(int field, int row, string name, OrientationEnum orientation)
        {
            return CreateSpacerHelper(field, row, name, orientation, null);
        }

        public static SpacerHelper CreateSpacerHelper(int field, int row, string name, OrientationEnum orientation,
            Block block)
        {
            return new SpacerHelper()
                { Field = field, Row = row, Name = name, Block = block, Orientation = orientation };
        }
    }
}
