/*
 * Describes a task for display by its tooltip, active image and inactive image, and creates the
 * task from its Type on the first read of Task. IsLoaded tells whether that has happened without
 * creating it.
 */
namespace LANROTOR.Tasks {
	using System;
	using System.Windows.Controls;
	using System.Windows.Media;

	public class TaskIcon {

		private Type taskType;

		private string tooltip;
      private ImageSource activeImage, inactiveImage;
		
		private TaskBase task;
		
      public TaskIcon(Type taskType, string tooltip, ImageSource brushActive, ImageSource brushInactive) {
         this.taskType = taskType;
			this.tooltip = tooltip;
         this.activeImage = brushActive;
         this.inactiveImage = brushInactive;
		}

      public ImageSource ActiveImage {
         get { return activeImage; }
      }

      public ImageSource InactiveImage {
         get { return inactiveImage; }
      }

		public TaskBase Task {
			get {
				if (task == null) {
					// taskType must be a TaskBase type with a public parameterless constructor, or
					// creation or the cast fails. Clearing Width and Height removes local sizes so
					// layout and styles decide them.
					task = (TaskBase)Activator.CreateInstance(taskType);
					task.ClearValue(UserControl.WidthProperty);
					task.ClearValue(UserControl.HeightProperty);
					task.Icon = this;
				}

				return task;
			}
		}

		public string Tooltip {
			get { return this.tooltip; }
		}

		public bool IsLoaded {
			get { return task != null; }
		}
	}
}
