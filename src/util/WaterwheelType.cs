/*
 * Lists three waterwheel types (undershot, overshot and breastshot) with underlying values 0 to 2.
 */
namespace medievalexpansion.src.util
{
    public enum WaterwheelType
    {
        UNDERSHOT,
        OVERSHOT,
        BREASTSHOT
    }
}
