/*
 * Keeps a liturgy's tree of elements in the record field "xaml", turning stored XML text into an
 * element collection on load and back into text on save. Recursive helpers walk that tree depth
 * first, each element before its children, for indexing, package lookup, refreshing and cloning.
 * Node property changes from the collection in a field are forwarded through OnSetValue and
 * OnUnsetValue subscriptions, while permission changes and stylesheet changes raise XamlChanged on
 * the record or on its elements. Clone follows the base copy by giving every element its own
 * copies of its static packages.
 */
using System;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using LANROTOR.Data.Packages;
using RENVATRA.Documents;
using System.ComponentModel;

namespace LANROTOR.Data
{
	public abstract class LiturgyRecordBase<ElementT, RecordT, RecordsetT, CollectionT, ModuleT> :
		ModuleRecordBase<RecordT, RecordsetT>,
		ILiturgyElementOwner, IContent, ILiveDocumentNode, IXamlProvider, ICopyrightProvider
			where ElementT : LiturgyElementBase<CollectionT, ElementT>, new()
			where RecordT : ModuleRecordBase<RecordT, RecordsetT>, new()
			where RecordsetT : ModuleRecordsetBase<RecordT, RecordsetT>
			where CollectionT : LiturgyElementCollectionBase<CollectionT, ElementT>, new()
			where ModuleT : ModuleBase
	{
		/// <summary>
		/// Starts as Stylesheet.UIDefault, but the constructor attaches no handlers to it, so only
		/// a stylesheet assigned through the Stylesheet setter raises refreshes from its property
		/// changes.
		/// </summary>
		protected Stylesheet stylesheet = Stylesheet.UIDefault;
		private PermissionCollection permissions;
		private ContentType preferredContentType = ContentType.Text;

		public LiturgyRecordBase()
		{
			this.permissions = new PermissionCollection();
			// Edits inside the permission collection raise this record's XamlChanged through
			// permissions_Changed.
			this.permissions.Changed += new EventHandler(permissions_Changed);
		}

		#region Events

		public event NodePropertyChangedEventHandler NodePropertyChanged;

		#endregion

		#region Public Methods and Properties

		protected override void OnInstantiateNew()
		{
			base.OnInstantiateNew();

			// New records get an empty collection because GetAssociatedRecords,
			// GetUsedContentPackages and the refresh helpers iterate Elements without checking for
			// null.
			this.Elements = new CollectionT();
		}

		public CollectionT Elements
		{
			// The "as" cast yields null when the field is unset or holds some other type.
			get { return this["xaml"] as CollectionT; }
			set { this["xaml"] = value; }
		}

		public string notes
		{
			get
			{
				// Missing or non-string values read as "", and the setter stores "" for null, so
				// this property never returns null.
				object obj = this["notes"];
				if(obj is string)
				{
					return (string)obj;
				}
				else
				{
					return "";
				}
			}
			set
			{
				if(value == null)
				{
					value = "";
				}
				this["notes"] = value;
			}
		}

		public virtual PermissionCollection Permissions
		{
			get
			{
				return this.permissions;
			}
			set
			{
				// Moves the Changed handler from the old collection to the new one, then raises
				// XamlChanged once because the whole collection was replaced rather than edited.
				if (this.permissions != value)
				{
					if (this.permissions != null)
					{
						this.permissions.Changed -= new EventHandler(permissions_Changed);
					}

					this.permissions = value;

					if (this.permissions != null)
					{
						this.permissions.Changed += new EventHandler(permissions_Changed);
					}
					this.OnXamlChanged(EventArgs.Empty);
				}
			}
		}

		public virtual ServiceFormat ServiceFormat
		{
			// Reports TextOnly and discards any assigned value unless a derived type overrides it.
			get { return ServiceFormat.TextOnly; }
			set { }
		}

		public Stylesheet Stylesheet
		{
			get { return this.stylesheet; }
			set
			{
				// Assigning the same instance does nothing; otherwise handlers move to the new
				// stylesheet and every element in the tree gets XamlChanged after the field
				// already holds the new value.
				if (this.stylesheet != value)
				{
					if (this.stylesheet != null)
					{
						this.stylesheet.PropertyChanged -= this.stylesheet_PropertyChanged;
						this.stylesheet.ItemPropertyChanged -= this.stylesheet_ItemPropertyChanged;
					}

					this.stylesheet = value;

					RefreshXamlOfElements(delegate(ElementT e) { return true; });

					if (this.stylesheet != null)
					{
						this.stylesheet.PropertyChanged += this.stylesheet_PropertyChanged;
						this.stylesheet.ItemPropertyChanged += this.stylesheet_ItemPropertyChanged;
					}
				}
			}
		}

		#endregion

		#region Public Overrides

		public override RecordT Clone()
		{
			// Works on the clone's Elements, not this record's, so the copy ends up owning
			// separate static packages.
			RecordT obj = base.Clone();

			LiturgyRecordBase<ElementT, RecordT, RecordsetT, CollectionT, ModuleT> liturgy = obj as LiturgyRecordBase<ElementT, RecordT, RecordsetT, CollectionT, ModuleT>;
			if (liturgy != null && liturgy.Elements != null)
			{
				CloneElementsRecursive(liturgy.Elements);
			}

			return obj;
		}

		public override void Delete()
		{
			// A record already marked deleted is not passed to the base Delete a second time.
			if (!base.IsDeleted)
			{
				base.Delete();
			}
		}

		public override void Revert()
		{
			base.Revert();
		}

		public override AssociatedRecordCollection GetAssociatedRecords()
		{
			AssociatedRecordCollection list = base.GetAssociatedRecords();

			// Only top-level elements are visited here, each called with true.
			foreach (ElementT item in this.Elements)
			{
				item.GetAssociatedRecords(list, true);
			}

			return list;
		}

		public override void PopulateScriptureIndex(Indexing.ScriptureIndex index)
		{
			// Each element adds its own entries and then its children's, so the whole tree is
			// indexed.
			PopulateScriptureIndexRecursive(this.Elements, index);
		}

		public override void PopulateWordIndex(Indexing.WordIndex index)
		{
			PopulateWordIndexRecursive(this.Elements, index);
		}

		#endregion

		#region Methods

		public ElementT NewElement()
		{
			return new ElementT();
		}

		#endregion

		#region PreLoad and PreSave Methods

		/// <summary>
		/// Null XML or a parse that returns null both yield an empty collection, so a loaded "xaml"
		/// field always holds a collection; the owner is handed to the parser.
		/// </summary>
		public static CollectionT PreLoadElements(string xml, ILiturgyElementOwner owner)
		{
			if (xml == null)
			{
				return new CollectionT();
			}
			else
			{
				CollectionT obj = XmlObjectSerializer.ParseObject<CollectionT>(xml, owner);

				if (obj != null)
				{
					return obj;
				}
				else
				{
					return new CollectionT();
				}
			}

		}

		public static string PreSaveElements(CollectionT elements)
		{
			return XmlObjectSerializer.WriteObject(elements);
		}

		#endregion

		#region Private Methods

		private void elements_NodePropertyChanged(object sender, NodePropertyChangedEventArgs e)
		{
			this.OnNodePropertyChanged(e);
		}

		protected virtual void OnNodePropertyChanged(NodePropertyChangedEventArgs e)
		{
			if (this.NodePropertyChanged != null)
			{
				this.NodePropertyChanged(this, e);
			}
		}

		#endregion

		#region PreLoad and PreSave Overrides

		protected override object PreLoadField(string field, object value)
		{
			value = base.PreLoadField(field, value);

			switch (field)
			{
				case "xaml":
					// A non-string value becomes null through "as" and therefore loads as an empty
					// collection.
					return LiturgyRecordBase<ElementT, RecordT, RecordsetT, CollectionT, ModuleT>.PreLoadElements(value as string, this);
			}

			return value;
		}

		protected override object PreSaveField(string field, object value)
		{
			value = base.PreSaveField(field, value);

			switch (field)
			{
				case "xaml":
					// Base conversion runs first; the collection is then written back out as XML
					// text.
					return LiturgyRecordBase<ElementT, RecordT, RecordsetT, CollectionT, ModuleT>.PreSaveElements(value as CollectionT);
			}
			return value;
		}

		protected override void OnSetValue(string field, object value)
		{
			base.OnSetValue(field, value);


			// Subscribes for any field whose value is a CollectionT, matched by type rather than
			// by field name; OnUnsetValue removes the same handler so repeated replacements do not
			// stack subscriptions.
			if (value is CollectionT)
			{
				CollectionT col = value as CollectionT;
				col.NodePropertyChanged += new NodePropertyChangedEventHandler(this.elements_NodePropertyChanged);
			}
		}

		protected override void OnUnsetValue(string field, object value)
		{
			base.OnUnsetValue(field, value);

			if (value is CollectionT)
			{
				CollectionT col = value as CollectionT;
				col.NodePropertyChanged -= new NodePropertyChangedEventHandler(this.elements_NodePropertyChanged);
			}
		}

		#endregion

		#region Private Helper Methods

		private void PopulateScriptureIndexRecursive(CollectionT elements, Indexing.ScriptureIndex index)
		{
			// A null child collection ends the descent at a leaf.
			if (elements == null)
			{
				return;
			}

			ElementT element;
			for (int i = 0; i < elements.Count; i++)
			{
				element = elements[i];
				element.PopulateScriptureIndex(index);
				this.PopulateScriptureIndexRecursive(element.Elements, index);
			}
		}

		private void PopulateWordIndexRecursive(CollectionT elements, Indexing.WordIndex index)
		{
			if (elements == null)
			{
				return;
			}

			ElementT element;
			for (int i = 0; i < elements.Count; i++)
			{
				element = elements[i];
				element.PopulateWordIndex(index);
				this.PopulateWordIndexRecursive(element.Elements, index);
			}
		}

		#endregion

		#region FieldChange

		protected override bool FieldChangeRequiresReindex(string fieldName)
		{
			switch(fieldName)
			{
				case "xaml":
					// The word and scripture indexes are built from the elements, so any change to
					// them needs a reindex; every other field is decided by the base rule.
					return true;
				default:
					return base.FieldChangeRequiresReindex(fieldName);
			}
		}

		#endregion

		#region LiturgyElementOwner Members

		ILiturgyElement ILiturgyElementOwner.NewElement()
		{
			return this.NewElement();
		}

		ILiturgyElementCollection ILiturgyElementOwner.elements
		{
			get { return (ILiturgyElementCollection)this.Elements; }
		}

		public override bool TryFindingPackage(Guid id, out bool isTemplatePackage, ref IPackage package)
		{
			return TryFindingPackageRecursive(this.Elements, id, out isTemplatePackage, ref package);
		}

		/// <summary>
		/// Searches in preorder: an element, then its descendants, then later siblings, stopping at
		/// the first match, whose isTemplatePackage value is the one returned.
		/// </summary>
		private bool TryFindingPackageRecursive(CollectionT elements, Guid packageID, out bool isTemplatePackage, ref IPackage package)
		{
			isTemplatePackage = false;
			ElementT element;
			for (int i = 0; i < elements.Count; i++)
			{
				element = elements[i];
				if (element.TryFindingPackage(packageID, out isTemplatePackage, ref package))
				{
					return true;
				}
				if (TryFindingPackageRecursive(element.Elements, packageID, out isTemplatePackage, ref package))
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Stylesheet Event Handlers

		private void stylesheet_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		private void stylesheet_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Foreground on the style named "Body" refreshes only elements whose actual
				// content format has images; Foreground on any other style, and any unlisted
				// property, refreshes nothing.
				case "Foreground":
					if (e.Item is TextStyle && ((TextStyle)e.Item).Name.Equals("Body"))
					{
						this.RefreshXamlOfElements(delegate(ElementT se)
						{
							ContentName sc = se.GetActualContentName(null);
							return (sc != null && sc.Format.HasImages);
						});
						return;
					}
					break;
				case "LetterCase":
				case "Prefix":
				case "Suffix":
					// Letter case, prefix and suffix changes can affect any element's text, so
					// every element in the tree is refreshed.
					this.RefreshXamlOfElements(delegate(ElementT se) { return true; });
					break;
			}
		}

		#endregion

		#region Element Refresh

		protected void RefreshXamlOfElements(Func<ElementT, bool> predicate)
		{
			RefreshXamlOfElements(this.Elements, predicate);
		}

		/// <summary>
		/// Every element is visited, and children are searched even when their parent does not
		/// match.
		/// </summary>
		protected void RefreshXamlOfElements(CollectionT elements, Func<ElementT, bool> predicate)
		{
			foreach (ElementT se in elements)
			{
				if (predicate(se))
				{
					se.XamlChanged();
				}

				RefreshXamlOfElements(se.Elements, predicate);
			}
		}

		protected void RefreshFormatOfElements(Func<ElementT, bool> predicate)
		{
			RefreshFormatOfElements(this.Elements, predicate);
		}

		protected void RefreshFormatOfElements(CollectionT elements, Func<ElementT, bool> predicate)
		{
			foreach (ElementT se in elements)
			{
				if (predicate(se))
				{
					// A matching element already at Default gets XamlChanged directly, since
					// assigning Default would not change its value; any other matching element is
					// reset to Default.
					if (se.SelectedContentName == ContentName.Default)
					{
						se.XamlChanged();
					}
					else
					{
						se.SelectedContentName = ContentName.Default;
					}

					// Unlike RefreshXamlOfElements, this descends only into the children of
					// matching elements, so the subtree of a non-matching element is skipped.
					RefreshFormatOfElements(se.Elements, predicate);
				}
			}

		}
		#endregion

		#region Xaml

		/// <summary>
		/// Backing store for the explicitly implemented ILiveDocumentNode.XamlChanged, raised by
		/// OnXamlChanged.
		/// </summary>
		event System.EventHandler xamlChanged;

		protected void OnXamlChanged(EventArgs e)
		{
			if (this.xamlChanged != null)
			{
				this.xamlChanged(this, e);
			}
		}

		private void permissions_Changed(object sender, EventArgs e)
		{
			this.OnXamlChanged(e);
		}
		#endregion

		#region IXamlProvider Members


		XdmlPackage IXamlProvider.ToXamlPackage()
		{
			return ((ILiveDocumentNode)this).ToXamlPackage(null);
		}

		#endregion

		#region ILiveDocumentNode Members

		event EventHandler ILiveDocumentNode.XamlChanged
		{
			add { this.xamlChanged += value; }
			remove { this.xamlChanged -= value; }
		}

		public ILiveDocumentNodeCollection GetLiveDocumentNodes()
		{
			return new LiturgyLiveDocumentNodeCollection(this.Elements);
		}

		XdmlPackage ILiveDocumentNode.ToXamlPackage(FormattingToken token)
		{
			// The formatting token is ignored; output always comes from the live document nodes
			// that wrap Elements.
			return this.GetLiveDocumentNodes().ToXamlPackage();
		}
		#endregion

		#region ILiturgy Methods

		public UsedContentPackageCollection GetUsedContentPackages()
		{
			UsedContentPackageCollection list = new UsedContentPackageCollection();

			CollectionT elements = this.Elements;
			ElementT element;
			for (int i = 0; i < elements.Count; i++)
			{
				element = elements[i];
				// Only top-level elements are iterated here, each called with true.
				element.GetUsedContentPackages(list, true);
			}
			return list;
		}

		#endregion


		#region CloneExtensions

		protected override object CloneFieldValue(string name, object value)
		{
			// Any field holding a CollectionT gets a copy from the collection's own Clone; all
			// other values go to the base rule.
			if (value is CollectionT)
			{
				CollectionT elements = (CollectionT)value;
				return elements.Clone();
			}
			else
			{
				return base.CloneFieldValue(name, value);
			}
		}

		/// <summary>
		/// Gives each element its own copies of the static packages, keeping each element package's
		/// name and selected stanzas. A selected static package that is also among the suggestions
		/// is pointed at that suggestion's new copy, so the selection and the suggestion still share
		/// one package; a selection that was the suggestion itself equals the new suggestion and
		/// stays selected by its index.
		/// </summary>
		protected void CloneElementsRecursive(CollectionT elements)
		{
			LiturgyElementPackage package;
			StaticPackage sp, sp2;
			bool repackage;

			int p;
			foreach (ElementT el in elements)
			{
				package = el.SelectedPackage;
				if (package != null && package.Package is StaticPackage)
				{
					sp = (StaticPackage)package.Package;
				}
				else
				{
					sp = null;
				}

				// A new copy of the selection is needed only when it holds a static package that
				// no suggestion shares.
				repackage = (sp != null);

				for(p = 0; p < el.SuggestedPackages.Count; p++)
				{
					if (el.SuggestedPackages[p].Package is StaticPackage)
					{
						sp2 = (StaticPackage)el.SuggestedPackages[p].Package;

						el.SuggestedPackages[p] = el.SuggestedPackages[p].CloneWith(sp2.Clone());

						// Compares against sp2, the suggestion's package before replacement. For
						// example, with suggestions A and B and the selection on B, A becomes A',
						// B becomes B', and the selection is rebuilt on B' with repackage cleared.
						if(sp2 == sp)
						{
							repackage = false;
							el.SelectedPackage = package.CloneWith(el.SuggestedPackages[p].Package);
						}
					}
				}

				// A static selection that matched no suggestion, for example C, is rebuilt around
				// its own copy C'.
				if(repackage)
				{
					el.SelectedPackage = package.CloneWith(sp.Clone());
				}


				// Repeats the same steps for each child collection so the whole tree is copied.
				CloneElementsRecursive(el.Elements);
			}
		}

		#endregion
	}
}
