/*
 * Edits a liturgy element through a private working copy and writes the changes back only when
 * edits are applied. DisplayValue copies the edited Value into a fresh LiturgyElement, fills the
 * controls, and then calls ApplySelectedType. ApplySelectedType sets the type flags, the visible
 * controls and the editor/preview layout, and calls ListPackages. ListPackages filters the shared
 * packages list into the working copy's SuggestedPackages and the package tree. _ApplyEdits copies
 * the working copy onto the original, and SavePackages rebuilds the original's package list for
 * the final type. A timer polls the package editor and, on the UI thread, flushes its edits and
 * refreshes the preview.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LANROTOR.Dialogs;
using System.ComponentModel;
using RENVATRA.Controls;
using LANROTOR.Data;
using RENVATRA.Data;
using LANROTOR.Data.Packages;

#endregion

namespace LANROTOR.Controls.Editors
{
	/// -----------------------------------------------------------------------
	/// <summary>
	/// Presents all editing options for an object that implements the
	/// ILiturgyElement interface
	/// </summary>
	/// -----------------------------------------------------------------------
	public partial class LiturgyElementEditor : EditorBase
	{
		#region Declarations

		/// <summary>
		/// Content given to the first content name of a newly created template package when a
		/// template-using element has no template yet.
		/// </summary>
		public const string EmptyTemplatePackage = "<Paragraph><Span><Run>#content#</Run></Span></Paragraph>";
		/// <summary>
		/// Registered in the static constructor. Setting it through SetValue or a binding skips the
		/// layout code in the ShowEditor setter, which runs only through the CLR property.
		/// </summary>
		public static readonly DependencyProperty ShowEditorProperty;

		/// <summary>
		/// Captured when the LiturgyElement property is set. AddCollectPackage passes its Module to
		/// the collect dialog.
		/// </summary>
		private ILiturgyElementOwner owner;

		/// <summary>
		/// Working copy created in DisplayValue; every handler edits this one, and
		/// originalLiturgyElement changes only inside _ApplyEdits.
		/// </summary>
		private ILiturgyElement liturgyElement;
		private ILiturgyElement originalLiturgyElement;

		/// <summary>
		/// Data of the common element picked in the tree. When the type is CommonElement, its Type
		/// decides the flags in ApplySelectedType.
		/// </summary>
		private LiturgyElement selectedCommonElement;
		/// <summary>
		/// Last package given to ShowPackage; the stanza dialog reads and writes its
		/// SelectedStanzas.
		/// </summary>
		private LiturgyElementPackage selectedLEP;
		private StaticPackage selectedStaticPackage;
		private HymnPackageLink selectedHymnPackage;

		/// <summary>
		/// Set while DisplayValue selects the type combo, so comboType_SelectionChanged neither
		/// flushes nor clears the editor; DisplayValue calls ApplySelectedType itself afterwards.
		/// </summary>
		private bool duringInit;
		private bool forCommonElement;
		/// <summary>
		/// Static package holding the template for Proper, Reading and Collect types. It is created
		/// on demand and removed in SavePackages once the type no longer uses a template.
		/// </summary>
		private StaticPackage templatePackage;

		/// <summary>
		/// Choices for the lectionary field: the first list is used for Reading, the second for
		/// Proper. The saved ProperName is taken from the combo's Text.
		/// </summary>
		private static readonly string[] ReadingPropers = { "Psalm", "Old Testament", "Epistle", "Gospel", "All Readings" };
		private static readonly string[] ProperPropers = { "Introit", "Collect", "Gradual", "Verse", "Proper Preface", "Proper Preface (Jacobean)", "Prayer of Thanksgiving", "Tract", "All Propers" };

		/// <summary>
		/// All these flags are recomputed on every call of ApplySelectedType.
		/// </summary>
		private bool isRubric;
		private bool isHeading;
		private bool isInvisible;
		private bool isProper;
		private bool isReading;
		private bool isCollect;
		private bool isHymn;
		private bool isCommonElement;
		private bool isDefault;
		private bool isSharedRole;
		private bool isCaption;
		private bool expectsContent;
		private bool usesTemplate;
		private bool showPreview;
		private bool showEditor;

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a pool thread, so its handler marshals work
		/// through the Dispatcher.
		/// </summary>
		private System.Timers.Timer timerObserve;

		#endregion

		#region Constructors

		static LiturgyElementEditor()
		{
			ShowEditorProperty =
				DependencyProperty.Register("ShowEditor",
				typeof(bool), typeof(LiturgyElementEditor));
		}

		public LiturgyElementEditor()
		{
			IsEnabled = false;
			InitializeComponent();

			// Typing in the page box is filtered. SaveStaticPackageProperties still stores null
			// when the text is not an int.
			textPage.PreviewTextInput += new TextCompositionEventHandler(RENVATRA.Controls.Utilities.TextBoxUtilities.PreviewTextInput_CoerceNumerical);
			textPage.PreviewKeyDown += new KeyEventHandler(RENVATRA.Controls.Utilities.TextBoxUtilities.PreviewKeyDown_ProhibitSpaces);

			// Default list of types until AllowedElementTypes replaces it.
			comboType.ItemsSource = LiturgyEditor.DefaultAllowedTypes;

			//watch for changes in PackageEditor
			timerObserve = new System.Timers.Timer();
			// Polls every 800 ms. Start in the constructor and again on Loaded only enables the
			// timer, and Unloaded stops it while the control is out of the tree.
			timerObserve.Interval = 800;
			timerObserve.Elapsed += new System.Timers.ElapsedEventHandler(this.timerObserve_Elapsed);
			timerObserve.Start();
			Loaded += (s, e) => timerObserve.Start();
			Unloaded += (s, e) => timerObserve.Stop();
		}



		#endregion

		#region Public Methods & Properties

		/// <summary>
		/// The setter reapplies the type only on a real change, because the flag changes what
		/// ApplySelectedType and ListPackages show.
		/// </summary>
		public bool ForCommonElement
		{
			get { return forCommonElement; }
			set
			{
				if (forCommonElement != value)
				{
					forCommonElement = value;
					ApplySelectedType();
				}
			}
		}

		/// <summary>
		/// The getter casts the combo's ItemsSource, so it holds only while the source is a
		/// LiturgyElementType array. A null value throws at once.
		/// </summary>
		[Browsable(false)]
		public LiturgyElementType[] AllowedElementTypes
		{
			get { return (LiturgyElementType[])comboType.ItemsSource; }
			set
			{
				if (value == null)
					throw new NullReferenceException();
				comboType.ItemsSource = value;
			}
		}

		/// <summary>
		/// Hidden, not Collapsed, so the tab keeps its layout space when the option is off.
		/// </summary>
		public bool ShowAdvancedOptions
		{
			get { return tabAdvanced.Visibility == Visibility.Visible; }
			set
			{
				if (value) tabAdvanced.Visibility = Visibility.Visible;
				else tabAdvanced.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Reflects only the package editor, not changes to name, type or other fields.
		/// </summary>
		public override bool HasChanges { get { return editor.HasChanges; } }

		/// <summary>
		/// Setting Value directly would leave owner as it was; this setter keeps both together.
		/// </summary>
		public ILiturgyElement LiturgyElement
		{
			get { return Value as ILiturgyElement; }
			set
			{
				Value = value;
				owner = value == null ? null : value.Owner;
			}
		}

		/// <summary>
		/// Every package gathered while editing, of all kinds, so switching type and back does not
		/// lose them. ListPackages and SavePackages filter it by the current type.
		/// </summary>
		private List<LiturgyElementPackage> packages = new List<LiturgyElementPackage>();

		#endregion

		#region IControlEditor Implementation

		public string NameOfElement
		{
			get { return textName.Text; }
			set { textName.Text = value; }
		}

		/// <summary>
		/// The order matters: the package editor is flushed and the shared role, proper name and
		/// seasons go into the working copy before CopyValues copies it onto the original. Packages
		/// are saved last, because SavePackages overwrites the original's package list and
		/// template. Nothing happens when no element is displayed.
		/// </summary>
		protected override void _ApplyEdits(bool duringDisplayValue)
		{
			if (originalLiturgyElement != null)
			{
				editor.ApplyEdits();

				liturgyElement.SharedRole = comboSharedRole.SelectedItem as SharedRole;
				liturgyElement.ProperName = comboLectionaryField.Text;
				this.SaveSeasons();

				LANROTOR.Data.LiturgyElement.CopyValues(liturgyElement, originalLiturgyElement, false);
				SaveStaticPackageProperties();
				SavePackages();
			}
		}

		/// <summary>
		/// Checks run in order (type, name, common element, shared role), and only the first
		/// failure is flashed. For the shared role, index 0 is rejected as well as -1.
		/// </summary>
		protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
		{
			if (originalLiturgyElement != null)
			{
				if (!(comboType.SelectedItem is LiturgyElementType))
				{
					Flash = "You must select a type for this element";
					FlashControl(comboType);
					e.Cancel = true;
				}
				else if (textName.Text.Length == 0)
				{
					Flash = "Please enter a name for this element";
					FlashControl(textName);
					e.Cancel = true;
				}
				else if (isCommonElement && selectedCommonElement == null)
				{
					Flash = "Please choose a Common Element.";
					FlashControl(treeCommonElements);
					e.Cancel = true;
				}
				else if (isSharedRole && comboSharedRole.SelectedIndex <= 0)
				{
					Flash = "Please choose a Shared Role.";
					FlashControl(comboSharedRole);
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Builds the working copy from the original. It is attached to the original's Record so
		/// that packages created later can attach to the same record.
		/// </summary>
		protected override void DisplayValue()
		{
			originalLiturgyElement = Value as ILiturgyElement;
			liturgyElement = new LiturgyElement();
			if (originalLiturgyElement != null)
			{
				LANROTOR.Data.LiturgyElement.CopyValues
					(originalLiturgyElement, liturgyElement, false);
				((IAttachableObject)liturgyElement).Attach(((IAttachableObject)originalLiturgyElement).Record);

				packages.Clear();
				foreach (LiturgyElementPackage package in originalLiturgyElement.SuggestedPackages)
					packages.Add(package);

				// The effective template is stored on the working copy, but templatePackage is
				// kept only when it is a StaticPackage; otherwise it is null and a new one may be
				// created.
				LiturgyElementPackage template = liturgyElement.TemplatePackage = originalLiturgyElement.ActualTemplatePackage;
				templatePackage = template == null ? null : template.Package as StaticPackage;
				liturgyElement.SelectedPackageIndex = originalLiturgyElement.SelectedPackageIndex;

				// Suppresses the selection handler so the editor is not flushed or cleared during
				// loading; the explicit ApplySelectedType call that follows does the type work.
				this.duringInit = true;
				comboType.SelectedItem = liturgyElement.Type;
				this.duringInit = false;
				this.ApplySelectedType(liturgyElement.Type);

				textName.SetText(liturgyElement.Name);
				checkHideCaption.IsChecked = liturgyElement.HideCaption;
				checkOverrideDefaultSubcaption.IsChecked = liturgyElement.OverrideDefaultSubcaption;
				textSubcaption.SetText(liturgyElement.CustomSubcaption);
				// The shared role list is filled before the role is selected, so the selection can
				// match an item.
				comboSharedRole.ItemsSource = Globals.SystemModule.SharedRoles.ToArray();
				comboSharedRole.SelectedItem = liturgyElement.SharedRole;
				comboLectionaryField.Text = liturgyElement.ProperName;

				// The tree is built before the original's common element is selected. That
				// selection may raise treeCommonElements_AfterSelect, which fills
				// selectedCommonElement only while the tree is visible.
				this.ListCommonElements();
				treeCommonElements.SelectedValue = originalLiturgyElement.CommonElement;

				this.ListSeasons();
				checkSilentRemoval.IsChecked = liturgyElement.SilentRemoval;
			}
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			textName.Focus();
		}

		/// <summary>
		/// When shown, the editor column is Auto-sized (new GridLength() is Auto) with a 240
		/// minimum and a 16-pixel splitter. When hidden, both are zero width and the control's
		/// MinWidth follows the table column's current width.
		/// </summary>
		public bool ShowEditor
		{
			get { return (bool)GetValue(ShowEditorProperty); }
			set
			{
				SetValue(ShowEditorProperty, value);
				if (value)
				{
					columnSplitter.Width = new GridLength(16);
					MinWidth = 600;
					columnEditor.MinWidth = 240;
					columnEditor.Width = new GridLength();
				}
				else
				{
					columnSplitter.Width = new GridLength(0);
					MinWidth = columnTable.ActualWidth;
					columnEditor.MinWidth = 0;
					columnEditor.Width = new GridLength(0);
				}
			}
		}



		#endregion

		#region Operational Code

		/// <summary>
		/// A user type change first flushes the editor and detaches its package, so that package's
		/// pending edits are not lost and are not shown under the new type.
		/// </summary>
		private void comboType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (duringInit) return;
			editor.ApplyEdits();
			editor.Package = null;
			this.ApplySelectedType();
			this.ResetPreview();
		}

		private void ApplySelectedType()
		{
			object obj = comboType.SelectedItem;
			if (obj is LiturgyElementType)
				this.ApplySelectedType((LiturgyElementType)obj);
		}

		/// <summary>
		/// The chosen type is stored on the working copy, but for a CommonElement with a selection
		/// the flags follow the common element's own type. Example: CommonElement whose data is a
		/// Hymn gives isCommonElement and isHymn true; showPreview is true unless forCommonElement
		/// is set, and showEditor stays false.
		/// </summary>
		private void ApplySelectedType(LiturgyElementType type)
		{
			liturgyElement.Type = type;

			isCommonElement = type == LiturgyElementTypes.CommonElement;
			if (isCommonElement)
			{
				liturgyElement.CommonElement = treeCommonElements.SelectedValue as CommonElement;
			}
			else liturgyElement.CommonElement = null;

			if (isCommonElement && selectedCommonElement != null)
				type = selectedCommonElement.Type;
			isRubric = type == LiturgyElementTypes.Rubric;
			// A rubric also counts as a heading.
			isHeading = type == LiturgyElementTypes.Heading || type == LiturgyElementTypes.Rubric;
			isInvisible = type.IsInvisible;
			isProper = type == LiturgyElementTypes.Proper;
			isReading = type == LiturgyElementTypes.Reading;
			isCollect = type == LiturgyElementTypes.Collect;
			isHymn = type == LiturgyElementTypes.Hymn;
			isDefault = type == LiturgyElementTypes.Default;
			isSharedRole = type == LiturgyElementTypes.SharedRole;
			isCaption = type == LiturgyElementTypes.Caption;
			expectsContent = type.ExpectsContent;

			if (isRubric)
			{
				labelName.Content = "Rubric text:";
				textName.Height = 120;
				textName.TextWrapping = TextWrapping.Wrap;
			}
			else
			{
				labelName.Content = "Caption:";
				textName.ClearValue(FrameworkElement.HeightProperty);
				textName.TextWrapping = TextWrapping.NoWrap;
			}

			if (isRubric || isHeading || isInvisible)
				checkOverrideDefaultSubcaption.Visibility = Visibility.Hidden;
			else checkOverrideDefaultSubcaption.Visibility = Visibility.Visible;

			// Collapsed removes the checkbox from layout; the other optional controls use Hidden
			// and keep their space.
			checkHideCaption.Visibility =
				(expectsContent && !isCommonElement) ? Visibility.Visible : Visibility.Collapsed;

			if ((isProper || isReading) && !isCommonElement)
			{
				comboLectionaryField.ItemsSource = isReading ? ReadingPropers : ProperPropers;
				labelLectionaryField.Visibility = Visibility.Visible;
				comboLectionaryField.Visibility = Visibility.Visible;
			}
			else
			{
				labelLectionaryField.Visibility = Visibility.Hidden;
				comboLectionaryField.Visibility = Visibility.Hidden;
			}

			this.labelCommonElement.Visibility = this.isCommonElement ? Visibility.Visible : Visibility.Collapsed;
			this.treeCommonElements.Visibility = this.isCommonElement ? Visibility.Visible : Visibility.Collapsed;

			this.groupStaticPackage.Visibility = isDefault && !isCommonElement ? Visibility.Visible : Visibility.Collapsed;
			// The page panel is also hidden when editing on behalf of a common element.
			this.panelPage.Visibility = isDefault && !isCommonElement && !forCommonElement ? Visibility.Visible : Visibility.Collapsed;

			if (expectsContent && !isCommonElement)
			{
				this.labelSharedRole.Visibility = Visibility.Visible;
				this.comboSharedRole.Visibility = Visibility.Visible;
			}
			else
			{
				this.labelSharedRole.Visibility = Visibility.Hidden;
				this.comboSharedRole.Visibility = Visibility.Hidden;
			}

			// Layout modes: a Collect that is not a common element uses a template, so it gets the
			// editor and preview split equally. A Default-typed common element gets only the
			// preview. A plain Hymn gets only the preview. Any other case hides the content grid.
			usesTemplate = isProper || isReading || isCollect;
			showPreview = (isCollect || isHymn || isReading) && !this.forCommonElement;
			showEditor = false;
			if (isDefault || usesTemplate)
			{
				if (isCommonElement) showPreview = true;
				else showEditor = true;
			}
			if (showEditor)
			{
				this.gridContent.Visibility = Visibility.Visible;
				this.expander.Visibility = Visibility.Visible;
				this.expander.IsExpanded = true;
				this.rowEditor.Width = new GridLength(1, GridUnitType.Star);
				this.rowViewer.Width = new GridLength(1, GridUnitType.Star);
			}
			else if (showPreview)
			{
				this.gridContent.Visibility = Visibility.Visible;
				this.expander.Visibility = Visibility.Hidden;
				this.expander.IsExpanded = true;
				this.rowEditor.Width = new GridLength(0);
				this.rowViewer.Width = new GridLength(1, GridUnitType.Star);
			}
			else this.gridContent.Visibility = Visibility.Hidden;

			// Packages are listed before the template step, so for Default the editor holds the
			// shown static package; for template types, editor.Package is then replaced by the
			// template.
			this.ListPackages();

			if (usesTemplate && showEditor)
			{
				if (templatePackage == null)
				{
					// A missing template is created with the empty template content in its first
					// content name. It is attached to the working copy's record only when that
					// copy is attached.
					templatePackage = StaticPackage.Create();
					templatePackage.Name = "Template";
					templatePackage.SetContent(templatePackage.QueryContentNames()[0], EmptyTemplatePackage);
					if (((IAttachableObject)liturgyElement).IsAttached)
						templatePackage.Attach(((IAttachableObject)liturgyElement).Record);
					liturgyElement.TemplatePackage = new LiturgyElementPackage(templatePackage);
				}
				editor.Package = templatePackage;
			}

			// Default packages are renamed to match the element name after every type application.
			this.ConformPackageNameToElementName();
		}

		/// <summary>
		/// For Default, one package is kept: the first StaticPackage or StaticPackageLink, or a new
		/// static package if there is none. For the collect, hymn and reading types, only packages
		/// of the matching kind are listed. Any other case hides the list.
		/// </summary>
		private void ListPackages()
		{
			LiturgyElementPackage package;
			bool showCollects = this.isCollect && !this.isCommonElement && !this.forCommonElement;
			bool showHymns = this.isHymn && !this.isCommonElement && !this.forCommonElement;
			bool showReadings = this.isReading && !this.isCommonElement && !this.forCommonElement;
			bool showStaticPackages = this.isDefault && !this.isCommonElement;

			liturgyElement.SuggestedPackages.Clear();

			if (showCollects)
			{
				this.labelPackages.Content = "Suggested collects:";
				this.treePackages.AllowLabelEdit = false;
				this.btnNew.Content = "Add";
				this.btnDelete.Content = "Remove";
				this.panelPackages.Visibility = Visibility.Visible;
			}
			else if (showStaticPackages)
			{
				this.panelPackages.Visibility = Visibility.Hidden;

				for (int i = 0; i < packages.Count; i++)
				{
					package = packages[i];
					if (package.Package is StaticPackage || package.Package is StaticPackageLink)
					{
						liturgyElement.SuggestedPackages.Add(package);
						break;
					}
				}

				if (liturgyElement.SuggestedPackages.Count == 0)
					this.AddStaticPackage();

				liturgyElement.SelectedPackageIndex = 0;
				// ShowPackage may return a new wrapper around a cloned content package for a link,
				// so the shared list slot and the suggested list both take the returned one.
				LiturgyElementPackage shown = this.ShowPackage(liturgyElement.SuggestedPackages[0]);
				int shownIndex = packages.IndexOf(liturgyElement.SuggestedPackages[0]);
				if (shownIndex >= 0) packages[shownIndex] = shown;
				liturgyElement.SuggestedPackages.Clear();
				liturgyElement.SuggestedPackages.Add(shown);
				return;
			}
			else if (showHymns)
			{
				this.labelPackages.Content = "Suggested hymns:";
				this.treePackages.AllowLabelEdit = false;
				this.btnNew.Content = "Add";
				this.btnDelete.Content = "Remove";
				this.panelPackages.Visibility = Visibility.Visible;
			}
			else if (showReadings)
			{
				this.labelPackages.Content = "Suggested readings:";
				this.treePackages.AllowLabelEdit = false;
				this.btnNew.Content = "Add";
				this.btnDelete.Content = "Remove";
				this.panelPackages.Visibility = Visibility.Visible;
			}
			else
			{
				this.panelPackages.Visibility = Visibility.Hidden;
				return;
			}

			// Only one show flag can be true here, so each check keeps just that kind of package.
			ITreeNodeCollection nodes = new TreeNodeCollection();
			this.liturgyElement.SuggestedPackages.Clear();
			for (int i = 0; i < packages.Count; i++)
			{
				package = packages[i];
				if (showHymns && !(package.Package is HymnPackageLink))
					continue;
				if (showCollects && !(package.Package is CollectPackageLink))
					continue;
				if (showReadings && !(package.Package is ReadingPackage))
					continue;
				this.liturgyElement.SuggestedPackages.Add(package);
				ITreeNode node = new TreeNode(package);
				nodes.Add(node);
			}

			ITreeNode selectedNode = null;
			// An out-of-range saved index falls back to 0 when there are packages. Example: index
			// 3 with two hymns, or index -1 with any, selects the first node and stores 0.
			int selectedPackageIndex = this.liturgyElement.SelectedPackageIndex;
			if (selectedPackageIndex >= 0 && selectedPackageIndex < nodes.Count)
				selectedNode = nodes[selectedPackageIndex];
			else if (nodes.Count > 0)
			{
				this.liturgyElement.SelectedPackageIndex = 0;
				selectedNode = nodes[0];
			}
			this.treePackages.SetNodes(nodes, selectedNode);
		}

		/// <summary>
		/// Adds one checkbox node per season, checked when that season is in SeasonsToHide, using
		/// Equals to compare.
		/// </summary>
		private void ListSeasons()
		{
			ITreeNodeCollection nodes = new TreeNodeCollection();
			Season[] seasons = Season.GetSeasons(false);
			Season[] hidden = this.liturgyElement.SeasonsToHide;
			for (int i = 0; i < seasons.Length; i++)
			{
				Season season = seasons[i];
				ITreeNode node = new TreeNode(season);
				node.ShowCheckBox = true;
				node.IsChecked = false;
				for (int j = 0; j < hidden.Length; j++)
				{
					if (hidden[j].Equals(season))
					{
						node.IsChecked = true;
						break;
					}
				}
				nodes.Add(node);
			}
			this.treeSeasons.Nodes = nodes;
		}

		/// <summary>
		/// The owner's module contributes its own common elements only if it is not the
		/// SystemModule and has a CommonElements table. If it adds nothing, the system elements are
		/// shown flat. Otherwise both sets sit under two non-selectable roots: System and the
		/// module's name.
		/// </summary>
		private void ListCommonElements()
		{
			ITreeNode module = null;
			ILiturgyElementOwner owner = liturgyElement == null ? null : liturgyElement.Owner;
			IModule iModule = owner == null ? null : owner.Module;
			if (iModule != null && !(iModule is SystemModule) && iModule.ContainsTable<CommonElements>())
			{
				CommonElements commonElements = iModule.GetTable<CommonElements>();
				module = new TreeNode(iModule.Name);
				module.IsSelectable = false;
				module.Nodes = commonElements.ToNodes(false, false);
			}
			ITreeNodeCollection systemNodes = Globals.SystemModule.CommonElements.ToNodes(false, false);
			if (module == null || module.Nodes.Count == 0)
			{
				this.treeCommonElements.Nodes = systemNodes;
			}
			else
			{
				ITreeNode system1 = new TreeNode("System");
				system1.IsSelectable = false;
				system1.Nodes = systemNodes;
				ITreeNodeCollection nodes = new TreeNodeCollection();
				nodes.Add(system1);
				nodes.Add(module);
				this.treeCommonElements.Nodes = nodes;
			}
		}

		/// <summary>
		/// The node's Tag is replaced by what ShowPackage returns, so a link resolved into a cloned
		/// package stays on that node and becomes the working copy's SelectedPackage.
		/// </summary>
		private void treePackages_AfterSelect(object sender, ITreeNodeChangedEventArgs e)
		{
			ITreeNode node = treePackages.SelectedNode;
			if (node == null)
				this.ShowPackage(null);
			else
			{
				LiturgyElementPackage lep = (node.Tag as LiturgyElementPackage);
				node.Tag = this.liturgyElement.SelectedPackage = this.ShowPackage(lep);
			}
			this.ResetPreview();
		}

		/// <summary>
		/// A StaticPackage goes to the editor as it is. A StaticPackageLink is resolved to its
		/// content package, cloned and attached to the owner, and the clone is returned in a new
		/// wrapper. An unresolvable link clears the editor and viewer. Other packages, and any
		/// package of a common element, only refresh the preview.
		/// </summary>
		private LiturgyElementPackage ShowPackage(LiturgyElementPackage lep)
		{
			selectedLEP = lep;
			IPackage package = selectedLEP == null ? null : selectedLEP.Package;
			if (package is StaticPackage && !this.isCommonElement)
				editor.Package = package;
			else if (package is StaticPackageLink && !this.isCommonElement)
			{
				package = package.ToContentPackage();
				if (package != null)
				{
					package = package.Clone();
					package.Attach(liturgyElement.Owner);
					lep = new LiturgyElementPackage(package);
					editor.Package = package;
				}
				else
				{
					editor.Package = null;
					this.viewer.Clear();
				}
			}
			else this.ResetPreview();

			// Field values are saved to the previous static package before selectedStaticPackage
			// changes; swapping these steps would write them onto the new package.
			this.SaveStaticPackageProperties();
			selectedStaticPackage = package as StaticPackage;
			this.DisplayStaticPackageProperties();

			selectedHymnPackage = package as HymnPackageLink;
			this.btnChooseStanzas.Visibility = selectedHymnPackage == null ? Visibility.Collapsed : Visibility.Visible;

			return lep;
		}

		/// <summary>
		/// The preview is rebuilt from the working copy only while the expander is open.
		/// </summary>
		private void ResetPreview()
		{
			if (expander.IsExpanded)
				viewer.LoadXdmlPackage(liturgyElement.ToXamlPackage());
		}

		/// <summary>
		/// Writes the side fields back to the selected static package. Text that does not parse as
		/// an int, including empty text, stores a null page number.
		/// </summary>
		private void SaveStaticPackageProperties()
		{
			if (selectedStaticPackage == null) return;
			int pageNumber;
			if (int.TryParse(textPage.Text, out pageNumber))
				selectedStaticPackage.PageNumber = pageNumber;
			else selectedStaticPackage.PageNumber = null;
			selectedStaticPackage.RelatedScripture = Globals.PreLoadStrings(textScripture.Text);
			selectedStaticPackage.RelatedTopics = Globals.PreLoadStrings(textTopics.Text);
			selectedStaticPackage.Key = (KeySignature)comboKey.SelectedItem;
			selectedStaticPackage.Tune = (Tune)comboTune.SelectedItem;
		}

		/// <summary>
		/// With no static package, the group is disabled and cleared. Otherwise a null page number
		/// shows as empty text, because Nullable ToString returns "" when there is no value.
		/// </summary>
		private void DisplayStaticPackageProperties()
		{
			if (selectedStaticPackage == null)
			{
				groupStaticPackage.IsEnabled = false;
				textPage.SetText("");
				textScripture.SetText("");
				textTopics.SetText("");
				comboKey.SelectedIndex = -1;
				comboTune.SelectedIndex = -1;
			}
			else
			{
				groupStaticPackage.IsEnabled = true;
				textPage.SetText(selectedStaticPackage.PageNumber.ToString());
				textScripture.SetText(Globals.PreSaveStrings(selectedStaticPackage.RelatedScripture));
				textTopics.SetText(Globals.PreSaveStrings(selectedStaticPackage.RelatedTopics));
				comboKey.ItemsSource = Enum.GetValues(typeof(KeySignature));
				comboKey.SelectedItem = selectedStaticPackage.Key;
				comboTune.ItemsSource = Globals.SystemModule.Tunes.ToArray();
				comboTune.SelectedItem = selectedStaticPackage.Tune;
			}
		}

		#endregion

		#region Common Element Methods

		/// <summary>
		/// Ignored while the tree is hidden. The name follows the chosen element only when it is
		/// empty, or when it still equals the previous element's name. Example: with Gloria
		/// selected and the name still Gloria, choosing Kyrie renames it to Kyrie, but a name of My
		/// Gloria is kept.
		/// </summary>
		void treeCommonElements_AfterSelect(object sender, ITreeNodeChangedEventArgs e)
		{
			if (treeCommonElements == null) return;
			if (treeCommonElements.Visibility != Visibility.Visible) return;
			CommonElement commonElement = treeCommonElements.SelectedValue as CommonElement;
			liturgyElement.CommonElement = commonElement;
			if (selectedCommonElement == null)
			{
				if (textName.Text.Length == 0)
					textName.Text = commonElement == null ? "" : commonElement.data.Name;
			}
			else if (textName.Text.Equals(selectedCommonElement.Name))
			{
				textName.Text = commonElement == null ? "" : commonElement.data.Name;
			}

			//type
			selectedCommonElement = commonElement == null ? null : commonElement.data;
			// The common element's own template becomes the current one before the type is
			// reapplied, so ApplySelectedType does not create a new template.
			LiturgyElementPackage lep = selectedCommonElement == null ? null : selectedCommonElement.TemplatePackage;
			templatePackage = lep == null ? null : lep.Package as StaticPackage;

			this.ApplySelectedType();

			//package
			if (selectedCommonElement != null && !usesTemplate)
			{
				if (selectedCommonElement == null)
					ShowPackage(null);
				else selectedCommonElement.SelectedPackage = ShowPackage(selectedCommonElement.SelectedPackage);
			}
		}
		#endregion

		private void textPage_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		/// <summary>
		/// Branches on the combo's type rather than the flags, so a CommonElement type adds
		/// nothing. A cancelled dialog returns null, and no node is added.
		/// </summary>
		private void btnNew_Click(object sender, RoutedEventArgs e)
		{
			ITreeNode node = null;
			LiturgyElementType type = (LiturgyElementType)comboType.SelectedItem;
			if (type == LiturgyElementTypes.Default)
				node = AddStaticPackage();
			else if (type == LiturgyElementTypes.Hymn)
				node = AddHymnPackage();
			else if (type == LiturgyElementTypes.Collect)
				node = AddCollectPackage();
			else if (type == LiturgyElementTypes.Reading)
				node = AddReadingPackage();
			if (node != null)
			{
				treePackages.Nodes.Add(node);
				treePackages.SelectedNode = node;
				if (isDefault)
					treePackages.BeginEdit();
			}
		}

		/// <summary>
		/// Names the new package after the element, appending a counter until no tree node has that
		/// text. Example: with nodes Opening and Opening 1, the name becomes Opening 2. It is added
		/// to both the shared list and the suggested list.
		/// </summary>
		private ITreeNode AddStaticPackage()
		{
			StaticPackage package = StaticPackage.Create();
			if (((IAttachableObject)liturgyElement).IsAttached)
				package.Attach(((IAttachableObject)liturgyElement).Record);

			string name = textName.Text;
			package.Name = name;
			int i = 0;
			bool repeat;
			do
			{
				repeat = false;
				foreach (ITreeNode node in treePackages.Nodes)
				{
					if (node.Text.Equals(package.Name))
					{
						repeat = true;
						break;
					}
				}
				if (repeat)
					package.Name = name + " " + ++i;
			} while (repeat);

			LiturgyElementPackage lep = new LiturgyElementPackage(package);
			packages.Add(lep);
			liturgyElement.SuggestedPackages.Add(lep);
			return new TreeNode(lep);
		}

		/// <summary>
		/// ShowDialog returns a nullable bool, and only true adds the hymn link.
		/// </summary>
		private ITreeNode AddHymnPackage()
		{
			ChooseHymnDialog dialog = new ChooseHymnDialog();
			dialog.Owner = Window.GetWindow(this);
			if (dialog.ShowDialog().Value)
			{
				HymnPackageLink package = new HymnPackageLink(dialog.SelectedHymn);
				LiturgyElementPackage lep = new LiturgyElementPackage(package);
				packages.Add(lep);
				liturgyElement.SuggestedPackages.Add(lep);
				return new TreeNode(lep);
			}
			else return null;
		}

		private ITreeNode AddCollectPackage()
		{
			// The collect dialog receives the owner's module, or null when there is no owner.
			ChooseCollectDialog dialog = new ChooseCollectDialog(owner==null?null:owner.Module);
			dialog.Owner = Window.GetWindow(this);
			if (dialog.ShowDialog().Value)
			{
				CollectPackageLink package = new CollectPackageLink(dialog.SelectedCollect);
				LiturgyElementPackage lep = new LiturgyElementPackage(package);
				packages.Add(lep);
				liturgyElement.SuggestedPackages.Add(lep);
				return new TreeNode(lep);
			}
			else return null;
		}

		private ITreeNode AddReadingPackage()
		{
			ChooseReadingDialog dialog = new ChooseReadingDialog();
			dialog.Owner = Window.GetWindow(this);
			if (dialog.ShowDialog().Value)
			{
				// The reading package is named after the pericope's formatted passage, so the tree
				// shows the passage.
				ReadingPackage package = new ReadingPackage();
				package.Pericope = dialog.Pericope;
				package.WasSuppliedByService = true;
				package.Name = package.Pericope.WellFormatedPassage;
				LiturgyElementPackage lep = new LiturgyElementPackage(package);
				packages.Add(lep);
				liturgyElement.SuggestedPackages.Add(lep);
				return new TreeNode(lep);
			}
			else return null;
		}

		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			ITreeNode node = treePackages.SelectedNode;
			if (node == null) return;
			treePackages.DeleteNode();
			this.ValidateControl();
		}

		/// <summary>
		/// Respects a cancel already set by another handler. Removing a static package asks for
		/// confirmation and then calls DeleteValues on it; other kinds are only dropped from the
		/// two lists.
		/// </summary>
		private void treePackages_BeforeDelete(object sender, TreeView4CancelEventArgs e)
		{
			if (e.Cancel) return;
			if (e.Node == null) return;
			LiturgyElementPackage lep = e.Node == null ? null : e.Node.Tag as LiturgyElementPackage;
			IPackage package = lep == null ? null : lep.Package;
			if (package is StaticPackage)
			{
				if (MessageBox.Show(
					"The object \"" + package.Name + "\" will be deleted permanently.",
					"LANROTOR Editor", MessageBoxButton.OKCancel,
					MessageBoxImage.Asterisk) != MessageBoxResult.OK)
				{
					e.Cancel = true;
					return;
				}
				else ((StaticPackage)package).DeleteValues();
			}
			packages.Remove(lep);
			liturgyElement.SuggestedPackages.Remove(lep);
		}

		/// <summary>
		/// The dialog gets the hymn's stanzas and the current selection; the choice is stored on
		/// the selected wrapper only when the dialog returns true.
		/// </summary>
		private void btnChooseStanzas_Click(object sender, RoutedEventArgs e)
		{
			if (this.selectedHymnPackage == null) return;
			ChooseStanzasDialog dialog = new ChooseStanzasDialog(this.selectedHymnPackage.HymnPackage.Stanzas);
			dialog.Owner = Window.GetWindow(this);
			dialog.SelectedStanzas = this.selectedLEP.SelectedStanzas;
			if (dialog.ShowDialog().Value)
			{
				this.selectedLEP.SelectedStanzas = dialog.SelectedStanzas;
				this.ResetPreview();
			}
		}

		private void editor_SelectedContentNameChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// For Default, the original keeps only the first suggested package, at index 0, or index
		/// -1 when there is none.
		/// </summary>
		private void SavePackages()
		{
			int selectedPackageIndex = -1;

			if (this.isDefault)
			{
				// we don't allow multiple packages for defaults
				this.originalLiturgyElement.SuggestedPackages.Clear();
				if (this.liturgyElement.SuggestedPackages.Count > 0)
				{
					this.originalLiturgyElement.SuggestedPackages.Add(this.liturgyElement.SuggestedPackages[0]);
					selectedPackageIndex = 0;
				}
			}
			else
			{
				// Otherwise the original's list is rebuilt from the shared list for the final
				// type. Static packages left over from an earlier Default type have DeleteValues
				// called and are dropped. Example: HymnA, a static package and HymnB, with HymnB
				// selected and type Hymn, give [HymnA, HymnB] and index 1.
				ITreeNode node2 = treePackages.SelectedNode;
				LiturgyElementPackage selectedLEP = node2 == null ? null : node2.Tag as LiturgyElementPackage;

				this.originalLiturgyElement.SuggestedPackages.Clear();
				for (int i = 0; i < this.packages.Count; i++)
				{
					LiturgyElementPackage lep = this.packages[i];
					if (lep.Package is HymnPackageLink && !isHymn) continue;
					if (lep.Package is CollectPackageLink && !isCollect) continue;
					if (lep.Package is ReadingPackage && !isReading) continue;
					StaticPackage sp = lep.Package as StaticPackage;
					if (sp != null)
					{
						sp.DeleteValues();
						continue;
					}

					this.originalLiturgyElement.SuggestedPackages.Add(lep);
					if (selectedLEP == lep)
						selectedPackageIndex = this.originalLiturgyElement.SuggestedPackages.Count - 1;
				}

			}
			this.originalLiturgyElement.SelectedPackageIndex = selectedPackageIndex;

			// A template is kept only for template types. Otherwise it has DeleteValues called
			// unless it is the selected common element's own template, and both references are
			// cleared.
			if (this.usesTemplate)
				this.originalLiturgyElement.TemplatePackage = new LiturgyElementPackage(this.templatePackage);
			else
			{
				if (this.templatePackage != null)
				{
					LiturgyElementPackage shared = this.selectedCommonElement == null ? null : this.selectedCommonElement.TemplatePackage;
					if (shared == null || shared.Package != this.templatePackage)
						this.templatePackage.DeleteValues();
					this.templatePackage = null;
					this.originalLiturgyElement.TemplatePackage = null;
				}
			}
		}

		/// <summary>
		/// The first pass sizes the array and the second fills it with checked seasons in tree
		/// order.
		/// </summary>
		private void SaveSeasons()
		{
			ITreeNodeCollection nodes = this.treeSeasons.Nodes;
			ITreeNode node;
			int length = 0, i;
			for (i = 0; i < nodes.Count; i++)
			{
				node = nodes[i];
				if (node.IsChecked && node.Tag is Season)
					length += 1;
			}
			Season[] seasons = new Season[length];
			length = 0;
			for (i = 0; i < nodes.Count; i++)
			{
				node = nodes[i];
				if (node.IsChecked)
				{
					seasons[length] = (Season)node.Tag;
					length += 1;
				}
			}
			this.liturgyElement.SeasonsToHide = seasons;
		}

		/// <summary>
		/// Runs on a pool thread; the flush and preview refresh run on the UI thread through the
		/// Dispatcher.
		/// </summary>
		private void timerObserve_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (editor.HasChanges)
				this.Dispatcher.InvokeSafe(() =>
				{
					editor.ApplyEdits();
					this.ResetPreview();
				});
		}

		#region LiturgyElement Properties

		/// <summary>
		/// On each keystroke, the working copy's name, the Default static package names and the
		/// preview are kept in step.
		/// </summary>
		private void textName_TextChanged(object sender, TextChangedEventArgs e)
		{
			liturgyElement.Name = textName.Text;
			this.ConformPackageNameToElementName();
			this.ResetPreview();
		}

		private void checkHideCaption_CheckedChanged(object sender, RoutedEventArgs e)
		{
			liturgyElement.HideCaption = checkHideCaption.IsChecked;
			this.ResetPreview();
		}

		/// <summary>
		/// Acts only for Default: every static package in the shared list, both its wrapper Name
		/// and its package Name, gets the element's name.
		/// </summary>
		private void ConformPackageNameToElementName()
		{
			if (this.liturgyElement == null) return;
			if (!this.isDefault) return;
			for (int i = 0; i < this.packages.Count; i++)
			{
				LiturgyElementPackage lep = this.packages[i];
				if (lep != null && lep.Package is StaticPackage)
				{
					lep.Name = textName.Text;
					lep.Package.Name = textName.Text;
				}
			}
		}

		private void textSubcaption_TextChanged(object sender, TextChangedEventArgs e)
		{
			liturgyElement.CustomSubcaption = textSubcaption.Text;
			this.ResetPreview();
		}

		/// <summary>
		/// The subcaption box is shown only while the checkbox is visible and checked; the nullable
		/// IsChecked counts as true only when it equals true.
		/// </summary>
		private void checkOverrideDefaultSubcaption_CheckedChanged(object sender, RoutedEventArgs e)
		{
			Visibility v = checkOverrideDefaultSubcaption.Visibility == Visibility.Visible &&
						  checkOverrideDefaultSubcaption.IsChecked == true
						  ? Visibility.Visible
						  : Visibility.Collapsed;
			this.textSubcaption.Visibility = v;
			this.labelSubcaption.Visibility = v;
			liturgyElement.OverrideDefaultSubcaption = checkOverrideDefaultSubcaption.IsChecked == true;
			this.ResetPreview();
		}

		#endregion

		/// <summary>
		/// Renames only the wrapper. A later name change on a Default element overwrites it through
		/// ConformPackageNameToElementName.
		/// </summary>
		private void treePackages_AfterLabelEdit(object sender, AfterNodeLabelEditEventArgs e)
		{
			if (e.Cancel) return;
			LiturgyElementPackage lep = e.Node == null ? null : e.Node.Tag as LiturgyElementPackage;
			if (lep == null) return;
			lep.Name = e.Label;
		}
	}
}
