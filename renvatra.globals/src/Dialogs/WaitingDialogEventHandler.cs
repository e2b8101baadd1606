/*
 * Delegate that takes an argument object and returns a result object.
 */
namespace RENVATRA.Dialogs {
	public delegate object WaitingDialogEventHandler(object argument);
}
