using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANROTOR.Tasks;
using System.Windows.Media.Animation;
using static RENVATRA.AppUtilities;
using RENVATRA;

namespace LANROTOR.Controls
{
    public sealed class ActionViewer : Grid, IActionViewer
    {
        private enum ChangeToTaskCaller
        {
            Default,
            Undo,
            Redo
        }

        /// <summary>
        /// Unused by any code in this class.
        /// </summary>
        private const double TaskSetDistance = 20d;

        private TaskBase visibleTask;
        private Storyboard storyboardCrossfade;
        private TaskBase oldTask;
        private TaskBase newTask;
        private TaskState stateForChange;
        private ChangeToTaskCaller changeToTaskCaller;
        private bool canGoBack;
        private bool canGoForward;

        /// <summary>
        /// A non-null value means a task change is in progress. Non-panic requests are ignored
        /// until it is cleared by approval, by denial, or by entry completing.
        /// </summary>
        private TaskBase pendingNewTask = null;

        private delegate void EntryApprovalEventHandler(TaskBase task, bool panic);
        private delegate void ExitApprovalEventHandler(TaskBase task, bool panic);

        /// <summary>
        /// Only the last 10 states are kept for back and forward.
        /// </summary>
        private UndoHistory<TaskState> history = new UndoHistory<TaskState>() { Limit = 10 };

        public event EventHandler TaskChanged;
        public event EventHandler CanGoBackChanged;
        public event EventHandler CanGoForwardChanged;

        private static Duration duration = new Duration(TimeSpan.FromMilliseconds(400));

