/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.IO;

using LANROTOR.Data;
using LANROTOR.Tasks;


namespace LANROTOR.Controls.PlanServiceTask
{
	/// <summary>
	/// Interaction logic for CustomElementEditor.xaml
	/// </summary>
	public partial class CustomElementEditor : System.Windows.Controls.UserControl
	{
		public CustomElementEditor()
		{
			this.InitializeComponent();
		}
	}
}
