/*
 * Base for property-sheet wizards that gives them their own default style key, so a theme style
 * aimed at this type applies to them; the sheets are passed straight to the base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using LANROTOR.Controls;

namespace LANROTOR.Dialogs
{
    public class LanrotorPropertySheetsWizardBase : PropertySheetsWizardBase
    {
        static LanrotorPropertySheetsWizardBase()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LanrotorPropertySheetsWizardBase), new FrameworkPropertyMetadata(typeof(LanrotorPropertySheetsWizardBase)));
        }

        protected LanrotorPropertySheetsWizardBase(IPropertySheet[] sheets) : base(sheets)
        {
        }
    }
}
