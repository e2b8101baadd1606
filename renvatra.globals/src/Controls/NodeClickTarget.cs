/*
 * Parts of a tree node a click can land on; Invalid is zero and the default.
 */
namespace RENVATRA.Controls
{
    public enum NodeClickTarget
    {
        Invalid,
        Handle,
        Button,
        Node,
    }
}
