/*
 * Lists two orientations, horizontal and vertical, with underlying values 0 and 1.
 */
namespace gates.src.util
{
    public enum OrientationEnum
    {
        HORIZONTAL,
        VERTICAL
    }
}
