/*
 * XML writer that also exposes an inner Writer and translates XML strings.
 */
namespace RENVATRA.Xml
{
	public interface IXmlTranslator : IXmlWriter
	{
		#region Properties

		IXmlWriter Writer { get; }

		#endregion
		#region Methods

		string Translate(string xml);

		#endregion
	}
}
