using RENVATRA.Controls;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Whether the move buttons may offer MoveUp and MoveDown (RENVATRA.Controls._INodeExtensions)
	/// for an element: those refuse only an element without a family, or the first (last) element
	/// at the root; an element at the edge of a group moves out of the group. No element can move.
	/// </summary>
	public static class _ILiturgyElementExtensions
	{
		public static bool CanMoveUp(this ILiturgyElement element)
		{
			if (element == null || element.Family == null)
				return false;
			return element.Index > 0 || element.Family.Parent != null;
		}

		public static bool CanMoveDown(this ILiturgyElement element)
		{
			if (element == null || element.Family == null)
				return false;
			return element.Index < element.Family.Count - 1 || element.Family.Parent != null;
		}
	}
}
