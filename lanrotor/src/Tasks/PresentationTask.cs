using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Documents;
using LANROTOR.Controls;
using LANROTOR.Controls.PresentationTask;
using LANROTOR.Data;
using LANROTOR.Presentations.Serialization;

namespace LANROTOR.Tasks
{
	/// <summary>
	/// The presentation task of the open service: the service's outline on the left and its slides
	/// (one slide tray per element that has slides) in the browser beside it, under the
	/// presentation toolbar (slide template, element content, Save). Choosing an element in the
	/// outline shows its slides; saving (or File > Export) writes the slides as a PowerPoint or
	/// MediaShout file once the export is authorized (edition and copyrights, App.AuthorizeExport).
	/// </summary>
	public sealed class PresentationTask : PlanServiceTaskBase
	{
		private readonly PresentationTaskToolbar toolbar = new PresentationTaskToolbar();
		private readonly ServiceOutline outline;
		private readonly ThumbnailBrowser browser;
		private readonly List<ServiceElementSlideTray> trays = new List<ServiceElementSlideTray>();

		public PresentationTask()
		{
			this.outline = new ServiceOutline() { Mode = ServiceOutlineMode.Preview, Width = 280 };
			this.outline.AfterSelect += outline_AfterSelect;
			this.browser = new ThumbnailBrowser();

			DockPanel dock = new DockPanel();
			DockPanel.SetDock(this.outline, Dock.Left);
			dock.Children.Add(this.outline);
			dock.Children.Add(this.browser);
			this.Content = dock;

			this.toolbar.SaveClicked += toolbar_SaveClicked;
			this.toolbar.SlideTemplateChanged += toolbar_SlideTemplateChanged;
			this.toolbar.FormatChanged += delegate { ResetTrays(); };
			this.CanExport = true;
		}

		public override UIElement Toolbar
		{
			get { return this.toolbar; }
		}

		/// <summary>
		/// Entering the task relies on a service being open (PlanServiceTaskBase lets no one in
		/// without one).
		/// </summary>
		protected override void OnEnterTask()
		{
			base.OnEnterTask();
			Service service = App.Instance.OpenService;
			this.toolbar.SelectedSlideTemplate = service.Settings.MasterSlideTemplate;
			this.outline.ServiceElements = service.Elements;
			ResetTrays();
			this.outline.SelectedElement = App.Instance.SelectedElement;
		}

		/// <summary>
		/// The trays are let go and the open service, if any, is saved whenever the task is left.
		/// </summary>
		protected override void OnExitTask()
		{
			base.OnExitTask();
			ClearTrays();
			if (App.Instance.OpenService != null)
				App.Instance.OpenService.Save();
		}

		protected override void OnOpenServiceLiturgyChanged()
		{
			base.OnOpenServiceLiturgyChanged();
			if (this.IsInTask)
			{
				this.outline.ServiceElements = App.Instance.OpenService.Elements;
				ResetTrays();
			}
		}

		public override void DoExport()
		{
			App.Instance.AuthorizeExport(this._Save, App.Instance.OpenService);
		}

		private void ResetTrays()
		{
			ClearTrays();
			App.Instance.OpenService.SetServiceFormatRepresentation(ServiceFormatRepresentation.Presentation);
			AddTrays(App.Instance.OpenService.Elements);
			this.browser.SetTrays(this.trays.ToArray());
		}

		private void AddTrays(ServiceElementCollection elements)
		{
			for (int i = 0; i < elements.Count; i++)
			{
				ServiceElement element = elements[i];
				// As in the bulletin: an unselected option is left out with its children, and an
				// invisible element gets no tray of its own.
				if (element.IsOption && !element.IsOptionSelected)
					continue;
				if (!element.Type.IsInvisible)
				{
					ServiceElementSlideTray tray = new ServiceElementSlideTray(element);
					if (tray.Count > 0)
						this.trays.Add(tray);
					else
						tray.Dispose();
				}
				AddTrays(element.Elements);
			}
		}

		private void ClearTrays()
		{
			foreach (ServiceElementSlideTray tray in this.trays)
				tray.Dispose();
			this.trays.Clear();
			this.browser.SetTrays(new ISlideTray[0]);
		}

		private void outline_AfterSelect(object sender, EventArgs e)
		{
			ServiceElement element = this.outline.SelectedElement as ServiceElement;
			App.Instance.SelectedElement = element;
			this.toolbar.SelectedElement = element;
			for (int i = 0; i < this.trays.Count; i++)
			{
				if (this.trays[i].ServiceElementSlideGroup.ServiceElement == element)
				{
					this.browser.SetCurrentIndex(new SlideIndex(i, this.trays[i].InitialIndex));
					break;
				}
			}
		}

		private void toolbar_SlideTemplateChanged(object sender, RoutedEventArgs e)
		{
			App.Instance.OpenService.Settings.MasterSlideTemplate = this.toolbar.SelectedSlideTemplate;
			ResetTrays();
		}

		private void toolbar_SaveClicked(object sender, RoutedEventArgs e)
		{
			this.DoExport();
		}

		/// <summary>
		/// Runs only once AuthorizeExport has accepted the export of the open service.
		/// </summary>
		private void _Save(IContent content)
		{
			Service service = App.Instance.OpenService;
			var dlg = new RENVATRA.Dialogs.CommonDialog {
				Filter = PresentationSerializationUtilities.PlugInFileFilter,
				FileName = App.Instance.GetSuggestedFilenameForOpenService()
			};
			dlg.ShowSave(App.Instance.Window, fileName => {
				PresentationSerializationUtilities.SavePresentation(fileName, this.trays.ToArray(), service.Settings.SlideSettings, new DocumentInfo { title = service.Name });
			});
		}
	}
}
