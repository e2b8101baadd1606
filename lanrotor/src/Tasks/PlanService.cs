/*
 * Runs the service-planning task: an outline of the open service's elements alongside an element
 * editor and an edit toolbar. The base class tracks which service is open and moves its
 * LiturgyChanged subscription to each newly opened service, then exposes both changes as virtual
 * hooks. On entering the task, elements whose SeasonsToHide contains the service's season are
 * collected. Depending on preferences or the element's flag, they are also removed before the
 * outline is filled. Toolbar, context-menu and outline events feed into the Mode and
 * SelectedElement properties, which keep the toolbar buttons, outline mode and editor in step. The
 * service is saved on exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LANROTOR.Controls;
using LANROTOR.Controls.PlanServiceTask;
using LANROTOR.Data;
using LANROTOR.Dialogs;
using RENVATRA;
using RENVATRA.Controls;

namespace LANROTOR.Tasks
{
	public class PlanServiceTaskBase : LANROTOR.Tasks.TaskBase
	{
		/// <summary>
		/// Only the service open at construction gets a LiturgyChanged handler here.
		/// Instance_OpenServiceChanged attaches handlers to later services.
		/// </summary>
		public PlanServiceTaskBase()
		{
			if (App.Instance.OpenService != null)
				App.Instance.OpenService.LiturgyChanged += new EventHandler(this.OpenService_LiturgyChanged);
			App.Instance.OpenServiceChanged += new ServiceChangedEventHandler(this.Instance_OpenServiceChanged);
		}

		/// <summary>
		/// Entry is cancelled when no service is open. When the service has no LiturgyID, the
		/// order-of-service popup receives the callback instead of the base check. This is what
		/// lets OnEnterTask read OpenService.Liturgy.
		/// </summary>
		public override void CanEnterTask(AsyncResultCallback callback)
		{
			var service = App.Instance.OpenService;
			if (service == null)
			{
				callback.Cancel();
				return;
			}
			if (service.LiturgyID == null)
			{
				App.Instance.ShowPopupOrderOfService(callback);
				return;
			}
			base.CanEnterTask(callback);
		}

		private void Instance_OpenServiceChanged(object sender, ServiceChangedEventArgs e)
		{
			// A new EventHandler wrapping the same method and target compares equal to the one
			// that was added, so this removes the earlier subscription. Liturgy changes from a
			// closed service then stop reaching this task.
			if (e.OldService != null)
				e.OldService.LiturgyChanged -= new EventHandler(this.OpenService_LiturgyChanged);
			if (e.NewService != null)
				e.NewService.LiturgyChanged += new EventHandler(this.OpenService_LiturgyChanged);
			this.OnOpenServiceChanged(e);
		}

		private void OpenService_LiturgyChanged(object sender, EventArgs e)
		{
			this.OnOpenServiceLiturgyChanged();
		}

		protected virtual void OnOpenServiceChanged(ServiceChangedEventArgs e)
		{
		}

		protected virtual void OnOpenServiceLiturgyChanged()
		{
		}
	}

	public sealed partial class PlanServiceTask : PlanServiceTaskBase
	{
		private EditServiceTaskToolbar toolbar = new EditServiceTaskToolbar();
		private Service openService;
		private List<ServiceElement> omittedElements = new List<ServiceElement>();
		private bool duringInit;
		private ServiceElement contextElement;

		public PlanServiceTask()
		{
			InitializeComponent();
			this.toolbar.AddElementClicked += new RoutedEventHandler(toolbar_AddElementClicked);
			this.toolbar.DeleteElementClicked += new RoutedEventHandler(toolbar_DeleteElementClicked);
			this.toolbar.SelectPackageClicked += new RoutedEventHandler(toolbar_SelectPackageClicked);
		}

		#region Properties

		public EditServiceTaskMode Mode
		{
			get { return this.serviceElementEditor.Mode; }
			set
			{
				this.serviceElementEditor.Mode = value;
				// The add button is enabled only in EditElement mode. AddElement mode also clears
				// the outline selection and switches the outline to Insert; any other mode uses
				// the outline's Edit mode.
				this.toolbar.IsAddElementEnabled = (value == EditServiceTaskMode.EditElement);
				if (value == EditServiceTaskMode.AddElement)
					this.serviceOutline.SelectedElement = null;


				if (value == EditServiceTaskMode.AddElement)
					this.serviceOutline.Mode = ServiceOutlineMode.Insert;
				else
					this.serviceOutline.Mode = ServiceOutlineMode.Edit;
			}
		}

		public ServiceElement SelectedElement
		{
			// The selection is stored on App.Instance rather than here, so OnEnterTask can restore
			// it when the task is entered again.
			get { return App.Instance.SelectedElement; }
			set
			{
				App.Instance.SelectedElement = value;
				// The delete button follows the selection: it is enabled exactly when an element
				// is selected.
				this.toolbar.IsDeleteElementEnabled = (value != null);
				this.serviceElementEditor.ServiceElement = value;
			}
		}
		// Plan Service should have an Edit Toolbar
		public override UIElement Toolbar
		{
			get { return this.toolbar; }
		}
		#endregion

		#region Methods
		protected override void OnEnterTask()
		{
			base.OnEnterTask();
			// openService is cached so that OnExitTask and OnOpenServiceLiturgyChanged act on the
			// service that was entered, even after App.Instance.OpenService changes.
			this.openService = App.Instance.OpenService;
			this.runOrderOfService.Text = this.openService.Liturgy.Name;
			var collection = this.openService.Elements;
			this.SetServiceElements(collection, App.Instance.SelectedElement as ServiceElement);
		}

		protected override void OnExitTask()
		{
			base.OnExitTask();
			// The service may never have been entered, which leaves openService null. In that case
			// nothing is saved.
			if (this.openService != null)
				this.openService.Save();
		}

		private void Reset()
		{
			if (this.serviceElementEditor == null) //cannot call Reset before XAML is initialized
				return;
			this.serviceElementEditor.ServiceElement = null;
			// Leaving add mode first makes it start again from no element selected.
			this.serviceElementEditor.Mode = EditServiceTaskMode.EditElement;
			// These lines set the editor's mode directly rather than through the Mode property, so
			// the toolbar buttons and the outline mode are left unchanged.
			this.serviceElementEditor.Mode = EditServiceTaskMode.AddElement;
		}

		protected override void OnOpenServiceChanged(ServiceChangedEventArgs e)
		{
			base.OnOpenServiceChanged(e);
			this.Reset();
		}

		protected override void OnOpenServiceLiturgyChanged()
		{
			base.OnOpenServiceLiturgyChanged();
			// The outline is rebuilt only while the task is active, keeping the outline's current
			// selection. The editor is reset either way.
			if (this.IsInTask)
			{
				this.runOrderOfService.Text = this.openService.Liturgy.Name;
				var collection = this.openService.Elements;
				this.SetServiceElements(collection, serviceOutline.SelectedElement as ServiceElement);
				this.serviceOutline.ScrollToTop();
			}
			this.Reset();
		}

		private void btnChangeOrderOfService_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.ShowPopupOrderOfService(null);
		}
		
		private void btnSaveCustomLiturgy_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new PromptForNameDialog();
			// For example, a liturgy named "Morning Prayer" is offered as "Morning Prayer
			// (modified)".
			dialog.LiturgyName = App.Instance.OpenService.Liturgy.Name + " (modified)";
			var result = dialog.ShowDialog();
			// ShowDialog returns a nullable bool. Only an explicit true creates and saves the new
			// user liturgy, whose element list is built from the open service's elements.
			if (result.HasValue && result.Value == true)
			{
				var custom = Globals.User.Liturgies.Append();
				custom.Name = dialog.LiturgyName;
				custom.Elements = new LiturgyElementCollection(App.Instance.OpenService.Elements);
				custom.Save();
			}
		}

		private void serviceOutline_BeforeDelete(object sender, CustomTreeViewCancelEventArgs e)
		{
			var element = e.Node as ServiceElement;
			if (element != null)
			{
				// For a "Hymn" element holding 3 nested elements, the text reads "Hymn and the 3
				// elements it contains will be deleted permanently.".
				var name = element.Name;
				var subElements = element.Elements.CountAll;
				if (subElements > 0)
					name += " and the " + subElements + " elements it contains";
				name += " will be deleted permanently.";
				// Cancel is the default button, and any result other than OK cancels the delete.
				if (MessageBox.Show(name, AppUtilities.AppTitle,
					MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel) != MessageBoxResult.OK)
					e.Cancel = true;
			}
		}

		private void collection_NodeAssimilated(object sender, CustomTreeViewEventArgs e)
		{
		}


		/// <summary>
		/// Fills omittedElements with every element hidden for the open service's season. When
		/// AutoRemoveElements is on, those elements are also removed from the collection.
		/// </summary>
		private void ProcessServiceElements(ServiceElementCollection collection)
		{
			omittedElements.Clear();
			GetOmittedElementsRecursive(collection, App.Instance.OpenService.Season,
				App.Preferences.AutoRemoveElements, ref omittedElements);
			if (omittedElements.Count > 0)
			{
				string seasonName = App.Instance.OpenService.Season.name;
				if (!App.Preferences.AutoRemoveElements)
				{
					foreach (var element in omittedElements)
					{
						var message = element.SilentRemoval;
					}
				}
			}
		}

		/// <summary>
		/// Walks the tree depth-first by index. A hidden element is always added to the list. It is
		/// removed when omit is true or its SilentRemoval is set. A removed element's children are
		/// not visited, while a hidden element that is kept is still searched.
		/// </summary>
		private void GetOmittedElementsRecursive(ServiceElementCollection collection, Season season, bool omit, ref List<ServiceElement> elements)
		{
			int i = 0;
			while (i < collection.Count)
			{
				bool hide = false;
				foreach (var hideSeason in collection[i].SeasonsToHide)
				{
					if (hideSeason == season)
					{
						hide = true;
						break; //foreach
					}
				}
				if (hide)
				{
					elements.Add(collection[i]);
					if (omit || collection[i].SilentRemoval)
					{
						collection.RemoveAt(i);
						// i is not advanced, because RemoveAt shifts the next element into slot i.
						// For example, with [A, B, C] and B removed, the loop reaches C at index
						// 1.
						continue; //while
					}
				}
				GetOmittedElementsRecursive(collection[i].Elements, season, omit, ref elements);
				i++;
			}
		}

		private bool SetServiceElements(ServiceElementCollection collection, ServiceElement selectedElement)
		{
			// Omitted elements are removed before the outline receives the collection, so they
			// never appear in it.
			this.ProcessServiceElements(collection);

			this.serviceOutline.SetNodes(collection, selectedElement);
			// Property changes on any node in the collection are routed to LogUndoState.
			collection.NodePropertyChanged += new NodePropertyChangedEventHandler(this.collection_NodePropertyChanged);
			collection.NodeAssimilated += new CustomTreeViewEventHandler(this.collection_NodeAssimilated);
			return true;
		}

		private void collection_NodePropertyChanged(object sender, NodePropertyChangedEventArgs e)
		{
			this.LogUndoState();
		}

		private void LogUndoState()
		{
		}

		private void toolbar_AddElementClicked(object sender, RoutedEventArgs e)
		{
			this.Mode = EditServiceTaskMode.AddElement;
		}

		private void toolbar_DeleteElementClicked(object sender, RoutedEventArgs e)
		{
			this.serviceOutline.DeleteNode();
		}

		private void toolbar_SelectPackageClicked(object sender, RoutedEventArgs e)
		{
			this.serviceElementEditor.SelectObject();
		}

		private void serviceElementEditor_ObjectDoubleClicked(object sender, EventArgs e)
		{
			this.serviceElementEditor.SelectObject();
		}

		/// <summary>
		/// With no element before, the new element is appended last to its family (the service's
		/// top level when it has none); otherwise it goes before ElementBefore.
		/// </summary>
		private void serviceElementEditor_AddElement(object sender, AddElementEventArgs e)
		{
			var elementBefore = e.ElementBefore;
			if (elementBefore == null)
			{
				(e.Family ?? this.serviceOutline.Nodes).Add(e.NewElement);
			}
			else
			{
				this.serviceOutline.InsertNode(e.NewElement, e.ElementBefore, DropAction.Before);
			}

			this.serviceOutline.SelectedNode = e.NewElement;
		}

		private void serviceElementEditor_ObjectSelected(object sender, EventArgs e)
		{
			// The select-package button is enabled only in AddElement mode once the editor has an
			// object selected.
			this.toolbar.IsSelectPackageEnabled = this.Mode == EditServiceTaskMode.AddElement && this.serviceElementEditor.SelectedObject != null;
		}

		private void serviceElementEditor_CopyPrintSaveContentChanged(object sender, EventArgs e)
		{
			base.CopyPrintSaveContent = this.serviceElementEditor.CopyPrintSaveContent;
		}

		private void serviceOutline_NodeContextMenu(object sender, CustomTreeViewEventArgs e)
		{
			// The right-clicked node is remembered so that the menu items act on it rather than on
			// the current selection.
			this.contextElement = e.Node as ServiceElement;
			this.EnableMoveUpDown(this.contextElement);
		}

		private void miOutlineUndo_Click(object sender, RoutedEventArgs e)
		{

		}

		private void miOutlineRedo_Click(object sender, RoutedEventArgs e)
		{

		}

		private void miOutlineMoveUp_Click(object sender, RoutedEventArgs e)
		{
			this.MoveElementUp(this.contextElement);
		}

		private void miOutlineMoveDown_Click(object sender, RoutedEventArgs e)
		{
			this.MoveElementDown(this.contextElement);
		}

		private void miOutlineDelete_Click(object sender, RoutedEventArgs e)
		{
			this.serviceOutline.DeleteNode(this.contextElement);
		}

		private void miOutlineRename_Click(object sender, RoutedEventArgs e)
		{
			this.serviceOutline.SelectedElement = this.contextElement;
			this.serviceOutline.BeginEdit();
		}

		private void miOutlineInsert_Click(object sender, RoutedEventArgs e)
		{
			this.Mode = EditServiceTaskMode.AddElement;
		}

		private void miOutlineInsertRite_Click(object sender, RoutedEventArgs e)
		{
		}

		private void MoveElementUp(ServiceElement element)
		{
			if (element == null)
				return;
			// Nothing more happens when MoveUp returns false. Otherwise the moved element is
			// reselected, scrolled into view and given focus.
			if (!element.MoveUp())
				return;
			this.serviceOutline.SelectedNode = element;
			this.serviceOutline.ScrollIfOffscreen(element);
			// Moving changes the element's neighbours, so the move up and move down items are
			// re-evaluated for its new position.
			this.EnableMoveUpDown(element);
			this.serviceOutline.Focus();
		}

		private void MoveElementDown(ServiceElement element)
		{
			if (element == null)
				return;
			if (!element.MoveDown())
				return;
			this.serviceOutline.SelectedNode = element;
			this.serviceOutline.ScrollIfOffscreen(element);
			this.EnableMoveUpDown(element);
			this.serviceOutline.Focus();
		}

		private void EnableMoveUpDown(ServiceElement element)
		{
			// Each item is enabled only when a visible neighbour exists on that side. With a null
			// element, both are disabled.
			this.miOutlineMoveUp.IsEnabled = (element != null && element.PreviousVisible != null);
			this.miOutlineMoveDown.IsEnabled = (element != null && element.NextVisible != null);
		}

		private void serviceOutline_AfterSelect(object sender, EventArgs e)
		{
			var element = this.serviceOutline.SelectedElement;
			// Selecting a node switches to EditElement mode. A null selection leaves the mode as
			// it was, so AddElement mode survives clearing the selection.
			if (element != null)
				this.Mode = EditServiceTaskMode.EditElement;
			// A node that is not a ServiceElement becomes null here, which disables the delete
			// button.
			this.SelectedElement = element as ServiceElement;
		}

		#endregion
	}
}
