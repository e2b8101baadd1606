#region Using /////////////////////////////////////////////////////////////////////////////////////
using System.Collections.Generic; // List<>
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
#endregion

#region Namespace ////////////////////////////////////////////////////////////////////////////////
namespace RENVATRA.Controls
{
    #region PropertySheetTabControl class ///////////////////////////////////////////////////////////
    /// <summary>
    /// Displays multiple <see cref="PropertySheet"/> controls on different TabItem.
    /// </summary>
    public class PropertySheetTabControl : CustomControlBase
    {
        #region Private fields ///////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Points WPF at the default style keyed to this type rather than to the base control.
        /// </summary>
        static PropertySheetTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PropertySheetTabControl),
                new FrameworkPropertyMetadata(typeof(PropertySheetTabControl)));
        }
        #endregion

        #region Protected fields /////////////////////////////////////////////////////////////////////
        protected readonly TabControl tabControl;
        #endregion

        #region Private fields ///////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Tab index of the page currently shown. The next tab change must get past this page's own
        /// check.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// Set while the selection is being forced back to a page that failed its check. The
        /// handler then ignores the SelectionChanged this raises.
        /// </summary>
        private bool isDuringInit;
        #endregion

        #region Exported Properties //////////////////////////////////////////////////////////////////
        #region PropertySheets ////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets or sets the collection of property sheets contained by this PropertySheetTabControl.
        /// </summary>
        /// <remarks>
        /// This collection can include null elements. These represent delimiters between sections of property 
        /// sheets. Null elements can be used to help appropriately categorize different properties into 
        /// PropertySheets. For example, if a window has properties for 2 different objects being exposed at the same
        /// level, then the properties for those objects should be contained in different PropertySheets or contain 
        /// a null element between them to signify the different start of a new category.
        /// </remarks>
        private IPropertySheet[] propertySheets = new IPropertySheet[0];
        /// <summary>
        /// Each page that has been shown at least once, in the order first shown and without
        /// repeats.
        /// </summary>
        private List<IPropertySheet> displayedPropertySheets = new List<IPropertySheet>();
        public PropertySheetTabControl()
        {
            tabControl = new TabControl();
            tabControl.SelectionChanged += tabControl_SelectionChanged;
            Children.Add(tabControl);
        }
        public List<IPropertySheet> DisplayedPropertySheets { get { return displayedPropertySheets; } }
        public IPropertySheet[] PropertySheets
        {
            get { return propertySheets; }
            set
            {
                propertySheets = value;
                tabControl.Items.Clear();
                // Null entries get no tab, so tab positions can differ from array positions. For
                // example, {A, null, B} yields tab 0 = A and tab 1 = B. The value itself must not
                // be null.
                foreach (IPropertySheet sheet in value)
                {
                    if(sheet != null)
                    {
                        var tabItem = new TabItem();
                        // Each non-null sheet must be a FrameworkElement, or the margin cast
                        // fails.
                        tabItem.Header = new TextBlock(new Run(sheet.Header));
                        ((FrameworkElement)sheet).Margin = new Thickness(16);
                        tabItem.Content = sheet;
                        tabControl.Items.Add(tabItem);
                    }
                }
            }
        }
        /// <summary>
        /// This is a tab index, not an index into PropertySheets. Setting it goes through the same
        /// page check as a user click.
        /// </summary>
        public int SelectedPropertySheet
        {
            get { return tabControl.SelectedIndex; }
            set { tabControl.SelectedIndex = value; }
        }
        #endregion
        #endregion

        #region Methods //////////////////////////////////////////////////////////////////////////////
        #region GetPropertySheet()
        /// <summary>
        /// Gets the property sheet shown on the tab at the given index.
        /// </summary>
        /// <param name="index">The tab index.</param>
        /// <returns>The property sheet, or <see langword="null"/> if there is no such tab.</returns>
        private IPropertySheet GetPropertySheet(int index)
        {
            // Returns null for -1, which is what the TabControl reports when no tab is selected.
            if (index < 0 || index >= tabControl.Items.Count) return null;
            return ((TabItem)tabControl.Items[index]).Content as IPropertySheet;
        }
        #endregion

        #region tabControl_SelectionChanged()
        /// <summary>
        /// Called when the TabControl selection is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so it also arrives from selectors nested inside
            // a page. Only the tab strip's own changes count.
            if (e.Source != tabControl) return;
            if (isDuringInit) return;
            // The previous page has to pass its own check before the user may leave it.
            var property = GetPropertySheet(selectedIndex);
            if (property != null && !property.ValidateControl())
            {
                // Restore the old tab. The flag stops the handler from running again for this
                // restore, so subscribers never see a change that was rolled back.
                isDuringInit = true;
                tabControl.SelectedIndex = selectedIndex;
                isDuringInit = false;
                return;
            }
            // Only after the check passes is the new tab recorded and the change passed on.
            selectedIndex = tabControl.SelectedIndex;
            OnSelectionChanged(e);
            property = GetPropertySheet(selectedIndex);
            if (property == null) return;
            property.DisplayProperties();
            // A page is redisplayed every time its tab is chosen but recorded only once.
            if (!displayedPropertySheets.Contains(property)) displayedPropertySheets.Add(property);
        }
        #endregion

        #region Events ///////////////////////////////////////////////////////////////////////////////
        #region SelectionChanged
        /// <summary>
        /// Raised only for tab changes that were allowed. The sender is this control rather than
        /// the inner TabControl.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        #endregion

        #region OnSelectionChanged
        private void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null) SelectionChanged(this, e);
        }
        #endregion
        #endregion
        #endregion
    }
    #endregion
}
#endregion
