using System;
using RENVATRA;
using RENVATRA.Data;
namespace LANROTOR
{
	public interface IActionViewer
	{
		/// <summary>
		/// Changes the Task to the specified Mode and updates the UI accordingly
		/// </summary>
		/// <param name="taskSet"></param>
		void ChangeToTask(LANROTOR.Tasks.TaskBase taskSet);
		event EventHandler TaskChanged;
		LANROTOR.Tasks.TaskBase SelectedTask { get; }
	}
}
