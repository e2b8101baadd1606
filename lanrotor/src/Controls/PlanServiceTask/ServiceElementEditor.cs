/*
 * A WPF control for browsing liturgy content in a package selector and previewing it in a viewer.
 * It either inserts that content as a new service element or attaches it to the element being
 * edited. Mode picks between the two, and assigning ServiceElement rebuilds the panels through
 * ShowSelectedElement. In edit mode, EditorType then decides whether the heading/rubric text box
 * or the selector is shown. Picking in the selector only fills the viewer, and SelectObject later
 * turns what the viewer holds into an AddElement event or a package on the selected element.
 * Viewer events are passed on as ObjectSelected, ObjectDoubleClicked and
 * CopyPrintSaveContentChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

using LANROTOR;
using LANROTOR.Data;

namespace LANROTOR.Controls.PlanServiceTask
{
	public partial class ServiceElementEditor : System.Windows.Controls.UserControl
	{
		public ServiceElementEditor()
		{
			InitializeComponent();

			// Seeding the current selector with packageSelector means the first ShowSelector call
			// hides it before showing whatever comes next.
			selector = packageSelector;
		}

		public event AddElementEventHandler AddElement;

		/// <summary>
		/// Starts in add mode, so the Mode setter's add branch runs only after a switch to edit
		/// mode and back again.
		/// </summary>
		private EditServiceTaskMode mode = EditServiceTaskMode.AddElement;

		private ServiceElement selectedElement;

		private ServiceElementEditorType editorType;

		private LANROTOR.Data.LiturgyElementPackage selectedPackage;

		private UIElement selector;
		/// <summary>
		/// The element that was selected when the control last entered add mode. SelectObject
		/// inserts relative to this element, so later ServiceElement changes in add mode do not
		/// move the insertion point.
		/// </summary>
		private ServiceElement lastElementSelected;

		/// <summary>
		/// Holds the viewer's object only while its XAML view is visible and is null otherwise.
		/// Both halves of this condition raise CopyPrintSaveContentChanged when they change.
		/// </summary>
		public LANROTOR.Data.IContent CopyPrintSaveContent
		{
			get
			{
				if (viewer.IsXamlVisible)
					return viewer.Object;
				else
					return null;
			}
		}

		public ServiceElementEditorType EditorType
		{
			get { return editorType; }
			set
			{
				editorType = value;

				if (value == ServiceElementEditorType.None)
				{
					// None collapses the whole editor, and the other panels keep their last
					// state.
					Visibility = System.Windows.Visibility.Collapsed;
				}
				else
				{
					Visibility = System.Windows.Visibility.Visible;
					// Reading hides the selector's browse tab. The other package-based types leave
					// ShowBrowseTab as it was last set.
					if (value == ServiceElementEditorType.Reading)
					{
						panelEditHeadingRubric.Visibility = System.Windows.Visibility.Collapsed;
						splitter.IsEnabled = true;

						packageSelector.Mode = EditServiceTaskMode.EditElement;
						packageSelector.ShowBrowseTab = false;
						ShowSelector(packageSelector);
					}
					else if (value == ServiceElementEditorType.HeadingRubric)
					{
						// Headings and rubrics are edited as plain text, so the splitter is
						// disabled, no selector is shown and the viewer is emptied.
						panelEditHeadingRubric.Visibility = System.Windows.Visibility.Visible;
						splitter.IsEnabled = false;

						ShowSelector(null); // hide the selector

						viewer.Object = null;
					}
					else
					{
						panelEditHeadingRubric.Visibility = System.Windows.Visibility.Collapsed;
						splitter.IsEnabled = true;

						packageSelector.Mode = EditServiceTaskMode.EditElement;
						ShowSelector(packageSelector);
					}
				}
			}
		}

		public EditServiceTaskMode Mode
		{
			get { return mode; }
			set
			{
				// Only a real change runs this, so setting AddElement again does not overwrite
				// lastElementSelected. The panels are not rebuilt here; they change on the next
				// ServiceElement assignment.
				if (mode != value)
				{
					mode = value;
					if (mode == EditServiceTaskMode.AddElement)
					{
						lastElementSelected = selectedElement;
						Visibility = System.Windows.Visibility.Visible;
					}
				}
			}
		}

		public object SelectedObject
		{
			get { return viewer.Object; }
		}

		public ServiceElement ServiceElement
		{
			get { return selectedElement; }
			set
			{
				// Assigning the same element again does nothing, not even a refresh. The old
				// element is unhooked first so its package changes stop redrawing the viewer.
				if (selectedElement != value)
				{
					if (selectedElement != null)
						selectedElement.AfterPackageChanged -= selectedElement_AfterPackageChanged;

					selectedElement = value;

					if (selectedElement != null)
						selectedElement.AfterPackageChanged += selectedElement_AfterPackageChanged;
					ShowSelectedElement();
				}
			}
		}

		public void SelectObject()
		{
			// In add mode the object in the viewer becomes a new element after the one selected
			// last, in that element's family: before its next sibling, or last when it has none. In
			// edit mode nothing is written unless an element is selected; content that is not a
			// package clears the element's selection.
			var objectInViewer = viewer.Object;
			if (mode == EditServiceTaskMode.AddElement)
			{
				// With an empty viewer no event is raised. With no element remembered,
				// ElementBefore and Family are both null.
				if (objectInViewer != null)
					OnAddElement(new AddElementEventArgs(lastElementSelected == null ? null : lastElementSelected.NextSibling, NewElement(objectInViewer)) { Family = lastElementSelected == null ? null : lastElementSelected.Family });
				return;
			}
			if (selectedElement == null) return;
			if (objectInViewer is LiturgyElementPackageEx)
				selectedElement.SelectPackage(((LiturgyElementPackageEx)objectInViewer).LiturgyElementPackage);
			else
				selectedElement.SelectPackage(null);
		}

		/// <summary>
		/// A new service element for what the selector offers in add mode: an element of a
		/// service or liturgy is copied, a rite or common element is made from its root element,
		/// and a package becomes the selected package of an element named after it.
		/// </summary>
		private static ServiceElement NewElement(object o)
		{
			// The checks run in order: ServiceElement, then ILiturgyElementOwner. Anything else is
			// cast as a LiturgyElementPackageEx, which is the wrapper
			// packageSelector_ObjectSelected produces.
			if (o is ServiceElement)
				return ((ServiceElement)o).Clone();
			if (o is ILiturgyElementOwner)
				return ServiceElement.FromLiturgyElement((LiturgyElement)((ILiturgyElementOwner)o).elements.FirstNode);
			var package = ((LiturgyElementPackageEx)o).LiturgyElementPackage;
			var element = new ServiceElement { Name = package.Name };
			element.SelectPackage(package);
			return element;
		}

		private void ShowSelectedElement()
		{
			selectedPackage = selectedElement == null ? null : selectedElement.SelectedPackage;

			if (Mode == EditServiceTaskMode.EditElement)
			{
				// In edit mode the element itself decides the editor layout through GetEditorType.
				EditorType = selectedElement.GetEditorType();

				if (this.selectedElement == null)
				{
					textElementName.Text = "";
				}
				else
				{
					LiturgyElementType type = selectedElement.Type;
					// For example, a Rubric element shows "Edit " plus the type name, while a
					// reading shows its own name.
					if (type == LiturgyElementTypes.Heading ||
						type == LiturgyElementTypes.Caption ||
						type == LiturgyElementTypes.Rite ||
						type == LiturgyElementTypes.Rubric)
						textElementName.Text = "Edit " + type.Name;
					else
						textElementName.Text = selectedElement.Name;
				}

				if (editorType == ServiceElementEditorType.HeadingRubric)
				{
					// The name is loaded, selected and focused so the user can overtype it. Each
					// edit goes back into the element through textHeadingRubric_TextChanged.
					textHeadingRubric.SetText(selectedElement.Name);
					textHeadingRubric.SelectAll();
					textHeadingRubric.Focus();
				}
				else if (editorType != ServiceElementEditorType.None)
				{
					packageSelector.ServiceElement = selectedElement;
				}
				ShowSelectedPackage();
			}
			else
			{
				// Add mode always resets to the insert layout with the selector in add mode, and
				// clears the viewer until something is picked.
				Visibility = System.Windows.Visibility.Visible;
				textElementName.Text = "Insert Element";
				panelEditHeadingRubric.Visibility = Visibility.Collapsed;
				splitter.IsEnabled = true;

				packageSelector.Mode = EditServiceTaskMode.AddElement;
				packageSelector.ServiceElement = selectedElement;
				ShowSelector(packageSelector);

				viewer.Object = null;
			}
		}

		private void ShowSelector(UIElement selector)
		{
			if (this.selector != null)
			{
				// Hidden rather than Collapsed, so the outgoing selector keeps its layout space in
				// the grid.
				this.selector.Visibility = System.Windows.Visibility.Hidden;
			}

			this.selector = selector;

			if (this.selector != null)
			{
				this.selector.Visibility = System.Windows.Visibility.Visible;
				var children = gridSelectors.Children;
				// Each selector is added to the grid once, in row 1. Later calls reuse it and only
				// bring it forward.
				if (!children.Contains(this.selector))
				{
					children.Add(this.selector);
					this.selector.SetValue(Grid.RowProperty, 1);
				}
				gridSelectors.BringToFront(selector);
			}
		}

		private void OnAddElement(AddElementEventArgs e)
		{
			if (AddElement != null) { AddElement(this, e); }
		}

		private void textHeadingRubric_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (this.selectedElement != null)
			{
				// Every keystroke renames the element at once, with no separate commit step.
				this.selectedElement.Name = textHeadingRubric.Text;
			}
		}

		private void packageSelector_ObjectSelected(object sender, EventArgs e)
		{
			var so = packageSelector.SelectedObject;
			// Both package forms are wrapped in LiturgyElementPackageEx, which SelectObject and
			// NewElement recognise as packages. Anything else is cast to IContent.
			if (so is LANROTOR.Data.Packages.IPackage)
				viewer.Object = new LiturgyElementPackageEx((LANROTOR.Data.Packages.IPackage)so);
			else if (so is LiturgyElementPackage)
				viewer.Object = new LiturgyElementPackageEx((LiturgyElementPackage)so);
			else
				viewer.Object = (LANROTOR.Data.IContent)so;
		}

		private void selectedElement_AfterPackageChanged(object sender, EventArgs e)
		{
			ShowSelectedPackage();
		}

		private void ShowSelectedPackage()
		{
			var package = selectedElement == null ? null : selectedElement.SelectedPackage;
			// Runs when the element changes and whenever its selected package changes, so the
			// viewer tracks the element's current package.
			viewer.Object = package == null ? null : new LANROTOR.Data.LiturgyElementPackageEx(package.Clone());
		}

		private void viewer_CrossReferenceLinkClicked(object sender, LANROTOR.SearchEventArgs e)
		{
			if (packageSelector != null)
			{
				// A cross-reference link in the viewer becomes a search in the package selector,
				// using the link's search string and filter.
				packageSelector.Search(e.SearchString, e.SearchRecordsetFilter);
			}
		}

		private void viewer_CrossReferenceLinkClicked2(object sender, CrossReferenceLinkEventArgs e)
		{
			var result = e.SearchResult;
			var package = result == null ? null : result.Package;
			// A result chosen from scripture links is shown directly in the viewer as a package.
			viewer.Object = new LANROTOR.Data.LiturgyElementPackageEx(package);
		}

		private void packageSelector_ObjectDoubleClicked(object sender, EventArgs e)
		{
			OnObjectDoubleClicked(e);
		}

		public event EventHandler ObjectSelected;

		public event EventHandler ObjectDoubleClicked;

		private void OnObjectDoubleClicked(EventArgs e)
		{
			if (ObjectDoubleClicked != null)
			{
				ObjectDoubleClicked(this, e);
			}
		}

		private void viewer_ObjectSelected(object sender, EventArgs e)
		{
			OnObjectSelected(e);
			// A new viewer selection may also change CopyPrintSaveContent, so both events are
			// raised.
			OnCopyPrintSaveContentChanged(e);
		}

		private void OnObjectSelected(EventArgs e)
		{
			if (ObjectSelected != null)
			{
				ObjectSelected(this, e);
			}
		}

		public event EventHandler CopyPrintSaveContentChanged;

		private void OnCopyPrintSaveContentChanged(EventArgs e)
		{
			if (CopyPrintSaveContentChanged != null)
			{
				CopyPrintSaveContentChanged(this, e);
			}
		}

		private void viewer_IsXamlVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			OnCopyPrintSaveContentChanged(EventArgs.Empty);
		}
	}

	/// <summary>
	/// Describes an insertion: NewElement goes before ElementBefore, or is appended to Family when
	/// ElementBefore is null.
	/// </summary>
	public class AddElementEventArgs : EventArgs
	{
		public ServiceElement ElementBefore;
		public ServiceElement NewElement;
		/// <summary>The collection the new element is appended to when ElementBefore is null.</summary>
		public RENVATRA.Controls.ITreeNodeCollection Family;
		public AddElementEventArgs(ServiceElement elementBefore, ServiceElement newElement)
		{
			ElementBefore = elementBefore;
			NewElement = newElement;
		}
	}
}
