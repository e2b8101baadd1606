/*
 * Draws a ServiceElement inside a ServiceOutline as a two-row grid. The top row holds the
 * element's name and the bottom row a small preview line naming its selected or dragged package.
 * Warning and error icons on the right span both rows. CreateAppearance builds the grid once and
 * restyles it on each later call, then SetWarning and SetPreview update the icons, tooltip and
 * preview from the element and the outline's edit or insert mode. Drag events drive the preview
 * while a package or record hovers over the element. The element's PropertyChanged reruns
 * SetPreview or the whole of CreateAppearance through the Dispatcher. Outside a ServiceOutline the
 * base appearance is used instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.ComponentModel;
using RENVATRA.Controls;
using LANROTOR.Data;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Packages;

namespace LANROTOR.Controls
{
    public sealed class ServiceElementVisual : LiturgyElementVisual
    {
        /// <summary>
        /// Holds no state of its own here; the grid and its parts are built lazily by
        /// CreateAppearance, and serviceElement reads the element back by casting Node.
        /// </summary>
        public ServiceElementVisual(ServiceElement serviceElement)
            : base(serviceElement)
        {
        }

        /// <summary>
        /// Subscribes to the element's change notifications before the base initialization runs;
        /// the cast throws InvalidCastException if element does not implement
        /// INotifyPropertyChanged.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            ((INotifyPropertyChanged)this.element).PropertyChanged +=
                new PropertyChangedEventHandler(element_PropertyChanged);
            
            base.OnInitialized(e);
        }

        /// <summary>
        /// The grid and its children are created only on the first call inside a ServiceOutline and
        /// reused afterwards, so later calls, such as those after a Warning or Error change, only
        /// reset text, styling, icons and preview.
        /// </summary>
        public override void CreateAppearance()
        {
            ServiceElement element = this.serviceElement;
            ServiceOutline serviceOutline = this.FindVisualParent<ServiceOutline>();

            // Without a ServiceOutline ancestor the base appearance is used; if the grid was never
            // built here, textPreview stays null and SetPreview and SetWarning return at once.
            if (serviceOutline != null)
            {
                ServiceOutlineMode mode = serviceOutline.Mode;

                if (this.panel == null)
                {
                    // Create the outermost panel, which will contain all the textblocks used to
                    // make up the appearance of this object.
                    this.panel = new Grid();
                    // Both rows size to their content: row 0 holds the name and row 1 the preview.
                    this.panel.RowDefinitions.Add(
                        new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    this.panel.RowDefinitions.Add(
                        new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                    // Set up the main text for this object.
                    this.textElementName = new TextBlock();
                    // The new TextBlock's own default size replaces the field's initial 12 and is
                    // the base for heading scaling below; it is read before any styling is
                    // applied, so restyling never changes it.
                    this.defaultFontSize = this.textElementName.FontSize;
                    this.defaultFontFamily = this.textElementName.FontFamily;
                    this.panel.Children.Add(this.textElementName);

                    // Set up the preview text for this object.
                    this.textPreview = new TextBlock();
                    // The preview is fixed at 9 units, smaller than the name.
                    this.textPreview.FontSize = 9;
                    this.textPreview.SetValue(Grid.RowProperty, 1);
                    this.panel.Children.Add(this.textPreview);

                    // The warning and error images sit on top of each other in one cell spanning
                    // both rows, 6 units from the right edge; SetWarning shows at most one of them
                    // and loads their pictures on first use.
                    this.warning = new Image();
                    this.warning.SetValue(Grid.RowSpanProperty, 2);
                    this.warning.HorizontalAlignment = HorizontalAlignment.Right;
                    this.warning.VerticalAlignment = VerticalAlignment.Center;
                    this.warning.Visibility = Visibility.Hidden;
                    this.warning.Width = 14;
                    this.warning.Height = 14;
                    this.warning.Margin = new Thickness(0, 0, 6, 0);
                    this.panel.Children.Add(this.warning);

                    this.error = new Image();
                    this.error.SetValue(Grid.RowSpanProperty, 2);
                    this.error.HorizontalAlignment = HorizontalAlignment.Right;
                    this.error.VerticalAlignment = VerticalAlignment.Center;
                    this.error.Visibility = Visibility.Hidden;
                    this.error.Width = 14;
                    this.error.Height = 14;
                    this.error.Margin = new Thickness(0, 0, 6, 0);
                    this.panel.Children.Add(this.error);
                }

                // Set the new outermost panel to be the content of this object.
                this.Content = this.panel;

                // Set text content.
                this.textElementName.Text = element.Name;

                // Headings and rites get a top margin of 8 on Node and a bold name 1.15 times the
                // default size (12 × 1.15 = 13.8). Rubrics are red italic and wrap, and everything
                // else is plain black. Each branch sets every property, so a type change fully
                // overwrites the previous style.
                if (element.Type == LiturgyElementTypes.Heading || element.Type == LiturgyElementTypes.Rite)
                {
                    // Format this object as a heading.
                    this.Node.Margin = new Thickness(0, 8, 0, 0);
                    this.textElementName.FontSize = this.defaultFontSize * 1.15;
                    this.textElementName.FontStyle = FontStyles.Normal;
                    this.textElementName.FontWeight = FontWeights.Bold;
                    this.textElementName.Foreground = Brushes.Black;
                    this.textElementName.TextWrapping = TextWrapping.NoWrap;
                }
                else if (element.Type == LiturgyElementTypes.Rubric)
                {
                    // Format this object as a rubric.
                    this.Node.Margin = new Thickness(0);
                    this.textElementName.FontSize = this.defaultFontSize;
                    this.textElementName.FontStyle = FontStyles.Italic;
                    this.textElementName.FontWeight = FontWeights.Normal;
                    this.textElementName.Foreground = Brushes.Red;
                    this.textElementName.TextWrapping = TextWrapping.Wrap;
                }
                else
                {
                    // Otherwise format normal liturgy element, with no margins.
                    this.Node.Margin = new Thickness(0);
                    this.textElementName.FontSize = this.defaultFontSize;
                    this.textElementName.FontStyle = FontStyles.Normal;
                    this.textElementName.FontWeight = FontWeights.Normal;
                    this.textElementName.Foreground = Brushes.Black;
                    this.textElementName.TextWrapping = TextWrapping.NoWrap;
                }

                // SetPreview(null) shows the selected package rather than a drag preview.
                this.SetWarning();
                this.SetPreview(null);
            }
            else
            {
                // Anything else is one of the basic types.
                base.CreateAppearance();

                // Set the content to be just the textblock.
                this.Content = this.TextBlock;
            }
        }

        /// <summary>
        /// Casts Node on every access; throws InvalidCastException if Node is not a ServiceElement.
        /// </summary>
        private ServiceElement serviceElement
        {
            get { return (ServiceElement)this.Node; }
        }

        #region Drag/Drop

        /// <summary>
        /// Shows a drag preview only when the outline is in edit mode, the dragged node's Tag is an
        /// IPackage or IModuleRecord, and the element is editable. A reading element also requires
        /// a ReadingPackage, so any other package or record dragged over a reading shows no
        /// preview.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            ServiceOutline serviceOutline = this.FindVisualParent<ServiceOutline>();

            if (serviceOutline != null && serviceOutline.IsInEditMode)
            {
                ITreeNode dragNode = TreeView4.GetDragNode(e);
                object value = (dragNode == null ? null : dragNode.Tag);

                // A Tag that passes either type test is non-null, so dragNode is non-null for the
                // ToString call below.
                if (value is IPackage || value is IModuleRecord)
                {
                    if (this.serviceElement.IsEditable)
                    {
                        if (!this.serviceElement.FunctionalType.IsReading || value is ReadingPackage)
                        {
                            this.SetPreview(dragNode.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a drag preview in edit mode; SetPreview(null) falls back to the selected package
        /// text.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            ServiceOutline serviceOutline = this.FindVisualParent<ServiceOutline>();

            if (serviceOutline != null && serviceOutline.IsInEditMode)
            {
                this.SetPreview(null);
            }
        }

        /// <summary>
        /// After a drop the red drag preview is replaced by the normal preview; a resulting
        /// SelectedPackage change refreshes it again through element_PropertyChanged.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            if (this.textPreview != null)
            {
                this.SetPreview(null);
            }
        }

        #endregion

        /// <summary>
        /// A non-null drag is shown in parentheses in red bold, so a node whose text is Name shows
        /// "(Name)". With null, an editable element in insert or edit mode shows its
        /// ActualSelectedPackage in black. In every other case, including no outline, an element
        /// that does not expect content or no selected package, the line is hidden rather than
        /// collapsed, so row 1 keeps its height.
        /// </summary>
        private void SetPreview(object drag)
        {
            // textPreview is null until CreateAppearance has built the grid, so earlier calls do
            // nothing.
            if (this.textPreview == null) return;

            ServiceOutline serviceOutline = this.FindVisualParent<ServiceOutline>();

            if (serviceOutline != null && this.serviceElement.ExpectsContent)
            {
                if (drag != null)
                {
                    this.textPreview.Visibility = Visibility.Visible;
                    this.textPreview.Foreground = Brushes.Red;
                    this.textPreview.FontWeight = FontWeights.Bold;
                    this.textPreview.Text = "(" + drag + ")";
                }
                else if (this.serviceElement.IsEditable)
                {
                    this.textPreview.Visibility = Visibility.Visible;

                    // Insert and edit modes show the same text; any other mode hides the line.
                    if (serviceOutline.IsInInsertMode)
                    {
                        LiturgyElementPackage package;

                        if ((package = this.serviceElement.ActualSelectedPackage) != null)
                        {
                            this.textPreview.Foreground = Brushes.Black;
                            this.textPreview.FontWeight = FontWeights.Normal;
                            this.textPreview.Text = "(" + package + ")";
                        }
                        else
                        {
                            this.textPreview.Visibility = Visibility.Hidden;
                        }
                    }
                    else if (serviceOutline.IsInEditMode)
                    {
                        LiturgyElementPackage package;

                        if ((package = this.serviceElement.ActualSelectedPackage) != null)
                        {
                            this.textPreview.Foreground = Brushes.Black;
                            this.textPreview.FontWeight = FontWeights.Normal;
                            this.textPreview.Text = "(" + package + ")";
                        }
                        else
                        {
                            this.textPreview.Visibility = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        this.textPreview.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    this.textPreview.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                this.textPreview.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only in edit or insert mode, shows the error icon if the element has an Error, otherwise
        /// the warning icon if it has a Warning; the shown one's ToTextBlock becomes the tooltip.
        /// Otherwise both icons are hidden and the tooltip is cleared. The textPreview check stands
        /// for the whole grid, which is built all at once.
        /// </summary>
        private void SetWarning()
        {
            if (this.textPreview == null) return;

            ServiceElementWarning warning = this.serviceElement.Warning;
            ServiceElementWarning error = this.serviceElement.Error;
            ServiceOutline serviceOutline = this.FindVisualParent<ServiceOutline>();
            bool editMode = serviceOutline.IsInEditMode || serviceOutline.IsInInsertMode;

            if (editMode && error != null)
            {
                // The picture is loaded from error.xaml in the assembly's Artwork folder on first
                // need and kept on the Image; the cast fails if key error_design does not hold a
                // DrawingImage.
                if (this.error.Source == null)
                {
                    ResourceDictionary rd = new ResourceDictionary();
                    rd.Source = new Uri("pack://application:,,,/lanrotor.system;component/Artwork/error.xaml");
                    this.error.Source = (DrawingImage)rd["error_design"];
                }

                this.error.Visibility = Visibility.Visible;
                this.warning.Visibility = Visibility.Hidden;
                this.ToolTip = error.ToTextBlock();
            }
            else if (editMode && warning != null)
            {
                // Loaded lazily the same way, from warning.xaml under key warning_design.
                if (this.warning.Source == null)
                {
                    ResourceDictionary rd = new ResourceDictionary();
                    rd.Source = new Uri("pack://application:,,,/lanrotor.system;component/Artwork/warning.xaml");
                    this.warning.Source = (DrawingImage)rd["warning_design"];
                }

                this.error.Visibility = Visibility.Hidden;
                this.warning.Visibility = Visibility.Visible;
                this.ToolTip = warning.ToTextBlock();
            }
            else
            {
                this.error.Visibility = Visibility.Hidden;
                this.warning.Visibility = Visibility.Hidden;
                this.ToolTip = null;
            }
        }

        /// <summary>
        /// SelectedPackage refreshes only the preview; Warning and Error rerun CreateAppearance,
        /// which also calls SetWarning. Other property names are ignored, and both updates go
        /// through the control's Dispatcher via InvokeSafe.
        /// </summary>
        private void element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedPackage":
                    this.Dispatcher.InvokeSafe(new Action<object>(SetPreview), null);
                    break;

                case "Warning":
                case "Error":
                    this.Dispatcher.InvokeSafe(new Action(this.CreateAppearance));
                    break;
            }
        }

        /// <summary>
        /// Parts of the grid built by CreateAppearance; all null until then.
        /// </summary>
        TextBlock textElementName;
        Grid panel;
        TextBlock textPreview;

        Image warning;
        Image error;

        private FontFamily defaultFontFamily;
        /// <summary>
        /// Overwritten with the new TextBlock's FontSize when the grid is built; 12 applies only
        /// before that.
        /// </summary>
        private double defaultFontSize = 12;
    }
}
