/*
 * Signature for a method run with progress through ProgressedMethodArgs.
 */
namespace RENVATRA.Dialogs {
	public delegate void ProgressedMethod(object sender, ProgressedMethodArgs e);
}
