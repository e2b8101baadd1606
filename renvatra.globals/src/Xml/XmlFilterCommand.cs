/*
 * Filter verdicts for a tag; Retain is zero and the default.
 */
namespace RENVATRA.Xml
{
	public enum XmlFilterCommand
	{
		Retain, 
		Remove,
		RemoveAll,
	}
}
