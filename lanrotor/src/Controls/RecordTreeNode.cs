/*
 * A tree node subclass that adds nothing to RENVATRA.Controls.TreeNode.
 */
namespace LANROTOR.Controls
{
    public class RecordTreeNode : RENVATRA.Controls.TreeNode
    {
        public RecordTreeNode()
        {
        }
    }
}
