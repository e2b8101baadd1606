#region

using System;
using RENVATRA.Documents;
using LANROTOR.Controls;
using LANROTOR.Data;
using LANROTOR.Tasks;

#endregion

namespace LANROTOR
{
	/// <summary>
	/// A parameterless void callback, declared in this namespace.
	/// </summary>
	public delegate void MethodInvoker();

	/// <summary>
	/// Receives the content to export.
	/// </summary>
	public delegate void ExportDelegate(IContent content);

	// IActionViewer is declared once, in lanrotor.system (IActionViewer.cs).
}
