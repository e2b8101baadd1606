using System;
using System.Windows;
using System.Collections.Generic;

namespace LANROTOR.Tasks
{
	using LANROTOR.Controls;
	using LANROTOR.Data;

	/// <summary>
	/// The base class for a task in the Document Editor.
	/// </summary>
	public class TaskBase
		: RENVATRA.Controls.FlashControlBase
	{
		/// <summary>
		/// inTask changes only after the enter or exit hooks run, so handlers of TaskEntered and
		/// TaskLeft still see the previous value.
		/// </summary>
		private bool inTask = false;
		private IContent showPrintCopySaveToolbar = null;
		private bool canExport = false;
		private bool isDuringUndoOrRedo = false;
		/// <summary>
		/// Counter rather than flag so nested code can suppress logging; each set to true must be
		/// matched by one set to false.
		/// </summary>
		private int dontLogToUndoHistory = 0;
		private bool isExiting = false;

		/// <summary>
		/// Occurs when [copy print save content changed].
		/// </summary>
		public event EventHandler CopyPrintSaveContentChanged;
		/// <summary>
		/// Occurs when [is in task changed].
		/// </summary>
		public event EventHandler IsInTaskChanged;
		/// <summary>
		/// Occurs when [task state changed].
		/// </summary>
		public event TaskStateChangedEventHandler TaskStateChanged;
		/// <summary>
		/// Occurs when [task entered].
		/// </summary>
		public event EventHandler TaskEntered;
		/// <summary>
		/// Occurs when [task left].
		/// </summary>
		public event EventHandler TaskLeft;

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskBase"/> class.
		/// </summary>
		public TaskBase()
		{
		}

		/// <summary>
		/// Gets a value indicating if the task can export content.
		/// </summary>
		/// <value><c>true</c> if this instance can export; otherwise, <c>false</c>.</value>
		public bool CanExport
		{
			get { return this.canExport; }
			protected set { this.canExport = value; }
		}

		/// <summary>
		/// Gets the content availible for copying, retrieving, and saving.
		/// </summary>
		/// <value>The print copy save content.</value>
		public IContent CopyPrintSaveContent
		{
			get { return this.showPrintCopySaveToolbar; }
			protected set
			{
				if (this.showPrintCopySaveToolbar != value)
				{
					this.showPrintCopySaveToolbar = value;
					this.OnCopyPrintSaveContentChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the icon for this task.
		/// </summary>
		/// <value>The icon.</value>
		public TaskIcon Icon { get; set; }

		/// <summary>
		/// Gets a value indicating if we are in the task or not.
		/// </summary>
		/// <value><c>true</c> if this instance is in a task; otherwise, <c>false</c>.</value>
		public bool IsInTask
		{
			get { return this.inTask; }
		}

		/// <summary>
		/// Gets the toolbar for this task.
		/// </summary>
		/// <value>The toolbar.</value>
		public virtual UIElement Toolbar
		{
			get { return null; }
		}

		/// <summary>
		/// Shows a dialog for the export of this instance.
		/// </summary>
		public virtual void DoExport()
		{
		}

		/// <summary>
		/// Determines whether this instance can enter the task.
		/// </summary>
		/// <param name="callback">The callback.</param>
		public virtual void CanEnterTask(AsyncResultCallback callback)
		{
			callback.Accept();
		}

		/// <summary>
		/// Determines whether this instance can exit the task.
		/// </summary>
		/// <param name="callback">The callback.</param>
		public virtual void CanExitTask(AsyncResultCallback callback)
		{
			if (this.ValidateControl())
				callback.Accept();
			else
				callback.Cancel();
		}

		/// <summary>
		/// Enters this task.
		/// </summary>
		public void EnterTask()
		{
			// Runs the hook before IsInTask becomes true and before IsInTaskChanged is raised.
			this.OnEnterTask();
			this.inTask = true;
			this.OnIsInTaskChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Exits this task.
		/// </summary>
		public void ExitTask()
		{
			// IsExiting is true only while OnExitTask and the TaskLeft handlers run.
			this.isExiting = true;
			this.OnExitTask();
			this.isExiting = false;
			this.inTask = false;
			this.OnIsInTaskChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Occurs when this instance enters the task.
		/// </summary>
		protected virtual void OnEnterTask()
		{
			if (this.TaskEntered != null)
				this.TaskEntered(this, EventArgs.Empty);
		}

		/// <summary>
		/// Occurs when this instance exits the task.
		/// </summary>
		protected virtual void OnExitTask()
		{
			if (this.TaskLeft != null)
				this.TaskLeft(this, EventArgs.Empty);
		}

		/// <summary>
		/// Called when [is in task changed].
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected virtual void OnIsInTaskChanged(EventArgs e)
		{
			if (this.IsInTaskChanged != null)
				this.IsInTaskChanged(this, e);
		}

		/// <summary>
		/// Called when [copy print save content changed].
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected virtual void OnCopyPrintSaveContentChanged(EventArgs e)
		{
			if (this.CopyPrintSaveContentChanged != null)
				this.CopyPrintSaveContentChanged(this, e);
		}

		/// <summary>
		/// Called when [task state changed].
		/// </summary>
		/// <param name="e">The <see cref="LANROTOR.Tasks.TaskStateChangedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnTaskStateChanged(TaskStateChangedEventArgs e)
		{
			if (this.TaskStateChanged != null)
				this.TaskStateChanged(this, e);
		}

		/// <summary>
		/// Marks the replay of a logged command so the command does not log itself again and
		/// corrupt the history.
		/// </summary>
		internal void _ApplyTaskCommand(string command, object argument)
		{
			this.isDuringUndoOrRedo = true;

			this.ApplyTaskCommand(command, argument);

			// No try/finally: if ApplyTaskCommand throws, the flag stays set and later logging is
			// suppressed.
			this.isDuringUndoOrRedo = false;
		}

		/// <summary>
		/// Applies the task command.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <param name="argument">The argument.</param>
		protected virtual void ApplyTaskCommand(string command, object argument)
		{
		}

		/// <summary>
		/// Logs the task state.
		/// </summary>
		/// <param name="state">The state.</param>
		protected virtual void LogTaskState(TaskState state)
		{
			// States are dropped while replaying undo or redo or while logging is suppressed, so
			// no TaskStateChanged is raised then.
			if (this.DuringUndoOrRedo || this.DontLogToUndoHistory)
				return;

			this.OnTaskStateChanged(new TaskStateChangedEventArgs(state));
		}

		/// <summary>
		/// Logs the task state.
		/// </summary>
		/// <param name="redoCommands">The redo commands.</param>
		/// <param name="undoCommands">The undo commands.</param>
		protected void LogTaskState(
				IEnumerable<TaskStateCommand> redoCommands,
				IEnumerable<TaskStateCommand> undoCommands)
		{
			var state = new TaskState(this);
			state.RedoCommands.Add(redoCommands);
			state.UndoCommands.Add(undoCommands);
			this.LogTaskState(state);
		}

		/// <summary>
		/// Logs the task state.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <param name="redoArgument">The redo argument.</param>
		/// <param name="undoArgument">The undo argument.</param>
		protected void LogTaskState(string command, object redoArgument, object undoArgument)
		{
			// The same command name serves both directions; only the argument differs between redo
			// and undo.
			var state = new TaskState(this);
			state.RedoCommands.Add(new TaskStateCommand(command, redoArgument));
			state.UndoCommands.Add(new TaskStateCommand(command, undoArgument));
			this.LogTaskState(state);
		}

		/// <summary>
		/// Gets a value showing that we are performing an undo or redo.
		/// </summary>
		/// <value>
		/// <c>true</c> if dung an undo or redo; otherwise, <c>false</c>.
		/// </value>
		protected bool DuringUndoOrRedo
		{
			get { return this.isDuringUndoOrRedo; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether we should NOT log to the undo history.
		/// </summary>
		protected bool DontLogToUndoHistory
		{
			get { return this.dontLogToUndoHistory > 0; }
			set
			{
				if (value)
				{
					this.dontLogToUndoHistory++;
				}
				else
				{
					// Setting false below zero makes the counter negative, and logging then stays
					// enabled until matching true sets bring it above zero.
					this.dontLogToUndoHistory--;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is exiting.
		/// </summary>
		/// <value><c>true</c> if this instance is exiting; otherwise, <c>false</c>.</value>
		public bool IsExiting
		{
			get { return this.isExiting; }
		}
	}

	/// <summary>
	/// Arguments 
	/// </summary>
	public sealed class TaskStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TaskStateChangedEventArgs"/> class.
		/// </summary>
		/// <param name="state">The state.</param>
		public TaskStateChangedEventArgs(TaskState state)
		{
			this.NewState = state;
		}

		/// <summary>
		/// Gets the state of the new.
		/// </summary>
		/// <value>The state of the new.</value>
		public TaskState NewState { get; private set; }
	}
}
