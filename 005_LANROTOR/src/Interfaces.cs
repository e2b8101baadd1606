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

	/// <summary>
	/// A view that shows one task at a time and raises TaskChanged when the task switches.
	/// </summary>
	public interface IActionViewer
	{
		event EventHandler TaskChanged;
		TaskBase SelectedTask { get; }

		void ChangeToTask(TaskBase taskSet);
	}
}
