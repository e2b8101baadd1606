/*
 * Contract for a settings page that shows, validates, saves or reverts its properties under a
 * header.
 */
using System.Windows.Automation.Peers;

namespace RENVATRA.Controls
{
    public interface IPropertySheet
    {
        void DisplayProperties();
        string Header { get; }
        void RevertProperties();
        void SaveProperties();
        bool ValidateControl();
    }
}
