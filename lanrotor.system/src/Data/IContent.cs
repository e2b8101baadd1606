using RENVATRA.Controls;

namespace LANROTOR.Data
{
	/// <summary>
	/// Content the program can show, copy, print and save (a service, a liturgy, an element, a
	/// package, a holiday): it gives its document (ILiveDocumentNode) and the copyrighted packages
	/// and permissions that exporting it must respect (ICopyrightProvider).
	/// </summary>
	public interface IContent : ILiveDocumentNode, ICopyrightProvider
	{
	}
}
