/*
 * Filter callback that takes an XmlTag and returns Retain, Remove or RemoveAll.
 */
using System.Xml;


namespace RENVATRA.Xml
{
	public delegate XmlFilterCommand XmlTagFilterDelegate(XmlTag tag);

}
