/*
 * Handler type receiving NormalizePasteEventArgs from the document serialization namespace.
 */
using RENVATRA.Documents.Serialization;

namespace RENVATRA.Controls
{
	public delegate void NormalizePasteEventHandler(object sender, NormalizePasteEventArgs e);

}
