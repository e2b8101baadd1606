/*
 * Copies a package's document to the clipboard in several formats at once. The package is loaded
 * into a temporary FlowDocument, and that one document is serialized to RTF and HTML through the
 * shared helper below. Its plain text fills both text formats. The package's own source stream
 * goes on as XamlPackage data. EditContentIfError only forwards to a static field kept elsewhere.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.IO;

using RENVATRA.Documents;
using RENVATRA.Documents.Serialization;

namespace RENVATRA.Controls.Utilities
{
	public static class XamlUtilities
	{
		public static Boolean EditContentIfError
		{
			get
			{
				return _SystemWindowsDocumentsExtensions._editContentIfError;
			}
			set
			{
				_SystemWindowsDocumentsExtensions._editContentIfError = value;
			}
		}		
		public static void Copy(XdmlPackage package, PrintTextStylesheet stylesheet, PaperSettings paperSettings, DocumentInfo documentInfo)
		{
			var dataObject = new DataObject();

			// Load Package into temporary FlowDocument

			FlowDocument document = new FlowDocument();
			document.LoadXdmlPackage(package);

			// The raw package stream is offered as-is, so readers of this format get the package
			// content rather than a re-serialization of the FlowDocument.
			dataObject.SetData(DataFormats.XamlPackage, package.SourceStream, true);

			string rtf = SerializeFlowDocument(document, new RtfSerializer(new MemoryStream()), 
				stylesheet, paperSettings, documentInfo);
			dataObject.SetData(DataFormats.Rtf, rtf, true);

			string html = SerializeFlowDocument(document, new HtmlSerializer(new MemoryStream(), Path.GetTempPath()),
				stylesheet, paperSettings, documentInfo);
			dataObject.SetData(DataFormats.Html, html, true);

			// The Unicode text is taken once and reused as the input for the plain Text format
			// below.
			string unicodeText = new TextRange(document.ContentStart, document.ContentEnd).Text;
			dataObject.SetData(DataFormats.UnicodeText, unicodeText, true);

			string text = StringUtilities.ProcessString(unicodeText, true, false, false);
			dataObject.SetData(DataFormats.Text, text, true);

			Clipboard.SetDataObject(dataObject);
		}
		/// <summary>
		/// Each serializer writes into the MemoryStream it was built with, and the text read back
		/// from that stream becomes the clipboard string.
		/// </summary>
		private static String SerializeFlowDocument(FlowDocument document, IFlowDocumentSerializer writer, 
			PrintTextStylesheet stylesheet, PaperSettings paperSettings, DocumentInfo documentInfo)
		{
			writer.WriteDocument(document, stylesheet, paperSettings, documentInfo);
			return writer.Stream.ReadAllText();
		}
	}
}
