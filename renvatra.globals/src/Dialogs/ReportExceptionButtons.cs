/*
 * Button sets for an exception report; Quit is the zero default.
 */
namespace RENVATRA.Dialogs
{
    public enum ReportExceptionButtons
    {
        Quit,
        IgnoreQuit,
        /// <summary>
        /// Continue and ContinueCancel sit after IgnoreQuit, numbered 2 and 3.
        /// </summary>
        Continue,
        ContinueCancel,
    }
}
