/*
 * Outcomes of registering a tag on the open-tag stack; Continue is zero.
 */
namespace RENVATRA.Xml
{
	public enum RegisterTagInStackResult
	{
		Continue,
		SkipTag,
		Fail
	}
}
