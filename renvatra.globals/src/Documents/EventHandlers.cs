/*
 * Declares the handler delegate for events carrying NormalizeTagEventArgs.
 */
using RENVATRA;

namespace RENVATRA.Documents
{
	public delegate void NormalizeTagEventHandler(object sender, NormalizeTagEventArgs e);
}
