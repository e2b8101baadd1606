using System;
using System.Windows;
using LANROTOR.Controls;
using LANROTOR.Controls.Editors;
using LANROTOR.Controls.MyResourcesTask;

namespace LANROTOR.Tasks
{
	/// <summary>
	/// The My Resources task: the resource editor on the user's module (hymns, orders of service,
	/// elements, copyrights and the rest) under its toolbar, whose buttons add a record or a
	/// category to the selected list and delete the selected node. Leaving the task saves the
	/// edits; when saving fails the user stays in the task. Exiting it, also when the program
	/// closes, saves what is left.
	/// </summary>
	public sealed class MyResourcesTask : TaskBase
	{
		private readonly Editor editor;
		private readonly MyResourcesTaskToolbar toolbar;

		public MyResourcesTask()
		{
			this.editor = new Editor();
			this.editor.RecordsetChanged += editor_RecordsetChanged;
			this.editor.RecordChanged += editor_RecordChanged;
			this.Content = this.editor;

			this.toolbar = new MyResourcesTaskToolbar();
			this.toolbar.NewObjectClicked += toolbar_NewObjectClicked;
			this.toolbar.NewCategoryClicked += toolbar_NewCategoryClicked;
			this.toolbar.DeleteClicked += toolbar_DeleteClicked;
		}

		public override UIElement Toolbar
		{
			get { return this.toolbar; }
		}

		protected override void OnEnterTask()
		{
			base.OnEnterTask();
			this.editor.OpenModule(Globals.User);
		}

		/// <summary>
		/// The user's module stays open for the rest of the program, so only the edits are saved
		/// and the module itself is not closed.
		/// </summary>
		public override void CanExitTask(AsyncResultCallback callback)
		{
			if (this.editor.Module != null && !this.editor.SaveChanges())
			{
				callback.Cancel();
				return;
			}
			base.CanExitTask(callback);
		}

		protected override void OnExitTask()
		{
			base.OnExitTask();
			if (this.editor.Module != null)
				this.editor.SaveChanges(false);
		}

		private void editor_RecordsetChanged(object sender, RecordsetTabListEventArgs e)
		{
			this.toolbar.RecordsetName = this.editor.CurrentRecordsetName;
		}

		private void editor_RecordChanged(object sender, RecordTreeEventArgs e)
		{
			this.toolbar.CategoryIsSelected = e.Record == null && e.Node != null;
			this.toolbar.IsDeleteEnabled = e.Node != null;
		}

		private void toolbar_NewObjectClicked(object sender, RoutedEventArgs e)
		{
			this.editor.AppendNew(true);
		}

		private void toolbar_NewCategoryClicked(object sender, RoutedEventArgs e)
		{
			this.editor.NewCategory();
		}

		private void toolbar_DeleteClicked(object sender, RoutedEventArgs e)
		{
			this.editor.DeleteNode();
		}
	}
}
