/*
 * Shows one button per icon of an assigned TaskSet on a canvas, then sizes the grid to the
 * canvas's measured width. A click on a button hands that icon's task to the TaskPanel viewer. The
 * viewer's TaskChanged event is then used to mark which button is selected. SetTaskSet builds the
 * buttons, so it must come before any click. Clicks also need a TaskPanel to be assigned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using RENVATRA.Controls;
using LANROTOR.Tasks;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Interaction logic for Taskbar.xaml
	/// </summary>
	public partial class Taskbar : ToolbarBase
	{
		#region Constants
		private const double IconSize = 112.5;
		#endregion


		#region Structs
		/// <summary>
		/// Stored in each button's Tag to map a button back to its icon's position. ResetTasks
		/// always writes 0 for taskSetIndex, and the handlers read only taskIndex.
		/// </summary>
		struct TaskIconIndex
		{
			public int taskSetIndex;
			public int taskIndex;

			public TaskIconIndex(int taskSetIndex, int taskIndex)
			{
				this.taskSetIndex = taskSetIndex;
				this.taskIndex = taskIndex;
			}
		}
		#endregion


		#region Constructors and Finalizers
		static Taskbar()
		{
		}

		public Taskbar()
		{
			InitializeComponent();
		}
		#endregion


		#region Events
		/// <summary>
		/// Subscriptions go straight to the inner button's Click, so handlers see the button as the
		/// event source.
		/// </summary>
		public event RoutedEventHandler LabelClick
		{
			add { this.button.Click += value; }
			remove { this.button.Click -= value; }
		}
		#endregion


		#region Properties
		public string Label
		{
			get { return this.label.Text; }
			set { this.label.Text = value; }
		}

		public IActionViewer TaskPanel
		{
			get { return this.taskPanel; }
			set
			{
				// Assigning the same viewer again does nothing, which keeps the handler from being
				// attached twice. A different viewer first loses the handler, then the new one
				// gains it.
				if (this.taskPanel != value)
				{
					if (this.taskPanel != null)
						this.taskPanel.TaskChanged -= taskPanel_TaskChanged;

					this.taskPanel = value;

					if (this.taskPanel != null)
						this.taskPanel.TaskChanged += taskPanel_TaskChanged;
				}
			}
		}

		public object LabelToolTip
		{
			get { return this.button.ToolTip; }
			set { this.button.ToolTip = value; }
		}
		#endregion


		#region Members
		private IActionViewer taskPanel;
		private TaskSet taskSet;
		#endregion


		#region Methods
		public void SetTaskSet(TaskSet taskSet)
		{
			this.taskSet = taskSet;
			ResetTasks();
		}

		/// <summary>
		/// Discards every existing button and builds new ones from taskSet, which must not be null.
		/// Each button is square, with its side taken from the top row's height.
		/// </summary>
		private void ResetTasks()
		{
			this.canvas.Children.Clear();

			for (int i = 0; i < this.taskSet.Count; i++)
			{
				TaskIconButton button = new TaskIconButton(taskSet[i]);

				button.Width = button.Height = this.topRow.Height.Value;

				button.Tag = new TaskIconIndex(0, i);
				button.Click += taskIcon_Click;

				this.canvas.Children.Add(button);
			}

			// get the desired size of the taskbar, and set the width
			this.canvas.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
			this.grid.Width = this.canvas.DesiredSize.Width;
		}

		private void taskIcon_Click(object sender, RoutedEventArgs e)
		{
			// Recovers the icon's position from the Tag written in ResetTasks instead of searching
			// the set.
			TaskIconIndex index = (TaskIconIndex)((FrameworkElement)sender).Tag;
			ChangeToTask(this.taskSet[index.taskIndex].Task);
		}

		private void ChangeToTask(TaskBase task)
		{
			this.taskPanel.ChangeToTask(task);
		}

		/// <summary>
		/// Marks as selected the one button whose icon is loaded and whose task is the viewer's
		/// SelectedTask, and clears all the others. Tasks are compared with ==, unlike
		/// TaskSet.Contains, which uses Equals.
		/// </summary>
		private void taskPanel_TaskChanged(object sender, EventArgs e)
		{
			// ignore if no task set has been assigned
			if (taskSet != null)
			{
				TaskBase activeTask = this.taskPanel.SelectedTask;

				// Every child was added by ResetTasks as a TaskIconButton, so this cast holds.
				foreach (TaskIconButton c in this.canvas.Children)
				{
					TaskIconIndex index = (TaskIconIndex)c.Tag;
					TaskIcon ti = this.taskSet[index.taskIndex];
					if (ti.IsLoaded && ti.Task == activeTask)
					{
						c.IsSelected = true;
					}
					else
						c.IsSelected = false;
				}
			}
		}
		#endregion

	}
}