        /// <summary>
        /// Gets the current task.
        /// </summary>
        public TaskBase SelectedTask
        {
            get
            {
                return visibleTask;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the GoBack() method can be called.
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                return this.canGoBack;
            }
            private set
            {
                if (this.canGoBack != value)
                {
                    this.canGoBack = value;
                    OnCanGoBackChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the GoForward() method can be called.
        /// </summary>
        public bool CanGoForward
        {
            get
            {
                return this.canGoForward;
            }
            private set
            {
                if (this.canGoForward != value)
                {
                    this.canGoForward = value;
                    OnCanGoForwardChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the current task.
        /// </summary>
        /// <param name="task"></param>
        public void ChangeToTask(TaskBase task)
        {
            ChangeToTask(task, ChangeToTaskCaller.Default, false);
        }

        /// <summary>
        /// Gets or sets the current task.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="panic"></param>
        public void ChangeToTask(TaskBase task, bool panic)
        {
            ChangeToTask(task, ChangeToTaskCaller.Default, panic);
        }

        /// <summary>
        /// Goes back to the previous task.
        /// </summary>
        public void GoBack()
        {
            // The undo commands may start an asynchronous task change. In that case the history
            // moves in OnTaskChanged once the change finishes, rather than here.
            if (history.CanUndo)
            {
                TaskState state = history.Current;
                bool executedImmediately = true;
                
                // Inform the state of what is to occur
                //======================================
                
                foreach (TaskStateCommand cmd in state.UndoCommands)
                {
                    ApplyStateCommand(cmd.Command, cmd.Argument, ChangeToTaskCaller.Undo, ref executedImmediately);
                }

                // Undo
                //=====

                if (executedImmediately)
                {
                    history.Undo();
                    RefreshNavigationButtons();
                }
            }
        }

        /// <summary>
        /// Goes forward to the previous task.
        /// </summary>
        public void GoForward()
        {
            if (history.CanRedo)
            {
                TaskState state = history.RedoPreview();
                bool executedImmediately = true;
                
                // Inform the state of what is to occur
                //======================================

                foreach (TaskStateCommand cmd in state.RedoCommands)
                {
                    ApplyStateCommand(cmd.Command, cmd.Argument, ChangeToTaskCaller.Redo, ref executedImmediately);
                }

                // Redo
                //=====

                if (executedImmediately)
                {
                    history.Redo();
                    RefreshNavigationButtons();
                }
            }
        }

        /// <summary>
        /// Gets or sets the current task.
        /// </summary>
        /// <param name="task"></param>
        private void ChangeToTask(TaskBase task, ChangeToTaskCaller caller, bool panic)
        {
            // A repeat request for the visible task is ignored, unless a change is pending, in
            // which case it can redirect the pending change.
            if (this.visibleTask == task && pendingNewTask == null)
            {
                return;
            }

            // If we are not forcing our way to the desired task...
            //=================================================================

            if (!panic)
            {
                if (pendingNewTask != null)
                {
                    // We're already in a pending change state
                    return;
                }
            }

            // Record in the changed state
            //=============================

            this.stateForChange = new TaskState(task);

            // Going back restores the task that was visible before this change, which may be
            // null on the first change.
            this.stateForChange.UndoCommands.Add(new TaskStateCommand("ChangeTask", this.visibleTask));
            this.stateForChange.RedoCommands.Add(new TaskStateCommand("ChangeTask", task));

            // Call the method that will actually start the task change
            //==========================================================

            this.pendingNewTask = task;
            this.changeToTaskCaller = caller;

            // The exit is approved first, then entry, then the visible task is swapped. A denial
            // at either step cancels the whole change, and no history is recorded.
            RequestExit(task, panic);
        }

        /// <summary>
        /// Requests permission to exit the current task.
        /// </summary>
        private void RequestExit(TaskBase task, bool panic)
        {
            // Ask the task if it's okay for us to leave
            //===========================================

            if (visibleTask == null || panic)
            {
                // There's no current task, so anything we do is okay.
                //=====================================================

                task_ExitApproved(task, panic);
            }
            else
            {
                visibleTask.CanExitTask(new AsyncResultCallback(
                    new ExitApprovalEventHandler(task_ExitApproved),
                    new ExitApprovalEventHandler(task_ExitDenied),
                    new object[] { task, panic }));
            }
        }

        /// <summary>
        /// Event handler for successful exiting of the previous task.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="panic"></param>
        private void task_ExitApproved(TaskBase task, bool panic)
        {
            // A callback for a superseded or cancelled request is ignored.
            if (pendingNewTask != task)
            {
                return;
            }

            if (task != null && !Children.Contains(task))
            {
                // Only add the new task to the Children if
                // it hasn't been done previously.
                //===============================================

                // Add the new task now.
                //======================

                task.Loaded += delegate(object sender, RoutedEventArgs e)
                    {
                        RequestEntry(task, panic);
                    };

                task.Visibility = Visibility.Hidden;

                Children.Add(task);
                this.SendToBack(task);

                // The name is registered so the crossfade storyboard can target the task by name.
                // Two tasks of the same type would share one name, so the latest one takes the
                // registration.
                task.Name = task.GetType().Name;

                object registeredName = this.FindName(task.Name);

                if (registeredName != null && registeredName != task)
                {
                    // The registered name exists, but points to the wrong loation.
                    this.UnregisterName(task.Name);

                    registeredName = null;
                }

                if (registeredName == null)
                {
                    this.RegisterName(task.Name, task);
                }
            }
            else if (task == null)
            {
                // There is no task to enter, so the change is cancelled and the navigation buttons
                // that ApplyStateCommand disabled are restored.
                task_EntryDenied(task, panic);
                RefreshNavigationButtons();
            }
            else
            {
                // No task loading needs to happen, so just change to the
                // task right away.
                //================================================================

                RequestEntry(task, panic);
            }
        }

        /// <summary>
        /// Event handler for unsuccessful exiting of the previous task.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="panic"></param>
        private void task_ExitDenied(TaskBase task, bool panic)
        {
            this.pendingNewTask = null;
        }


        /// <summary>
        /// Requests permission to enter the new task.
        /// </summary>
        private void RequestEntry(TaskBase task, bool panic)
        {
            if (panic)
            {
                task_EntryApproved(task, panic);
            }
            else
            {
                task.CanEnterTask(new AsyncResultCallback(
                    new EntryApprovalEventHandler(task_EntryApproved),
                    new EntryApprovalEventHandler(task_EntryDenied),
                    new object[] { task, panic }));
            }
        }

        /// <summary>
        /// Event handler for successful entering of the new task.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="panic"></param>
        private void task_EntryApproved(TaskBase task, bool panic)
        {
            if (pendingNewTask != task)
            {
                return;
            }

            try
            {
                // Do windows screen transition, from old task to new task
                //=========================================================

                if (Globals.Preferences.UseAnimation && visibleTask != null && task != null && !panic)
                {
                    CrossfadeTasks(visibleTask, task, duration);
                }
                else
                {
                    if (visibleTask != null)
                    {
                        visibleTask.Visibility = Visibility.Collapsed;
                    }

                    task.Visibility = Visibility.Visible;

                    this.BringToFront(task);
                }

                // Squirrel away for future revelations
                //=====================================

                if (visibleTask != null)
                {
                    // ExitTask is called on the old task before the new one becomes current, and
                    // EnterTask is called only after listeners have seen TaskChanged.
                    visibleTask.ExitTask();
                    visibleTask.TaskStateChanged -= this.visibleTask_TaskStateChanged;
                }

                visibleTask = task;

                visibleTask.TaskStateChanged += this.visibleTask_TaskStateChanged;
                
                // Raise events
                //==============

                OnTaskChanged();

                // Notify events
                //==============

                visibleTask.EnterTask();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. The finally block still clears the pending
                // state, so later changes are not blocked.
                AppLog.WriteLine("ActionViewer.task_EntryApproved: " + ex.Message);
                AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
            }
            finally
            {
                this.pendingNewTask = null;
            }
        }

        /// <summary>
        /// Event handler for unsuccessful entering of the new task.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="panic"></param>
        private void task_EntryDenied(TaskBase task, bool panic)
        {
            this.pendingNewTask = null;
        }

        /// <summary>
        /// Presents a screen transition between the two tasks.
        /// </summary>
        /// <param name="oldTask"></param>
        /// <param name="newTask"></param>
        private void CrossfadeTasks(TaskBase oldTask, TaskBase newTask, Duration duration)
        {
            if (oldTask == null)
            {
                throw new ArgumentNullException("oldTask");
            }
            if (newTask == null)
            {
                throw new ArgumentNullException("newTask");
            }

            this.newTask = newTask;
            this.oldTask = oldTask;

            newTask.Opacity = 0d;
            newTask.Visibility = Visibility.Visible;

            this.BringToFront(newTask);

            DoubleAnimation animNew = new DoubleAnimation();

            animNew.From = 0d;
            animNew.To = 1d;
            animNew.Duration = duration;

            Storyboard.SetTargetName(animNew, newTask.Name);
            Storyboard.SetTargetProperty(animNew, new PropertyPath(OpacityProperty));

            DoubleAnimation animOld = new DoubleAnimation();

            animOld.From = 1d;
            animOld.To = 0d;
            animOld.Duration = duration;

            Storyboard.SetTargetName(animOld, oldTask.Name);
            Storyboard.SetTargetProperty(animOld, new PropertyPath(OpacityProperty));

            // Stopping an unfinished crossfade removes its animated opacity values. Its Completed
            // handler is not raised, so the earlier old task stays visible but underneath.
            if (this.storyboardCrossfade != null)
            {
                storyboardCrossfade.Stop(this);
            }

            storyboardCrossfade = new Storyboard();

            storyboardCrossfade.Completed += new EventHandler(storyboardCrossfade_Completed);
            storyboardCrossfade.Children.Add(animNew);
            storyboardCrossfade.Children.Add(animOld);
            storyboardCrossfade.Begin(this);
        }

        /// <summary>
        /// Sets the visible task.
        /// </summary>
        /// <param name="oldTask"></param>
        /// <param name="newTask"></param>
        private void SetVisibleTasks(TaskBase oldTask, TaskBase newTask)
        {
            if (newTask != null)
            {
                newTask.Visibility = Visibility.Visible;

                this.BringToFront(newTask);
            }

            if (oldTask != null)
            {
                oldTask.Opacity = 1d;
                oldTask.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Completion event handler for the storyboard crossfade
        /// animation sequence.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void storyboardCrossfade_Completed(object sender, EventArgs e)
        {
            this.storyboardCrossfade = null;

            if (oldTask != null)
            {
                oldTask.Visibility = Visibility.Hidden;
                oldTask.Opacity = 1d;
            }
        }

        /// <summary>
        /// Occurs when the current page changes.
        /// </summary>
        private void OnTaskChanged()
        {
            // A normal change records one history step. Back and forward moves the history cursor
            // only after the asynchronous change has actually finished.
            switch (changeToTaskCaller)
            {
                case ChangeToTaskCaller.Default:
                    TaskBase task = SelectedTask;

                    // A panicked change records its own stateForChange, as a normal change does.
                    if (task != null)
                        history.Do(stateForChange);

                    break;
                case ChangeToTaskCaller.Undo:
                    if (history.CanUndo) history.Undo();
                    break;
                case ChangeToTaskCaller.Redo:
                    if (history.CanRedo) history.Redo();
                    break;
            }

            RefreshNavigationButtons();

            EventHandler h = TaskChanged;

            if (h != null)
            {
                h(this, EventArgs.Empty);
            }
        }

        private void OnCanGoBackChanged(EventArgs e)
        {
            EventHandler h = CanGoBackChanged;

            if (h != null)
            {
                h(this, e);
            }
        }

        private void OnCanGoForwardChanged(EventArgs e)
        {
            EventHandler h = CanGoForwardChanged;

            if (h != null)
            {
                h(this, e);
            }
        }

        private void ApplyStateCommand(string command, object argument, ChangeToTaskCaller caller, ref bool executedImmediately)
        {
            switch (command)
            {
                case "ChangeTask":
                    // Back and forward are disabled while the asynchronous change is pending.
                    // OnTaskChanged restores them, as task_ExitApproved does when there is no task
                    // to go to, but a denied change leaves them disabled until the history next
                    // changes.
                    CanGoBack = false;
                    CanGoForward = false;

                    ChangeToTask(argument as TaskBase, caller, false);

                    executedImmediately = false;
                    break;
                default:
                    TaskBase task = SelectedTask;

                    if (task != null)
                    {
                        // Commands other than ChangeTask are handled by the current task, and
                        // history moves immediately.
                        task._ApplyTaskCommand(command, argument);
                    }
                    break;
            }
        }

        private void visibleTask_TaskStateChanged(object sender, TaskStateChangedEventArgs e)
        {
            history.Do(e.NewState);

            RefreshNavigationButtons();
        }

        private void RefreshNavigationButtons()
        {
            CanGoBack = history.CanUndo;
            CanGoForward = history.CanRedo;
        }
    }
}
