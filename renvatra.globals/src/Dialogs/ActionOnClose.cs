/*
 * What to do on closing; PromptToSave is the zero default.
 */
namespace RENVATRA.Dialogs
{
    public enum ActionOnClose
    {
        PromptToSave,
        Cancel,
    }
}
