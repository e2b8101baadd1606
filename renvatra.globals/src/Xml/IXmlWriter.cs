using System.Collections.ObjectModel;
using System.Xml;

namespace RENVATRA.Xml
{
	/// <summary>
	/// Consumes writes of raw text and tags that are guaranteed to be balanced.  This is
	/// more generalized than IXmlDocumentWriter since it better abstracts what an XML
	/// document is, or what kind of XML is being written (could theoretically be XML
	/// fragment rather than XML document)
	/// </summary>
	public interface IXmlWriter
	{
		#region Properties

		/// <summary>
		/// Indicates if the XmlWriter is empty (i.e., no writes have successfull put
		/// anything into it)
		/// </summary>
		bool IsEmpty { get; }

		/// <summary>
		/// Tags opened and not yet closed, outermost first; empty when all tags are balanced.
		/// </summary>
		ReadOnlyCollection<XmlTag> OpenTagStack { get; }

		#endregion
		#region Methods

		/// <summary>
		/// Call before any append; EndWrite returns the result and resets the writer.
		/// </summary>
		void BeginWrite();

		/// <summary>
		/// Returns the resulting XML
		/// </summary>
		/// <returns></returns>
		string EndWrite();

		/// <summary>
		/// Appends a string of text to the current open tag or at main level with no tags
		/// involved.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>
		/// True if the append was successful, false if not (in which case no subsequent
		/// calls will work until EndWrite() is called and resets the XmlWriter).
		/// </returns>
		/// <remarks>Failure generally indicates a bug in the XmlTransformer's code</remarks>
		bool AppendText(string text);

		/// <summary>
		/// Appends an XmlTag, which must be self-closing if it has no content (i.e., the
		/// tag's HasContent property must be true for tags that do not have content and
		/// false for tags that do have content).  An open tag must be closed with a later
		/// AppendTag() call that passes in a tag with identical fields and opposite
		/// HasContent value, and all tags within it must also be closed before it can be
		/// closed.  Open and close tags must be balanced.
		/// </summary>
		/// <param name="tag"></param>
		/// <returns>
		/// True if the append was successful, false if not
		/// </returns>
		/// <remarks>Failure means that the XmlTransformer failed to generate the XML
		/// correctly (no bugs involved)</remarks>
		TranslateTagAction AppendTag(XmlTag tag);

		#endregion
	}
}
