/*
 * A command name paired with an argument object, as stored in a task state's undo and redo lists.
 */
namespace LANROTOR.Tasks
{
    public struct TaskStateCommand
    {
        public TaskStateCommand(string command, object argument) : this()
        {
            this.Command = command;
            this.Argument = argument;
        }

        public string Command { get; set; }
        public object Argument { get; set; }
    }
}
