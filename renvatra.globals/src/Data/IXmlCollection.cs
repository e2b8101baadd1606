/*
 * XML object whose collection can append a child by type name.
 */
using System.ComponentModel;

namespace RENVATRA.Data
{
	public interface IXmlCollection : IXmlObject, INotifyPropertyChanged
	{
		bool TryAppendingType(string typeName, object context, out IXmlObject newObject);
	}
}
