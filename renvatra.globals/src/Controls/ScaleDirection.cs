/*
 * Axes to scale along; ScaleX is zero, so it is the default value.
 */
namespace RENVATRA.Controls
{
    public enum ScaleDirection
    {
        ScaleX,
        ScaleY,
        Both,
        Neither,
    }
}
