/*
 * Declares the handler signature that task state change events use.
 */
namespace LANROTOR.Tasks
{
    /// <summary>
    /// Handlers receive the sender and a TaskStateChangedEventArgs instance.
    /// </summary>
    public delegate void TaskStateChangedEventHandler(object sender, TaskStateChangedEventArgs e);
}
