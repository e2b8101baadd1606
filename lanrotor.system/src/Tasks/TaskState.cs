/*
 * Holds a task together with its own undo and redo command lists, both empty at first; the lists
 * can be modified but not replaced.
 */
using System.Collections.Generic;

namespace LANROTOR.Tasks
{
    public sealed class TaskState
    {
        public TaskState(TaskBase task)
        {
            this.Task = task;
            this.UndoCommands = new List<TaskStateCommand>();
            this.RedoCommands = new List<TaskStateCommand>();
        }

        public TaskBase Task { get; private set; }
        public IList<TaskStateCommand> UndoCommands { get; private set; }
        public IList<TaskStateCommand> RedoCommands { get; private set; }
    }
}
