/*
 * Shows a popup that tells the user which features this edition lacks and offers activation. The
 * message is chosen once in the constructor from the edition stored in the global preferences, and
 * the first button is relabelled each time the template is applied, to match the wording of that
 * message.
 */
using LANROTOR.UnlockWebServices;
using AppUtilities = RENVATRA.AppUtilities;

namespace LANROTOR.Controls
{
    public partial class BuyBuilderPopup : PopupFrame
    {
        #region Fields
        #region Private

        private bool duringInit;

        #endregion
        #endregion

        #region Constructors

        public BuyBuilderPopup()
        {
            InitializeComponent();
            // update messages based on current edition
            LANROTOREdition2 edition = Globals.Preferences.Edition;
            // Only the Demo edition gets the demo text; any other edition value falls through to
            // the unactivated text.
            switch (edition)
            {
                case LANROTOREdition2.Demo:
                    textMessage.Text = DemoMessage;
                    break;
                default:
                    textMessage.Text = UnknownMessage;
                    break;
            }
        }

        #endregion
        #region Methods
        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Both messages tell the user to click a button named "Activate", so this label has to
            // keep matching that wording.
            btnOne.Content = "Activate";
        }
        
        #endregion
        #endregion

        #region Message Fields
        #region Demo

        private const string DemoMessage =
@"You are currently using a demonstration version of Lutheran Service Builder 2. Copy, Print, and Save functionality are unavailable in this version. To buy Lutheran Service Builder call 1-800-555-0100. If you have already purchased Lutheran Service Builder click the ""Activate"" button to activate it now.";

        #endregion
        #region Unknown

        private const string UnknownMessage =
@"You are currently using an unactivated version of Lutheran Service Builder 2. Copy, Print, and Save functionality are unavailable in this version. To activate Lutheran Service Builder, click the ""Activate"" button.";
        
        #endregion
        #endregion
    }
}
