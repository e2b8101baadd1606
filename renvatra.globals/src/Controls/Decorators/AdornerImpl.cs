/*
 * The adorner owns at most one visual child. The Child setter keeps the visual tree in step by
 * detaching the old child and attaching the new one before asking for a new measure. The
 * visual-children overrides then report zero or one child. Layout measures that child against the
 * constraint and arranges it at its own desired size from the origin.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace RENVATRA.Controls.Decorators
{
    /// <summary>
    /// An adorner that shows one child element over the adorned element, laid out at the adorned
    /// element's top-left corner. Setting Child replaces the element shown.
    /// </summary>
    public abstract class AdornerImpl : Adorner
    {
        private UIElement child;

        protected AdornerImpl(UIElement adornedElement) : base(adornedElement)
        {
        }

        public UIElement Child
        {
            get { return child; }
            set
            {
                if (child != null)
                {
                    RemoveVisualChild(child);
                }
                child = value;
                if (child != null)
                {
                    AddVisualChild(child);
                }
                InvalidateMeasure();
            }
        }

        protected override int VisualChildrenCount
        {
            get { return child == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Only index 0 is valid, and only while a child is set, which matches the count of
            // zero or one given by VisualChildrenCount.
            if (index != 0 || child == null) throw new ArgumentOutOfRangeException("index");
            return child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (child == null) return new Size();
            child.Measure(constraint);
            return child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (child != null)
            {
                // The child gets its desired size rather than finalSize, so it is not stretched to
                // the size of the adorned element.
                child.Arrange(new Rect(child.DesiredSize));
            }
            return finalSize;
        }
    }
}
