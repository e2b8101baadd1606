using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Controls
{
    /// <summary>
    /// Holds several pages in one place and shows one of them at a time, as a wizard shows its
    /// property sheets; ShowElement chooses the page.
    /// </summary>
    public class TogglePanel : Grid
    {
        private UIElement shownElement;

        public UIElement ShownElement
        {
            get { return shownElement; }
        }

        /// <summary>
        /// Shows the given child and collapses the others; a null or foreign element hides them all.
        /// </summary>
        public void ShowElement(UIElement element)
        {
            shownElement = null;
            foreach (UIElement child in Children)
            {
                bool show = child == element;
                child.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                if (show)
                    shownElement = child;
            }
        }

        /// <summary>
        /// Shows the child at the given index, in the order the pages were added.
        /// </summary>
        public void ShowElement(int index)
        {
            ShowElement(Children[index]);
        }

        /// <summary>
        /// The first page added is shown; a page added after it starts hidden.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            UIElement added = visualAdded as UIElement;
            if (added != null && shownElement == null)
                shownElement = added;
            else if (added != null && added != shownElement)
                added.Visibility = Visibility.Collapsed;
        }
    }
}
