using System.Windows.Controls;

namespace LANROTOR.Controls.PlanServiceTask
{
	/// <summary>
	/// A radio button that stands for a tab of the package selector: checking one unchecks the
	/// others of its panel, and its Checked event switches the page shown below.
	/// </summary>
	public class FauxTabButton : RadioButton
	{
	}
}
