using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RENVATRA.Controls
{
	/// <summary>
	/// A control built in code: derived classes put their parts into Children, and each part is
	/// laid out over the whole control, in the order added (a later part lies on top). Parts that
	/// take no room of their own, such as a Popup, can stand beside the visible one.
	/// </summary>
	public class CustomControlBase : Control
	{
		private readonly UIElementCollection children;

		public CustomControlBase()
		{
			children = new UIElementCollection(this, this);
		}

		public UIElementCollection Children
		{
			get { return children; }
		}

		protected override int VisualChildrenCount
		{
			get { return children.Count; }
		}

		protected override Visual GetVisualChild(int index)
		{
			return children[index];
		}

		protected override Size MeasureOverride(Size constraint)
		{
			Size desired = new Size();
			foreach (UIElement child in children)
			{
				child.Measure(constraint);
				desired.Width = System.Math.Max(desired.Width, child.DesiredSize.Width);
				desired.Height = System.Math.Max(desired.Height, child.DesiredSize.Height);
			}
			return desired;
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			foreach (UIElement child in children)
			{
				child.Arrange(new Rect(arrangeSize));
			}
			return arrangeSize;
		}
	}
}
