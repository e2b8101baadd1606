using RENVATRA.Documents;
using RENVATRA.Controls;
using LANROTOR.Dialogs.PropertySheets;
namespace LANROTOR.Controls
{
	public class PrintStyleEditor : PropertySheetTabControl
	{
		PrintTextStylesheet stylesheet;
		PrintTextStyle style;
		FontStylePropertySheet fontStylePropertySheet;
		PositionStylePropertySheet positionStylePropertySheet;
		AdvancedStylePropertySheet advancedStylePropertySheet;

		/// <summary>
		/// Creates a new instance of the class.
		/// </summary>
		public PrintStyleEditor()
		{
			// This order fixes the tab positions that TabFont, TabPosition and TabAdvanced read by
			// index 0, 1 and 2.
			this.PropertySheets = new IPropertySheet[]
			{
				fontStylePropertySheet = new FontStylePropertySheet(),
				positionStylePropertySheet = new PositionStylePropertySheet(),
				advancedStylePropertySheet = new AdvancedStylePropertySheet()
			};
		}

		#region Public Properties

		/// <summary>
		/// Gets or sets the current stylesheet.
		/// </summary>
		public PrintTextStylesheet Stylesheet
		{
			get { return this.stylesheet; }
			set
			{
				// Only stored; setting the stylesheet does not pass it to the child sheets.
				if (this.stylesheet != value)
				{
					this.stylesheet = value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the style being edited.
		/// </summary>
		public PrintTextStyle TextStyle
		{
			get { return this.style; }
			set
			{
				// The same style is passed to all three sheets, so they always edit one style
				// together; the advanced sheet takes it as its text transformation.
				if (this.style != value)
				{
					this.style = value;
					this.fontStylePropertySheet.TextStyle = value;
					this.positionStylePropertySheet.TextStyle = value;

					this.advancedStylePropertySheet.TextTransformation = value;
				}
			}
		}

		/// <summary>
		/// Gets the font property sheet tab.
		/// </summary>
		public System.Windows.Controls.TabItem TabFont
		{
			get { return (System.Windows.Controls.TabItem)this.tabControl.Items[0]; }
		}
		/// <summary>
		/// Gets the position property sheet tab.
		/// </summary>
		public System.Windows.Controls.TabItem TabPosition
		{
			get { return (System.Windows.Controls.TabItem)this.tabControl.Items[1]; }
		}
		/// <summary>
		/// Gets the advanced property sheet tab.
		/// </summary>
		public System.Windows.Controls.TabItem TabAdvanced
		{
			get { return (System.Windows.Controls.TabItem)this.tabControl.Items[2]; }
		}
	
		/// <summary>
		/// Allows other UIs to access the TabControl's selected Item property
		/// </summary>
		public object SelectedItem
		{
			get
			{
				return tabControl.SelectedItem;
			}
			set
			{
				this.tabControl.SelectedItem = value;
			}
		}
	
		#endregion
	}
}
