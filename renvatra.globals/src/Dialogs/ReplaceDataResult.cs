/*
 * Answers to a replace-data prompt; Cancel is the zero default.
 */
namespace RENVATRA.Dialogs
{
	public enum ReplaceDataResult
	{
		Cancel,
		Replace,
		Skip
	}
}
