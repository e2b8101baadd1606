using System;
using System.Collections.Generic;
using System.Linq;

using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Documents;
using RENVATRA.Xml;

using LANROTOR.Data.Indexing;
using LANROTOR.Data.Packages;
using LANROTOR.Presentations;
using System.Collections;

namespace LANROTOR.Data
{
	/// <summary>
	/// Base class for a LiturgyElement (used as the element or heading in a service).
	/// </summary>
	public abstract class LiturgyElementBase<CollectionT, ElementT> : TreeNodeBase<ElementT, CollectionT>, ILiturgyElement
		where CollectionT : LiturgyElementCollectionBase<CollectionT, ElementT>, new()
		where ElementT : LiturgyElementBase<CollectionT, ElementT>, new()
	{
		#region Other Data Members

		protected internal bool overrideDefaultSubcaption;

		/// <summary>
		/// If true, this element is omitted without announcement during worship.
		/// </summary>
		protected internal bool silentRemoval = false;

		protected internal LiturgyElementPackage templatePackage;

		/// <summary>
		/// The selected package after the element is finalized.
		/// </summary>
		internal LiturgyElementPackage selectedPackage;

		/// <summary>
		/// True if this element is selected, if it's a part of an option.
		/// </summary>
		protected internal bool isOptionSelected;

		/// <summary>
		/// For use after loading.
		/// </summary>
		private string _loadedSelectedContentName;

		const string OldTestament = "Old Testament Reading";
		const string First = "First Reading";
		const string Epistle = "Epistle";
		const string Second = "Second Reading";

		protected internal CommonElement commonElement;
		protected internal SharedRole sharedRole;
		private SlideTemplate slideTemplate;
		private readonly LiturgyElementPackageCollection suggestedPackages;
		private EventHandler _xamlChanged;
		private ServiceFormat myFormat;

		protected internal LiturgyElementType type = LiturgyElementTypes.Default;
		protected internal Guid commonElementID = Guid.Empty;
		protected internal Guid sharedRoleID = Guid.Empty;
		protected internal bool? hideCaption;
		protected internal string customSubcaption = "";
		protected internal Season[] seasonsToHide = new Season[0];
		protected internal string properName = "";
		protected internal int selectedPackageIndex = -1;
		protected ContentName selectedContentName = ContentName.Default;
		protected internal Guid slideTemplateID = Guid.Empty;
		internal string[] excludedTimes = new string[0];
		protected SlideCaptionStyle slideCaptionStyle = SlideCaptionStyle.Default;
		protected Guid psalmToneID = Guid.Empty;
		protected PsalmTone psalmTone = LANROTOR.Data.PsalmTone.Empty;
		private PermissionCollection permissions = new PermissionCollection();

		#endregion

		public LiturgyElementBase()
		{
			this.suggestedPackages = new LiturgyElementPackageCollection(this);
			// Hooking these three events makes the collection the single entry point for package
			// ownership: every package added is attached to this element, and every package
			// removed is detached, without callers doing it themselves. Any collection change is
			// also reported as a SuggestedPackages property change.
			this.suggestedPackages.AssimilateItem += this.suggestedPackages_AssimilateItem;
			this.suggestedPackages.UnassimilateItem += this.suggestedPackages_UnassimilateItem;
			this.suggestedPackages.CollectionChanged += this.suggestedPackages_CollectionChanged;
		}

		#region Events

		public event EventHandler AfterPackageChanged;

		public event PackageCancelEventHandler BeforePackageChanged;

		public event EventHandler OptionSelectedChanged;

		public event EventHandler SlideTemplateChanged;

		public event EventHandler TextMusicChanged;

		event EventHandler ILiveDocumentNode.XamlChanged
		{
			// The interface event is kept in a private delegate so that OnXamlChanged, the public
			// XamlChanged method and the common-element handlers can raise it. Subscribers must
			// reach it through ILiveDocumentNode.
			add
			{
				this._xamlChanged += value;
			}
			remove
			{
				this._xamlChanged -= value;
			}
		}

		#endregion

		#region Properties

		public override bool AllowsChildren // hides base property
		{
			get
			{
				// Only heading, option group, rite and group elements accept children, so changing
				// Type changes this answer at once.
				return this.type == LiturgyElementTypes.Heading
					|| this.type == LiturgyElementTypes.OptionGroup
					|| this.type == LiturgyElementTypes.Rite
					|| this.type == LiturgyElementTypes.Group;
			}
			// Assignments are discarded, which keeps AllowsChildren tied to Type alone.
			set
			{
			}
		}

		/// <summary>
		/// Get the collection of LiturgyElements owned by this LiturgyElement.
		/// </summary>
		public CollectionT Elements
		{
			get
			{
				return this.Nodes;
			}
		}

		public bool IsInRite
		{
			get
			{
				// Only the direct parent is checked; an element nested two levels inside a rite
				// returns false.
				return this.Parent != null && this.Parent.Type == LiturgyElementTypes.Rite;
			}
		}

		public bool IsOptionGroup
		{
			get
			{
				return this.Type == LiturgyElementTypes.OptionGroup;
			}
		}

		/// <summary>
		/// True if this element is equal to its parent's <see cref="LiturgyElementTypes.OptionGroup"/>.
		/// In other words, if this element is an option from a LiturgyElement of <see cref="LiturgyElementTypes.OptionGroup"/>.
		/// </summary>
		public bool IsOption
		{
			get
			{
				// Unlike IsInOption below, this looks at the immediate parent only. A grandchild
				// of an option group is IsInOption but not IsOption.
				return this.Parent != null && this.Parent.IsOptionGroup;
			}
		}

		/// <summary>
		/// True if any ancestor of this element is a LiturgyElement of <see cref="LiturgyElementTypes.OptionGroup"/>.
		/// </summary>
		public bool IsInOption
		{
			get
			{
				// Walks every ancestor up to the root and stops at the first option group found.
				var parent = this.Parent;
				while (parent != null)
				{
					if (parent.IsOptionGroup) return true;
					parent = parent.Parent;
				}
				return false;
			}
		}

		public bool IsInSubheading
		{
			get
			{
				return this.Parent != null && this.Parent.Type == LiturgyElementTypes.Caption;
			}
		}

		/// <summary>
		/// True if this element lies within an option that is not selected.
		/// </summary>
		public bool IsInUnselectedOption
		{
			get
			{
				// The walk carries along the ancestor just below the current parent. When it
				// reaches the nearest option group, the answer depends on whether that branch is
				// selected. For element E inside option O inside group G, the loop returns
				// !O.IsOptionSelected. Option groups further up are never examined.
				ElementT previous = this as ElementT;
				ElementT parent = this.Parent;
				while (parent != null)
				{
					if (parent.IsOptionGroup)
					{
						return (!previous.IsOptionSelected);
					}
					previous = parent;
					parent = parent.Parent;
				}
				return false;
			}
		}

		public ILiturgyElementOwner Owner
		{
			get
			{
				// Null when the record this node belongs to is absent or does not implement
				// ILiturgyElementOwner. ServiceFormat and Stylesheet then fall back to defaults.
				return this.Record as ILiturgyElementOwner;
			}
		}

		public IModule Module
		{
			get
			{
				// Null both when there is no record and when the record is not a module record.
				IModuleRecord record = this.Record as IModuleRecord;
				if (record == null)
				{
					return null;
				}
				return record.Module;
			}
		}

		/// <summary>
		/// Get or set the type of element this is.  The type determines which predefined collection of LiturgyElementPackages this element can use.
		/// </summary>
		public LiturgyElementType Type
		{
			get
			{
				return this.type;
			}
			set
			{
				// The Type name is not in the list in DoesPropertyChangeIndicateXamlChange, so
				// this notification alone does not raise XamlChanged.
				if (this.type != value)
				{
					this.type = value;
					this.OnPropertyChanged("Type");
				}
			}
		}

		/// <summary>
		/// Get or set the ID of the SharedRole assigned to this element.
		/// </summary>
		public Guid SharedRoleID
		{
			get
			{
				return this.sharedRoleID;
			}
			set
			{
				if (this.sharedRoleID != value)
				{
					this.sharedRoleID = value;
					// The notification is raised under the name SharedRole rather than
					// SharedRoleID. Listeners must watch for that name.
					this.OnPropertyChanged("SharedRole");
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of this element - this name may be applied to the caption.
		/// </summary>
		public string Name
		{
			get
			{
				// Name is an alias for the node's Text. Its change notification comes from
				// OnTextChanged below, not from this setter.
				return this.Text;
			}
			set
			{
				this.Text = value;
			}
		}

		public bool? HideCaption
		{
			get
			{
				return hideCaption;
			}
			set
			{
				// A null value means undecided. GetCaption consults it only when the group
				// format's caption visibility is neither Hide nor Show: true then hides the
				// caption, and false restores the element name.
				if (hideCaption != value)
				{
					hideCaption = value;
					OnPropertyChanged("HideCaption");
				}
			}
		}

		/// <summary>
		/// Get or set the collection of seasons during which this element should be omitted from services automatically.
		/// </summary>
		public Season[] SeasonsToHide
		{
			get
			{
				return seasonsToHide;
			}
			set
			{
				// No notification is raised when DataUtilities.AreArraysEqual reports the arrays
				// equal. The array is stored as given, not copied.
				if (!DataUtilities.AreArraysEqual(seasonsToHide, value))
				{
					seasonsToHide = value;
					OnPropertyChanged("SeasonsToHide");
				}
			}
		}

		/// <summary>
		/// Get or set a value indicating whether this element should be omitted silently during a service - that is, without an announcement.
		/// </summary>
		public bool SilentRemoval
		{
			get
			{
				return silentRemoval;
			}
			set
			{
				if (silentRemoval != value)
				{
					silentRemoval = value;
					OnPropertyChanged("SilentRemoval");
				}
			}
		}

		/// <summary>
		/// For situations where this element is a reading, this propery - the proper name - identifies the definition of Epistle, Old Testament, etc.
		/// </summary>
		public string ProperName
		{
			get
			{
				return properName;
			}
			set
			{
				if (properName != value)
				{
					properName = value;
					OnPropertyChanged("ProperName");
				}
			}
		}

		/// <summary>
		/// Get or set whether this element the currently selected option in its containing option group.
		/// </summary>
		public bool IsOptionSelected
		{
			get
			{
				return isOptionSelected;
			}
			set
			{
				// Raises OptionSelectedChanged first and then the IsOptionSelected property
				// change, both through OnOptionSelectedChanged.
				if (isOptionSelected != value)
				{
					isOptionSelected = value;
					this.OnOptionSelectedChanged(EventArgs.Empty);
				}
			}
		}

		public virtual ContentName SelectedContentName
		{
			get
			{
				// A name read from XML is kept as raw text and resolved on the first read, so the
				// lookup uses whatever package is selected at that time. Title and None map to
				// Empty, and Default maps to Default. Any other name is looked up in the selected
				// package and falls back to Default when there is no package or no match. The raw
				// text is then cleared, so resolution happens once.
				if (this._loadedSelectedContentName != null)
				{
					if (this._loadedSelectedContentName.Equals("Title") || this._loadedSelectedContentName.Equals("None"))
					{
						this.selectedContentName = ContentName.Empty;
					}
					else if (this._loadedSelectedContentName.Equals("Default"))
					{
						this.selectedContentName = ContentName.Default;
					}
					else
					{
						LiturgyElementPackage package = this.SelectedPackage;
						if (package != null)
						{
							ContentName selectedContentName = package.GetContentName(this._loadedSelectedContentName);
							this.selectedContentName = (selectedContentName == null ? ContentName.Default : selectedContentName);
						}
						else
						{
							this.selectedContentName = ContentName.Default;
						}
					}
					_loadedSelectedContentName = null;
				}
				return selectedContentName;
			}
			set
			{
				// Null is normalised to Default. The change test compares references, so a
				// different but equal ContentName instance still counts as a change and raises a
				// notification.
				if (value == null)
				{
					value = ContentName.Default;
				}
				if (!ReferenceEquals(this.selectedContentName, value))
				{
					this.selectedContentName = value;
					this.OnPropertyChanged("SelectedContentName");
				}
			}
		}

		public int SelectedPackageIndex
		{
			get
			{
				return this.selectedPackageIndex;
			}
			set
			{
				// Routing through SelectPackage means an index assignment can be vetoed and fires
				// the package-change events. An out-of-range index is still stored, and
				// SelectedPackage then reports null.
				this.SelectPackage(value);
			}
		}

		public virtual LiturgyElementPackage SelectedPackage
		{
			get
			{
				// Returns null for an empty collection or for any index outside 0..Count-1. For
				// example, with three packages, an index of -1 or 3 both give null.
				if (this.SuggestedPackages.Count == 0)
				{
					return null;
				}
				if (this.selectedPackageIndex >= 0 && this.selectedPackageIndex < this.SuggestedPackages.Count)
				{
					return this.SuggestedPackages[this.selectedPackageIndex];
				}
				return null;
			}
			set
			{
				// Selection is by position in SuggestedPackages. The given package is not added to
				// the collection.
				this.SelectedPackageIndex = this.SuggestedPackages.IndexOf(value);
			}
		}

		public LiturgyElementPackageCollection SuggestedPackages
		{
			get
			{
				return this.suggestedPackages;
			}
		}

		/// <summary>
		/// If this element is a hymn, reading, collect, or the like, the user can select for us which package to try using.
		/// </summary>
		public LiturgyElementPackage TemplatePackage
		{
			get
			{
				return this.templatePackage;
			}
			set
			{
				// The outgoing template package loses its owner and its record attachment. The
				// incoming one gets this element as owner, but is attached to the record only if
				// this element is already attached; otherwise OnAttached attaches it later.
				if (this.templatePackage != value)
				{
					if (this.templatePackage != null)
					{
						this.templatePackage.Owner = null;
						this.templatePackage.Detach();
					}
					this.templatePackage = value;
					if (this.templatePackage != null)
					{
						this.templatePackage.Owner = this;
						if (this.IsAttached)
						{
							this.templatePackage.Attach(this.Record);
						}
					}
					this.OnPropertyChanged("TemplatePackage");
				}
			}
		}

		#endregion
		#region Public Properties

		public virtual PermissionCollection Permissions
		{
			get
			{
				return this.permissions;
			}
		}

		#endregion
		#region Subcaption Properties

		public bool OverrideDefaultSubcaption
		{
			get
			{
				return this.overrideDefaultSubcaption;
			}
			set
			{
				if (this.overrideDefaultSubcaption != value)
				{
					this.overrideDefaultSubcaption = value;
					this.OnPropertyChanged("OverrideDefaultSubcaption");
				}
			}
		}

		public string CustomSubcaption
		{
			get
			{
				return this.customSubcaption;
			}
			set
			{
				if (this.customSubcaption != value)
				{
					this.customSubcaption = value;
					this.OnPropertyChanged("CustomSubcaption");
				}
			}
		}

		/// <summary>
		/// Returns the displayable text of the subcaption - the package title in the current element.
		/// </summary>
		public string SubcaptionText
		{
			get
			{
				// Unlike GetSubcaption, this returns the custom text even for headings and
				// rubrics, because the override is checked before the type.
				if (this.OverrideDefaultSubcaption)
				{
					return this.CustomSubcaption;
				}
				
				return GetSubcaption();
			}
		}

		#endregion

		public bool RefersToValidCommonElement
		{
			get
			{
				CommonElement commonElement = this.CommonElement;
				// A reference to the shared Empty instance counts as no link, the same as null.
				return (commonElement != null && !ReferenceEquals(commonElement, LANROTOR.Data.CommonElement.Empty));
			}
		}

		/// <summary>
		/// Get the selected package for this element - if this element refers to a CommonElement, then the package will be the one for which the CommonElement is the template,
		/// unless the selected package is not empty.
		/// </summary>
		public LiturgyElementPackage ActualSelectedPackage
		{
			get
			{
				// There are three cases. With no valid common element, this element's own package
				// is used. With common element data that is missing or whose Type is not default,
				// the own package is still used. Only data with a default Type supplies its own
				// selected package.
				if (!this.RefersToValidCommonElement)
				{
					return this.SelectedPackage;
				}
				LiturgyElement data = this.CommonElementData;
				if (data == null || !data.Type.IsDefault)
				{
					return this.SelectedPackage;
				}
				return data.SelectedPackage;
			}
		}

		public LiturgyElementPackage ActualTemplatePackage
		{
			get
			{
				// Unlike ActualSelectedPackage, the common element's data type is not checked
				// here: any existing data supplies the template package.
				if (!this.RefersToValidCommonElement)
				{
					return this.TemplatePackage;
				}
				LiturgyElement data = this.CommonElementData;
				if (data == null)
				{
					return this.TemplatePackage;
				}
				return data.TemplatePackage;
			}
		}

		/// <summary>
		/// If this element refers to a CommonElement, return the Type of the CommonElement.  Otherwise, return the Type of this element.
		/// </summary>
		public LiturgyElementType FunctionalType
		{
			get
			{
				// Falls back to this element's own type when the link is invalid or the linked
				// data is missing. ExpectsContent and rendering therefore follow the linked
				// element whenever possible.
				if (!this.RefersToValidCommonElement)
				{
					return this.type;
				}
				LiturgyElement data = this.CommonElementData;
				if (data == null)
				{
					return this.type;
				}
				return data.Type;
			}
		}

		/// <summary>
		/// Get or set the SharedRole object that may be used with this element.
		/// </summary>
		public SharedRole SharedRole
		{
			get
			{
				// The role is looked up once and cached. If Find yields null, the field stays null
				// and the lookup repeats on every read.
				if (this.sharedRole == null)
				{
					this.sharedRole = Globals.SystemModule.SharedRoles.Find(this.sharedRoleID);
				}
				return this.sharedRole;
			}
			set
			{
				// The object is cached before SharedRoleID is set, so the notification raised
				// there already sees the new role. A null role stores Guid.Empty.
				this.sharedRole = value;
				this.SharedRoleID = (value == null ? Guid.Empty : value.id);
			}
		}

		/// <summary>
		/// Gets or sets the ID of the CommonElement data that this element refers to.  The ID may refer to a CommonElement not loaded from the XML source file.
		/// </summary>
		public CommonElement CommonElement
		{
			get
			{
				if (this.commonElement == null)
				{
					// A lookup happens only when this element's own type is CommonElement and an
					// ID is set. Subscribing to the found record lets field edits or deletion
					// there raise XamlChanged on this element.
					if (this.IsCommonElement && !this.commonElementID.Equals(Guid.Empty))
					{
						this.commonElement = Globals.Modules.Find<CommonElement, CommonElements>(this.commonElementID, null);
						if (this.commonElement != null)
						{
							this.commonElement.AfterFieldChanged += commonElement_AfterFieldChanged;
							this.commonElement.Deleted += commonElement_Deleted;
						}
					}
				}
				return this.commonElement;
			}
			set
			{
				// The ID is written first, and a null value stores Guid.Empty. Handlers on the
				// previous record are removed before new ones are added, so an element never
				// listens to two common elements and a reassignment does not double-subscribe.
				this.commonElementID = (value == null ? Guid.Empty : value.id);
				if (this.commonElement != null)
				{
					this.commonElement.AfterFieldChanged -= this.commonElement_AfterFieldChanged;
					this.commonElement.Deleted -= this.commonElement_Deleted;
				}
				this.commonElement = value;
				if (this.commonElement != null)
				{
					this.commonElement.AfterFieldChanged += this.commonElement_AfterFieldChanged;
					this.commonElement.Deleted += this.commonElement_Deleted;
				}
			}
		}

		/// <summary>
		/// Get the LiturgyElement, the type of which is the CommonElement type of this LiturgyElement.
		/// </summary>
		public LiturgyElement CommonElementData
		{
			get
			{
				CommonElement commonElement = this.CommonElement;
				if (commonElement != null)
				{
					// Null when there is no linked common element. Callers above treat that as
					// "use this element's own values".
					return commonElement.Data;
				}
				return null;
			}
		}

		/// <summary>
		/// True if there's an identified package to be used with this element.
		/// </summary>
		public bool ExpectsContent
		{
			get
			{
				// Uses FunctionalType, so an element linked to a common element expects content
				// exactly when the linked data's type does.
				return this.FunctionalType.ExpectsContent;
			}
		}

		public bool HasCopyrightInfo
		{
			get
			{
				return this.GetUsedCopyrights().Count > 0;
			}
		}

		public bool HasImages
		{
			get
			{
				// A null content name counts as having images. For example, with no package and a
				// Default content name, GetActualContentName returns null and this returns true.
				ContentName name = GetActualContentName(null);
				return (name == null || name.Format.HasImages);
			}
		}

		public bool IsChantable
		{
			get
			{
				// Reads SelectedPackage rather than ActualSelectedPackage, so a linked common
				// element's package is not considered here. Psalm packages always qualify, reading
				// packages only when the pericope's book number is 19, and proper links only for
				// the four proper names listed.
				LiturgyElementPackage package = this.SelectedPackage;
				if (package == null)
				{
					return false;
				}
				IPackage ipackage = package.Package;
				if (ipackage is PsalmPackage)
				{
					return true;
				}
				if (ipackage is ReadingPackage)
				{
					return ((ReadingPackage)ipackage).Pericope.Book == 19;
				}
				if (ipackage is ProperPackageLink)
				{
					return (this.ProperName.Equals("Introit")
						|| this.ProperName.Equals("Gradual")
						|| this.ProperName.Equals("Verse")
						|| this.ProperName.Equals("Tract"));
				}
				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the text of the selected package or the element the common element refers to is editable.
		/// </summary>
		public bool IsEditable
		{
			get
			{
				// Non-content elements are never editable. For a linked element, editability holds
				// exactly when ActualSelectedPackage returns this element's own package rather
				// than the linked one.
				if (!this.ExpectsContent)
				{
					return false;
				}
				if (this.RefersToValidCommonElement)
				{
					LiturgyElement data = this.CommonElementData;
					return data == null || !data.Type.IsDefault;
				}
				return true;
			}
		}

		public bool IsEmpty
		{
			get
			{
				// No selected package counts as empty, so an element that expects content but has
				// no packages is IsUnused.
				if (this.SelectedPackage == null)
				{
					return true;
				}
				return this.SelectedPackage.IsEmpty;
			}
		}

		public bool IsUnused
		{
			get
			{
				return (this.ExpectsContent && this.IsEmpty);
			}
		}

		public bool UseProperName
		{
			get
			{
				// Decides whether ProperName is written to XML in ToAttributes. It tests the
				// type's category flags, while UseTemplatePackage below compares against three
				// exact types.
				return (type.IsReading || type.IsProper || type.IsCollect);
			}
		}
		public bool UseTemplatePackage
		{
			get
			{
				return (type.Equals(LiturgyElementTypes.Proper)
					|| type.Equals(LiturgyElementTypes.Reading)
					|| type.Equals(LiturgyElementTypes.Collect));
			}
		}

		public bool IsCommonElement
		{
			get
			{
				// Gates the lazy lookup in the CommonElement getter. Elements of other types never
				// resolve commonElementID on their own.
				return (this.type == LiturgyElementTypes.CommonElement);
			}
		}

		public bool IsHymn
		{
			get
			{
				// These four kind tests inspect the runtime class of the actual selected package's
				// content. IsLiturgy accepts both a static package link and a static package.
				LiturgyElementPackage package = this.ActualSelectedPackage;
				if (package == null)
				{
					return false;
				}
				return (package.Package is HymnPackageLink);
			}
		}

		public bool IsLiturgy
		{
			get
			{
				LiturgyElementPackage package = this.ActualSelectedPackage;
				if (package == null)
				{
					return false;
				}
				if (package.Package is StaticPackageLink)
				{
					return true;
				}
				if (package.Package is StaticPackage)
				{
					return true;
				}
				return false;
			}
		}

		public bool IsReading
		{
			get
			{
				LiturgyElementPackage package = this.ActualSelectedPackage;
				if (package == null)
				{
					return false;
				}
				return (package.Package is ReadingPackage);
			}
		}

		public bool IsProper
		{
			get
			{
				LiturgyElementPackage package = this.ActualSelectedPackage;
				if (package == null)
				{
					return false;
				}
				return (package.Package is ProperPackageLink);
			}
		}

		/// <summary>
		/// Gets or sets the preferred ServiceFormat for displaying this element.
		/// </summary>
		public ServiceFormat ServiceFormat
		{
			get
			{
				// An explicitly set format wins. Otherwise the owner's format is used, then
				// ServiceFormat.Default. Assigning null restores the inherited behaviour.
				if (myFormat != null)
				{
					return myFormat;
				}
				ILiturgyElementOwner owner = this.Owner;
				ServiceFormat format = null;
				if (owner != null)
				{
					format = owner.ServiceFormat;
				}
				if (format == null)
				{
					format = ServiceFormat.Default;
				}
				return format;
			}
			set
			{
				myFormat = value;
			}
		}

		#region Service Format Properties

		public bool? IncludeAntiphon
		{
			get
			{
				bool include;
				// The flag is stored as text in the dynamic property bag. A missing key or text
				// that bool.TryParse rejects both give null, meaning "not set on this element".
				// For example, stored True gives true, while stored yes gives null.
				if (ContainsDynamicProperty("IncludeAntiphon") && bool.TryParse(GetDynamicProperty("IncludeAntiphon"), out include))
					return include;
				return null;
			}
			set
			{
				// The change test uses the parsed getter value. Assigning null while unparsable
				// text is stored therefore does nothing, because the getter already reports null.
				// A value is written with bool.ToString, as True or False.
				if (IncludeAntiphon != value)
				{
					if (value.HasValue)
						SetDynamicProperty("IncludeAntiphon", value.Value.ToString());
					else
						ClearDynamicProperty("IncludeAntiphon");
					OnPropertyChanged("IncludeAntiphon");
				}
			}
		}

		public bool? IncludeChantPointing
		{
			get
			{
				bool include;
				// The IServiceFormat implementation of this flag falls back to ServiceFormat when
				// this returns null.
				if (ContainsDynamicProperty("IncludeChantPointing") && bool.TryParse(GetDynamicProperty("IncludeChantPointing"), out include))
					return include;
				return null;
			}
			set
			{
				if (IncludeChantPointing != value)
				{
					if (value.HasValue)
						SetDynamicProperty("IncludeChantPointing", value.Value.ToString());
					else
						ClearDynamicProperty("IncludeChantPointing");
					OnPropertyChanged("IncludeChantPointing");
				}
			}
		}

		public bool? IncludeContext
		{
			get
			{
				bool include;
				// No IServiceFormat fallback for this flag is defined in this class, so callers
				// here see null when it is unset.
				if (ContainsDynamicProperty("IncludeContext") && bool.TryParse(GetDynamicProperty("IncludeContext"), out include))
					return include;
				return null;
			}
			set
			{
				if (IncludeContext != value)
				{
					if (value.HasValue)
						SetDynamicProperty("IncludeContext", value.Value.ToString());
					else
						ClearDynamicProperty("IncludeContext");
					OnPropertyChanged("IncludeContext");
				}
			}
		}

		public bool? IncludeGloriaPatri
		{
			get
			{
				bool include;
				// Like IncludeAntiphon and IncludeContext, this flag has no ServiceFormat fallback
				// in this class.
				if (ContainsDynamicProperty("IncludeGloriaPatri") && bool.TryParse(GetDynamicProperty("IncludeGloriaPatri"), out include))
					return include;
				return null;
			}
			set
			{
				if (IncludeGloriaPatri != value)
				{
					if (value.HasValue)
						SetDynamicProperty("IncludeGloriaPatri", value.Value.ToString());
					else
						ClearDynamicProperty("IncludeGloriaPatri");
					OnPropertyChanged("IncludeGloriaPatri");
				}
			}
		}

		public bool? IncludeHeadings
		{
			get
			{
				bool include;
				if (ContainsDynamicProperty("IncludeHeadings") && bool.TryParse(GetDynamicProperty("IncludeHeadings"), out include))
					return include;
				return null;
			}
			set
			{
				if (IncludeHeadings != value)
				{
					if (value.HasValue)
						SetDynamicProperty("IncludeHeadings", value.Value.ToString());
					else
						ClearDynamicProperty("IncludeHeadings");
					OnPropertyChanged("IncludeHeadings");
				}
			}
		}

		public bool? IncludeSelahs
		{
			get
			{
				bool include;
				if (ContainsDynamicProperty("IncludeSelahs") && bool.TryParse(GetDynamicProperty("IncludeSelahs"), out include))
					return include;
				return null;
			}
			set
			{
				if (IncludeSelahs != value)
				{
					if (value.HasValue)
						SetDynamicProperty("IncludeSelahs", value.Value.ToString());
					else
						ClearDynamicProperty("IncludeSelahs");
					OnPropertyChanged("IncludeSelahs");
				}
			}
		}

		public bool? IncludeStanzaNumbers
		{
			get
			{
				bool include;
				if (ContainsDynamicProperty("IncludeStanzaNumbers") && bool.TryParse(GetDynamicProperty("IncludeStanzaNumbers"), out include))
					return include;
				return null;
			}
			set
			{
				if (IncludeStanzaNumbers != value)
				{
					if (value.HasValue)
						SetDynamicProperty("IncludeStanzaNumbers", value.Value.ToString());
					else
						ClearDynamicProperty("IncludeStanzaNumbers");
					OnPropertyChanged("IncludeStanzaNumbers");
				}
			}
		}

		public bool? IncludeVerseNumbers
		{
			get
			{
				bool include;
				if (ContainsDynamicProperty("IncludeVerseNumbers") && bool.TryParse(GetDynamicProperty("IncludeVerseNumbers"), out include))
					return include;
				return null;
			}
			set
			{
				if (IncludeVerseNumbers != value)
				{
					if (value.HasValue)
						SetDynamicProperty("IncludeVerseNumbers", value.Value.ToString());
					else
						ClearDynamicProperty("IncludeVerseNumbers");
					OnPropertyChanged("IncludeVerseNumbers");
				}
			}
		}

		public bool? IncludeWordsOfChristInRed
		{
			get
			{
				bool include;
				if (ContainsDynamicProperty("IncludeWordsOfChristInRed") && bool.TryParse(GetDynamicProperty("IncludeWordsOfChristInRed"), out include))
					return include;
				return null;
			}
			set
			{
				if (IncludeWordsOfChristInRed != value)
				{
					if (value.HasValue)
						SetDynamicProperty("IncludeWordsOfChristInRed", value.Value.ToString());
					else
						ClearDynamicProperty("IncludeWordsOfChristInRed");
					OnPropertyChanged("IncludeWordsOfChristInRed");
				}
			}
		}

		#endregion

		/// <summary>
		/// Get or set the collection of days on which this element should be omitted from the service automatically.
		/// </summary>
		public string[] ExcludedTimes
		{
			get
			{
				return this.excludedTimes;
			}
			set
			{
				// As with SeasonsToHide, an equal array raises no notification, and the given
				// array is stored as is.
				if (!DataUtilities.AreArraysEqual(excludedTimes, value))
				{
					excludedTimes = value;
					this.OnPropertyChanged("ExcludedTimes");
				}
			}
		}

		public SlideTemplate SlideTemplate
		{
			get
			{
				if (slideTemplate == null)
				{
					// Looked up by ID among the user's slide templates on first read and cached
					// afterwards. A null result is retried on the next read.
					slideTemplate = Globals.User.SlideTemplates.Find(this.slideTemplateID);
				}
				return slideTemplate;
			}
			set
			{
				// Only a different ID counts as a change. It raises SlideTemplateChanged and then
				// the property change, which is not in the XAML-change list.
				if (this.slideTemplateID != value.id)
				{
					this.slideTemplate = value;
					this.slideTemplateID = value.id;
					this.OnSlideTemplateChanged(EventArgs.Empty);
					this.OnPropertyChanged("SlideTemplate");
				}
			}
		}

		public PsalmTone PsalmTone
		{
			get
			{
				// The ID lookup runs only while the field is null. The field starts as
				// PsalmTone.Empty and the setter turns null into Empty.
				if (psalmTone == null)
				{
					psalmTone = Globals.Modules.FindPsalmTone(psalmToneID);
				}
				return psalmTone;
			}
			set
			{
				if (value == null)
				{
					value = LANROTOR.Data.PsalmTone.Empty;
				}
				// The instance is always stored, but a notification is raised only when the ID
				// differs. Swapping in another object with the same ID is silent.
				Guid ID = value.id;
				this.psalmTone = value;
				if (!this.psalmToneID.Equals(ID))
				{
					this.psalmToneID = ID;
					OnPropertyChanged("PsalmTone");
				}
			}
		}

		/// <summary>
		/// Gets or sets the SlideCaptionStyle for this element.  If the style is Default, then GetSlideCaptionStyle and <see cref="GroupFormat.CaptionName"/> may be pertinent.
		/// </summary>
		public SlideCaptionStyle SlideCaptionStyle
		{
			get
			{
				return this.slideCaptionStyle;
			}
			set
			{
				// Default here means "decide from the service format"; GetSlideCaptionStyle
				// performs that decision.
				if (this.slideCaptionStyle != value)
				{
					this.slideCaptionStyle = value;
					this.OnPropertyChanged("SlideCaptionStyle");
				}
			}
		}

		/// <summary>
		/// Get the SlideTextStylesheet that is actually used.
		/// This method will throw a NullReferenceException if SlideTemplate and MasterSlideTemplate are both Empty.
		/// </summary>
		public SlideTextStylesheet SlideTextStylesheet
		{
			get
			{
				// The stylesheet comes from the element's template, or from the service master
				// template when the element's template is Empty (see GetSlideTemplate).
				return this.GetSlideTemplate().Values;
			}
		}

		#region Dup / Compare members

		public override ElementT Clone()
		{
			// CopyValues is called with false so that packages are handled here. Each suggested
			// package is cloned, and adding it to the clone's collection attaches it to the clone.
			// The index is then copied straight into the field, so the clone fires no
			// package-change events and no veto applies.
			ElementT clone = base.Clone();
			CopyValues(this, clone, false);
			foreach (LiturgyElementPackage package in this.SuggestedPackages)
			{
				LiturgyElementPackage clonedPackage = package.Clone();
				clone.SuggestedPackages.Add(clonedPackage);
			}
			clone.selectedPackageIndex = this.selectedPackageIndex;
			return clone;
		}

		/// <summary>
		/// Determines if the passed object is equivalent to this LiturgyElementBase.
		/// </summary>
		/// <param name="obj">Object for evaluation.</param>
		/// <returns>True if the passed object is equivalent to this LiturgyElementBase.</returns>
		public bool IsEqualTo(object obj)
		{
			return this.IsEqualTo(obj as ElementT);
		}

		/// <summary>
		/// Determines if the passed object is equivalent to this LiturgyElementBase.
		/// </summary>
		/// <param name="that">LiturgyElementBase for evaluation.</param>
		/// <returns>True if the passed LiturgyElementBase is equivalent to this one.</returns>
		public virtual bool IsEqualTo(ElementT that)
		{
			// The checks run cheapest-first and stop at the first difference. Text must be
			// non-null, because Equals is called on it. The selected content name compared here is
			// the raw field, not the resolved SelectedContentName property.
			if (that == null) return false;
			if (this == that) return true;
			if (!this.Text.Equals(that.Text)) return false;
			if (!type.Equals(that.type)) return false;
			if (!commonElementID.Equals(that.commonElementID)) return false;
			if (!sharedRoleID.Equals(that.sharedRoleID)) return false;
			if (hideCaption != that.hideCaption) return false;
			if (!overrideDefaultSubcaption.Equals(that.overrideDefaultSubcaption)) return false;
			if (!customSubcaption.Equals(that.customSubcaption)) return false;
			if (!DataUtilities.AreValuesEqual(seasonsToHide, that.seasonsToHide)) return false;
			if (!silentRemoval.Equals(that.silentRemoval)) return false;
			if (!properName.Equals(that.properName)) return false;
			if (this.templatePackage != that.templatePackage) return false;
			if (!selectedPackageIndex.Equals(that.selectedPackageIndex)) return false;
			if (!object.Equals(selectedContentName, that.selectedContentName)) return false;
			if (!slideTemplateID.Equals(that.slideTemplateID)) return false;
			if (!DataUtilities.AreValuesEqual(excludedTimes, that.excludedTimes)) return false;
			if (this.selectedPackage != that.selectedPackage) return false;
			if (!this.slideCaptionStyle.Equals(that.slideCaptionStyle)) return false;
			if (!psalmToneID.Equals(that.psalmToneID)) return false;
			if (!isOptionSelected.Equals(that.isOptionSelected)) return false;
			if (!this.suggestedPackages.Compare(that.suggestedPackages)) return false;
			if (!this.permissions.Compare(that.permissions)) return false;
			return true;
		}

		#endregion
		#region Public methods

		/// <summary>
		/// Determine whether the given season is one of the seasons in the collection of seasons where this element should be omitted automatically.
		/// </summary>
		/// <param name="season"></param>
		/// <returns></returns>
		public bool OmitDuringSeason(Season season)
		{
			// Membership test on the array through LINQ Contains. An empty array omits the element
			// in no season.
			return this.SeasonsToHide.Contains(season);
		}

		public bool SelectPackage(int value)
		{
			// Reselecting the current index is a no-op and returns false. For example, going from
			// index 0 to 2 of three packages: handlers see old [0] and new [2], then the old
			// package is detached, the new one attached, the index set, and AfterPackageChanged
			// raised. The result is true.
			if (this.selectedPackageIndex == value)
			{
				return false;
			}

			var oldPackage = this.SelectedPackage;

			LiturgyElementPackage newPackage = null;
			if (value >= 0 && value < this.SuggestedPackages.Count)
			{
				newPackage = this.SuggestedPackages[value];
			}

			PackageCancelEventArgs e = new PackageCancelEventArgs(oldPackage, newPackage, false);
			this.OnBeforePackageChanged(e);
			// When a handler cancels, nothing is detached or stored and the method reports false.
			if (e.Cancel)
			{
				return false;
			}

			// The detached package remains in SuggestedPackages; only its Changed subscription,
			// owner and record attachment are removed.
			this.DetachLiturgyElementPackage(oldPackage);
			this.AttachLiturgyElementPackage(newPackage);

			this.selectedPackageIndex = value;
			this.OnAfterPackageChanged(EventArgs.Empty);
			return true;
		}

		public virtual void PopulateScriptureIndex(ScriptureIndex index)
		{
			IPackage package;
			// Every suggested package is indexed, not only the selected one. Entries whose Package
			// is null are skipped.
			for (int i = 0; i < this.SuggestedPackages.Count; i++)
			{
				package = this.SuggestedPackages[i].Package;
				if (package != null)
				{
					package.PopulateScriptureIndex(index);
				}
			}
		}

		public virtual void PopulateWordIndex(WordIndex index)
		{
			IPackage package;
			SharedRole role = this.SharedRole;
			for (int i = 0; i < this.SuggestedPackages.Count; i++)
			{
				package = this.SuggestedPackages[i].Package;
				if (package != null)
				{
					package.PopulateWordIndex(index);
					// The role name is added once for each non-null package, each time tagged with
					// the SharedRole key. With three packages and a role, AddText runs three
					// times.
					if (role != null && role != SharedRole.Empty)
					{
						index.AddText(role.Name, package, "SharedRole");
					}
				}
			}
		}

		public virtual bool TryFindingPackage(Guid id, out bool isTemplatePackage, ref IPackage package)
		{
			isTemplatePackage = false;
			LiturgyElementPackage suggestedPackage;
			IPackage linkedPackage;
			// Suggested packages are searched first, so an ID present both there and as the
			// template returns the suggested one with isTemplatePackage false. The ref argument is
			// left untouched when nothing matches.
			for (int i = 0; i < this.SuggestedPackages.Count; i++)
			{
				suggestedPackage = this.SuggestedPackages[i];
				linkedPackage = suggestedPackage.Package;
				if (linkedPackage != null)
				{
					if (linkedPackage.PackageID.Equals(id))
					{
						package = linkedPackage;
						return true;
					}
				}
			}

			linkedPackage = (this.templatePackage == null ? null : this.templatePackage.Package);
			if (linkedPackage != null)
			{
				if (linkedPackage.PackageID.Equals(id))
				{
					package = linkedPackage;
					isTemplatePackage = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Get a UsedContentPackageCollection referring to all the packages that this element uses.  This will not include any packages in the element's children.
		/// </summary>
		/// <returns>An instance of UsedContentPackageCollection.</returns>
		public UsedContentPackageCollection GetUsedContentPackages()
		{
			UsedContentPackageCollection usedPackages = new UsedContentPackageCollection();
			// Only the selected package of this element is collected, not those of its children.
			this.GetUsedContentPackages(usedPackages, false);
			return usedPackages;
		}

		/// <summary>
		/// Get a UsedContentPackageCollection referring to all the packages that this element uses, and optionally all child elements.
		/// </summary>
		/// <param name="usedPackages"></param>
		/// <param name="includeChildren"></param>
		public void GetUsedContentPackages(UsedContentPackageCollection usedPackages, bool includeChildren)
		{
			// Uses SelectedPackage rather than the actual package, together with the content name
			// derived from it. Children are visited in collection order, each recursing depth
			// first.
			LiturgyElementPackage package = this.SelectedPackage;
			if (package != null)
			{
				package.GetUsedContentPackages(usedPackages, this.GetActualContentName(package));
			}
			if (includeChildren)
			{
				CollectionT elements = this.Elements;
				ElementT element;
				for (int i = 0; i < elements.Count; i++)
				{
					element = elements[i];
					element.GetUsedContentPackages(usedPackages, includeChildren);
				}
			}
		}

		/// <summary>
		/// Get a value indicating whether information of the specified type should be included in printed and presented materials.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public bool GetIsVisible(LiturgyElementType type)
		{
			// The first matching category wins, in the order hymn, reading, proper, liturgy. A
			// type with none of these flags is always visible.
			ServiceFormat format = this.ServiceFormat;
			if (type.IsHymn)
			{
				return format.HymnFormat.IsVisible;
			}
			if (type.IsReading)
			{
				return format.ReadingFormat.IsVisible;
			}
			if (type.IsProper)
			{
				return format.ProperFormat.IsVisible;
			}
			if (type.IsLiturgy)
			{
				return format.LiturgyFormat.IsVisible;
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Creates an XdmlPackage of the element, basically adding a heading, subcaption, possibly a caption, and the element content package itself
		/// </summary>
		public XdmlPackage ToXamlPackage()
		{
			return this.ToXamlPackage((FormattingToken)null);
		}

		/// <summary>
		/// Creates an XdmlPackage of the element, basically adding a heading, subcaption, possibly a caption, and the element content package itself
		/// </summary>
		public XdmlPackage ToXamlPackage(FormattingToken token)
		{
			// All appends sit between BeginChanges and CommitChanges. When the type is not
			// visible, an empty package is still committed and returned.
			XdmlPackage xdmlPackage = XdmlPackage.Create(true);

			xdmlPackage.BeginChanges();
			LiturgyElementType type = this.FunctionalType;
			if (GetIsVisible(type))
			{
				if (token is PresentationFormattingToken)
				{
					// Slides take the foreground colour from the Body style of the slide
					// stylesheet, defaulting to black, and get no heading, caption or Body
					// wrapper.
					SlideTextStylesheet stylesheet = this.SlideTextStylesheet;
					var body = (SlideTextStyle)stylesheet["Body"];
					xdmlPackage.ForegroundColor = body == null ? System.Windows.Media.Colors.Black : body.Color;
					xdmlPackage.MaximumDPI = Globals.Preferences.SlideMaxDPI;
				}
				else
				{
					// Print output uses the owner's or the preference stylesheet. Unlike the slide
					// branch, it requires a Body style to exist.
					PrintTextStylesheet stylesheet = this.Stylesheet;
					xdmlPackage.ForegroundColor = stylesheet["Body"].Color;
					xdmlPackage.MaximumDPI = Globals.Preferences.BulletinMaxDPI;

					// heading:
					if ((type == LiturgyElementTypes.Heading) || (type == LiturgyElementTypes.Rite))
					{
						// Headings and rites render the element name through the heading style's
						// text transformations, or unchanged when the stylesheet has no heading
						// style.
						PrintTextStyle transformation = stylesheet[PrintStyleNames.Heading];
						xdmlPackage.AppendXaml("<Heading>");
						xdmlPackage.AppendXaml("<Paragraph><Run>");
						xdmlPackage.AppendText(transformation == null ? this.Name : transformation.ApplyTextTransformations(this.Name));
						xdmlPackage.AppendXaml("</Run></Paragraph>");
						xdmlPackage.AppendXaml("</Heading>");
					}
					else if (type == LiturgyElementTypes.Rubric)
					{
						PrintTextStyle transformation = stylesheet[PrintStyleNames.Rubric];
						xdmlPackage.AppendXaml("<Rubric>");
						xdmlPackage.AppendXaml("<Paragraph><Run>");
						xdmlPackage.AppendText(transformation == null ? this.Name : transformation.ApplyTextTransformations(this.Name));
						xdmlPackage.AppendXaml("</Run></Paragraph>");
						xdmlPackage.AppendXaml("</Rubric>");
					}
					else
					{
						// the caption:
						string caption = GetCaption();
						// When GetCaption yields null, the whole Caption block is skipped, and
						// with it the subcaption, which is written only inside that paragraph.
						if (caption != null)
						{
							PrintTextStyle transformation = stylesheet[PrintStyleNames.Caption];
							xdmlPackage.AppendXaml("<Caption>");
							xdmlPackage.AppendXaml("<Paragraph>");
							// The subcaption is appended inside the caption paragraph ahead of the
							// caption run.
							WriteSubcaptionToXamlPackage(token, xdmlPackage);
							xdmlPackage.AppendXaml("<Run>");
							xdmlPackage.AppendText(transformation == null ? caption : transformation.ApplyTextTransformations(caption));
							xdmlPackage.AppendXaml("</Run></Paragraph>");
							xdmlPackage.AppendXaml("</Caption>");
						}
					}

					// body:
					xdmlPackage.AppendXaml("<Body>");
				}

				bool anyStanzaWritten = WriteContentToXamlPackage(xdmlPackage, type, token);
				if (!(token is PresentationFormattingToken))
				{
					if (anyStanzaWritten)
					{
						CopyrightCollection copyrights = this.GetUsedCopyrights();
						if (copyrights.Count > 0)
						{
							xdmlPackage.AppendXaml("<Paragraph><Copyright><LineBreak/>");
							xdmlPackage.AppendXaml(this.GetCopyrightXaml(copyrights));
							xdmlPackage.AppendXaml("</Copyright></Paragraph>");
						}
					}
					xdmlPackage.AppendXaml("<Paragraph></Paragraph>");

					xdmlPackage.AppendXaml("</Body>");
				}
			}
			xdmlPackage.CommitChanges();
			return xdmlPackage;
		}

		/// <summary>
		/// Writes the element's content (its package stack) without heading, caption or
		/// copyright, as slides show it.
		/// </summary>
		public void WriteContentToXamlPackage(XdmlPackage xdmlPackage)
		{
			WriteContentToXamlPackage(xdmlPackage, this.FunctionalType, new PresentationFormattingToken());
		}

		/// <summary>
		/// Writes the element's package stack; true when any stanza was written.
		/// </summary>
		private bool WriteContentToXamlPackage(XdmlPackage xdmlPackage, LiturgyElementType type, FormattingToken token)
		{
			bool anyStanzaWritten = false;
			// The type passed in, normally FunctionalType, decides whether any content is written.
			// Non-content types return false.
			if (type.ExpectsContent)
			{
				LiturgyElementPackage selectedPackage = this.ActualSelectedPackage;
				ReadingPackage readingPackage = selectedPackage == null ? null : selectedPackage.Package as ReadingPackage;
				Pericope pericope = readingPackage == null ? null : readingPackage.Pericope;
				// The book and chapter replacements are pushed for the duration of AppendStack and
				// popped afterwards. For a package that is not a reading, both are replaced with
				// empty text. The two pushes must stay matched by the two pops.
				xdmlPackage.PushReplacePattern(new StringReplacePattern("#book#", pericope == null ? "" : pericope.BookName));
				xdmlPackage.PushReplacePattern(new StringReplacePattern("#chapter:ordinal#", pericope == null ? "" : pericope.FirstChapter.ToOrdinal()));
				// package
				Stack<LiturgyElementPackage> stack = this.GetPackageStack();
				anyStanzaWritten = xdmlPackage.AppendStack(this, stack, token);
				xdmlPackage.PopReplacePattern();
				xdmlPackage.PopReplacePattern();
			}
			return anyStanzaWritten;
		}

		public string GetCaption()
		{
			// The group format is chosen by package kind in the order hymn, proper, reading, then
			// liturgy. With no package, the caption stays the element name. The caption source may
			// then null the caption, replace it with the package name, or join both. For example,
			// name A and package B with Both give "A: B". Finally, visibility Hide clears it, Show
			// restores the name if it was cleared, and otherwise HideCaption decides when it is
			// set.
			string originalCaption = this.Name;
			string caption = originalCaption;
			LiturgyElementPackage selectedPackage = this.ActualSelectedPackage;
			ServiceFormat format = this.ServiceFormat;
			GroupFormat groupFormat = null;
			if (selectedPackage != null)
			{
				if (selectedPackage.IsHymn)
				{
					groupFormat = format.HymnFormat;
				}
				else if (selectedPackage.IsProper)
				{
					groupFormat = format.ProperFormat;
				}
				else if (selectedPackage.IsReading)
				{
					groupFormat = format.ReadingFormat;
				}
				else
				{
					groupFormat = format.LiturgyFormat;
				}
			}

			if (groupFormat != null)
			{
				switch (groupFormat.CaptionName)
				{
					case CaptionNameSource.None:
						caption = null;
						break;
					case CaptionNameSource.PackageName:
						caption = selectedPackage.Name;
						break;
					case CaptionNameSource.Both:
						caption = caption + ": " + selectedPackage.Name;
						break;
				}
			}

			if (groupFormat != null)
			{
				if (groupFormat.CaptionVisibility == CaptionVisibility.Hide)
				{
					caption = null;
				}
				else if (groupFormat.CaptionVisibility == CaptionVisibility.Show)
				{
					if (caption == null)
					{
						caption = this.Name;
					}
				}
				else if (this.HideCaption.HasValue)
				{
					if (this.HideCaption.Value)
					{
						caption = null;
					}
					else if (caption == null)
					{
						caption = this.Name;
					}
				}
			}
			return caption;
		}

		/// <summary>
		/// The caption as GetCaption() gives it; with includeHidden a hidden caption falls back
		/// to the element's name.
		/// </summary>
		public string GetCaption(bool includeHidden)
		{
			// Turns a hidden caption back into the element name, for places that list every
			// element.
			string caption = GetCaption();
			return caption == null && includeHidden ? this.Name : caption;
		}

		public string GetSubcaption()
		{
			// Headings and rubrics never get a subcaption, even with an override. Rites are not
			// excluded. The package kind order here is reading, hymn, proper, then liturgy.
			LiturgyElementType type = this.FunctionalType;

			if ((type == LiturgyElementTypes.Heading) || (type == LiturgyElementTypes.Rubric))
			{
				return null;
			}
			if (this.OverrideDefaultSubcaption)
			{
				return this.CustomSubcaption;
			}

			LiturgyElementPackage package = this.ActualSelectedPackage;
			if (package == null)
			{
				return null;
			}

			ServiceFormat format = this.ServiceFormat;
			if (package.IsReading)
			{
				return format.ReadingFormat.Subcaption;
			}
			if (package.IsHymn)
			{
				return format.HymnFormat.Subcaption;
			}
			if (package.IsProper)
			{
				return format.ProperFormat.Subcaption;
			}
			return format.LiturgyFormat.Subcaption;
		}

		public void GetAssociatedRecords(AssociatedRecordCollection associatedRecords)
		{
			this.GetAssociatedRecords(associatedRecords, false);
		}

		/// <summary>
		/// Populates a collection of all Records associatd with Packages of the given type
		/// </summary>
		/// <param name="associatedRecords"></param>
		public virtual void GetAssociatedRecords(AssociatedRecordCollection associatedRecords, bool doRecursive)
		{
			// Collects records from every suggested package and from this element's own template
			// package. A valid common element is added as a Link. Children are included only when
			// doRecursive is true.
			this.SuggestedPackages.GetAssociatedRecords(associatedRecords);
			LiturgyElementPackage package = this.TemplatePackage;
			if (package != null)
			{
				package.GetAssociatedRecords(associatedRecords);
			}
			if (this.RefersToValidCommonElement)
			{
				associatedRecords.Add(new AssociatedRecord() { Association = Association.Link, Record = this.CommonElement });
			}
			if (doRecursive)
			{
				CollectionT children = this.Elements;
				foreach ( ElementT child in children)
				{
					child.GetAssociatedRecords(associatedRecords, true);
				}
			}
		}

		/// <summary>
		/// Get the copyright information for the current element, as a Xaml string.
		/// </summary>
		/// <returns></returns>
		public string GetCopyrightXaml()
		{
			return this.GetCopyrightXaml(this.GetUsedCopyrights());
		}

		/// <summary>
		/// Get the copyright information for the current element, as a Xaml string.
		/// </summary>
		/// <param name="usedCopyrights"></param>
		/// <returns></returns>
		public string GetCopyrightXaml(CopyrightCollection usedCopyrights)
		{
			LiturgyElementPackage package = this.ActualSelectedPackage;
			return usedCopyrights.ToXaml(package == null ? null : package.SelectedStanzas, this.Permissions, true);
		}

		/// <summary>
		/// Gets a collection of copyright objects that pertain to any content in this element that has copyright information.
		/// </summary>
		/// <returns></returns>
		public CopyrightCollection GetUsedCopyrights()
		{
			// With no actual package, this returns a new empty collection, so callers such as
			// HasCopyrightInfo can read Count directly.
			LiturgyElementPackage package = this.ActualSelectedPackage;
			if (package == null)
			{
				return new CopyrightCollection();
			}
			ContentName name = this.GetActualContentName(package);
			return package.GetUsedCopyrights(name);
		}

		/// <summary>
		/// Gets the ContentName that should be used in selecting the package content for presentation.
		/// </summary>
		/// <returns></returns>
		public virtual ContentName GetActualContentName(LiturgyElementPackage lep)
		{
			// Default is a sentinel meaning "the package's text content": with a package it maps
			// to that package's Text content name, and without one it maps to null. Reading
			// SelectedContentName here also completes any pending name loaded from XML.
			if (this.SelectedContentName == ContentName.Default)
			{
				if (lep == null)
				{
					return null;
				}
				return lep.GetContentName(ContentType.Text);
			}
			return this.SelectedContentName;
		}

		/// <summary>
		/// Gets the SlideTemplate that should be used in formatting the selected package for presentation.
		/// </summary>
		/// <returns></returns>
		public SlideTemplate GetSlideTemplate()
		{
			// An element-level template wins. Empty defers to the master template of the owning
			// Service. When the owner is not a Service, Empty is returned unchanged.
			SlideTemplate template = this.SlideTemplate;

			if (template == SlideTemplate.Empty)
			{
				Service service = this.Owner as Service;
				if (service != null)
				{
					template = service.Settings.MasterSlideTemplate;
				}
			}

			return template;
		}

		/// <summary>
		/// Gets the SlideCaptionStyle that applies to this element and its associated package.
		/// </summary>
		public SlideCaptionStyle GetSlideCaptionStyle()
		{
			// An explicit style wins. Otherwise the caption source of the package's group (checked
			// as hymn, liturgy, proper, reading) decides: None maps to SlideCaptionStyle.None, and
			// anything else, or having no package, maps to All.
			SlideCaptionStyle captionStyle = this.SlideCaptionStyle;
			if (captionStyle != SlideCaptionStyle.Default)
			{
				return captionStyle;
			}
			LiturgyElementPackage selectedPackage = this.ActualSelectedPackage;
			if (selectedPackage != null)
			{
				CaptionNameSource captionName = CaptionNameSource.ElementName;
				ServiceFormat format = this.ServiceFormat;
				if (selectedPackage.IsHymn)
				{
					captionName = format.HymnFormat.CaptionName;
				}
				else if (selectedPackage.IsLiturgy)
				{
					captionName = format.LiturgyFormat.CaptionName;
				}
				else if (selectedPackage.IsProper)
				{
					captionName = format.ProperFormat.CaptionName;
				}
				else if (selectedPackage.IsReading)
				{
					captionName = format.ReadingFormat.CaptionName;
				}
				if (captionName == CaptionNameSource.None)
				{
					return SlideCaptionStyle.None;
				}
			}
			return SlideCaptionStyle.All;
		}

		#region Static members

		public static void CopyValues(ILiturgyElement source, ILiturgyElement dest, bool copyPackages)
		{
			// Copying goes through the interface properties, so every setter on dest raises its
			// usual notifications and CommonElement re-subscribes its handlers. Reading
			// SelectedContentName on source also completes its pending loaded name.
			dest.Type = source.Type;
			dest.Name = source.Name;
			dest.CommonElement = source.CommonElement;
			dest.HideCaption = source.HideCaption;
			dest.IsOptionSelected = source.IsOptionSelected;
			dest.ProperName = source.ProperName;
			dest.SeasonsToHide = source.SeasonsToHide;
			dest.SelectedContentName = source.SelectedContentName;
			dest.SharedRoleID = source.SharedRoleID;
			dest.SilentRemoval = source.SilentRemoval;
			dest.OverrideDefaultSubcaption = source.OverrideDefaultSubcaption;
			dest.CustomSubcaption = source.CustomSubcaption;

			if (copyPackages)
			{
				// The template package instance itself is assigned, so dest's setter takes
				// ownership of it. Suggested packages, by contrast, are cloned. Existing packages
				// in dest are not cleared, and the copied index is applied through SelectPackage,
				// where it can be vetoed.
				dest.TemplatePackage = source.TemplatePackage;
				foreach (LiturgyElementPackage package in source.SuggestedPackages)
				{
					dest.SuggestedPackages.Add(package.Clone());
				}
				dest.SelectedPackageIndex = source.SelectedPackageIndex;
			}
		}

		#endregion

		protected void RemoveLectionarySuppliedPackages()
		{
			LiturgyElementPackage package;
			IPackage iPackage;
			// The index advances only when nothing was removed, because RemoveAt shifts the next
			// item into position i. For example, [A not supplied by service, B non-proper, C
			// supplied] becomes [B, C]. Only one level of provider is unwrapped before the
			// proper-package test. Removal detaches the package through UnassimilateItem.
			for (int i = 0; i < this.SuggestedPackages.Count; )
			{
				package = this.SuggestedPackages[i];
				iPackage = package.Package;
				if (iPackage is IPackageProvider)
				{
					iPackage = ((IPackageProvider)iPackage).Package;
				}
				if (iPackage is IProperPackage)
				{
					if (!((IProperPackage)iPackage).WasSuppliedByService)
					{
						SuggestedPackages.RemoveAt(i);
						continue;
					}
				}
				i++;
			}
		}

		protected void package_Changed(object sender, EventArgs e)
		{
			// Any Changed event from an attached package is treated as a package change, so the
			// reading rename and family notification run again.
			this.OnAfterPackageChanged(e);
		}

		private void suggestedPackages_CollectionChanged(object sender, RENVATRA.CollectionChangedEventArgs e)
		{
			// Any add, remove or reorder in the collection surfaces as a SuggestedPackages
			// property change. That name is not in the XAML-change list.
			this.OnPropertyChanged("SuggestedPackages");
		}

		private void suggestedPackages_AssimilateItem(object sender, AssimilateItemEventArgs<LiturgyElementPackage> e)
		{
			this.AttachLiturgyElementPackage(e.Item);
		}

		private void suggestedPackages_UnassimilateItem(object sender, AssimilateItemEventArgs<LiturgyElementPackage> e)
		{
			this.DetachLiturgyElementPackage(e.Item);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			// Raised before the base handling, under the Name property name, which is in the
			// XAML-change list.
			this.OnPropertyChanged("Name");
			base.OnTextChanged(e);
		}

		/// <summary>
		/// Append the subcaption to the xdmlPackage.
		/// </summary>
		/// <param name="xdmlPackage"></param>
		public void WriteSubcaptionToXamlPackage(FormattingToken token, XdmlPackage xdmlPackage)
		{
			// Nothing is written when there is no subcaption. Otherwise the subcaption text is
			// appended while replace patterns built from the actual package, covering page number,
			// package name, selected stanzas and pericope, are in effect.
			string subcaption = this.GetSubcaption();
			if (subcaption == null)
			{
				return;
			}

			LiturgyElementPackage package = this.ActualSelectedPackage;
			xdmlPackage.PushReplacePattern(new PageNumberReplacePattern(package));
			xdmlPackage.PushReplacePattern(new PackageNameReplacePattern(package));
			xdmlPackage.PushReplacePattern(new SelectedStanzasReplacePattern(package));
			xdmlPackage.PushReplacePattern(new PericopeReplacePattern(package));
			xdmlPackage.AppendXaml("<Figure><Paragraph>");
			xdmlPackage.AppendXaml("<Subcaption>");
			xdmlPackage.AppendText(subcaption);
			xdmlPackage.AppendXaml("</Subcaption>");
			xdmlPackage.AppendXaml("</Paragraph></Figure>");
			xdmlPackage.PopReplacePattern();
			xdmlPackage.PopReplacePattern();
			xdmlPackage.PopReplacePattern();
		}

		protected virtual void PopulateTemplateStack(Stack<LiturgyElementPackage> stack)
		{
		}

		protected void DetachLiturgyElementPackage(LiturgyElementPackage package)
		{
			// The Changed handler is removed before the owner is cleared and the record detached.
			// A null package is ignored, which lets SelectPackage pass an empty selection.
			if (package != null)
			{
				package.Changed -= package_Changed;
				package.Owner = null;
				package.Detach();
			}
		}

		protected internal void AttachLiturgyElementPackage(LiturgyElementPackage package)
		{
			// A package is attached to the record only while this element is attached; otherwise
			// OnAttached attaches the whole collection later. The owner is set last.
			if (package != null)
			{
				package.Changed += this.package_Changed;
				if (this.IsAttached)
				{
					package.Attach(this.Record);
				}
				package.Owner = this;
			}
		}

		/// <summary>
		/// Called when this.SelectedPackage has a new value.
		/// </summary>
		protected virtual void OnAfterPackageChanged(EventArgs e)
		{
			// When ProperName is Old Testament and the selected package's name parses as a valid
			// pericope, the element is renamed by book number: 40 or above gives First Reading,
			// lower gives Old Testament Reading. The Epistle case below uses 44 or below for
			// Second Reading, otherwise Epistle. Names that fail to parse leave the name
			// unchanged.
			if ((ProperName == "Old Testament") && (this.SelectedPackage != null))
			{
				Pericope pericope = Pericope.Parse(this.SelectedPackage.Name);
				if (pericope.IsValid)
				{
					string newName;
					if (pericope.Book >= 40)
					{
						newName = First;
					}
					else
					{
						newName = OldTestament;
					}
					// This sets the name through base.Text, so OnTextChanged still raises "Name"
					// and the produced XAML is marked as changed.
					base.Text = newName;
				}
			}
			if ((ProperName == Epistle) && (this.SelectedPackage != null))
			{
				Pericope pericope = Pericope.Parse(this.SelectedPackage.Name);
				if (pericope.IsValid)
				{
					string newName;
					if (pericope.Book <= 44)
					{
						newName = Second;
					}
					else
					{
						newName = Epistle;
					}
					base.Text = newName;
				}
			}
			// Subscribers run after any rename, so they see the final name.
			if (this.AfterPackageChanged != null)
			{
				this.AfterPackageChanged(this, e);
			}
			// The containing collection is told that a package changed, with this element as the
			// argument, before the SelectedPackage property change is raised.
			if (this.Family != null)
			{
				CollectionT family = this.Family;
				family.OnStaticPackageChanged(new TreeView4EventArgs(this));
			}
			this.OnPropertyChanged("SelectedPackage");
		}

		/// <summary>
		/// Called when this.SelectedPackage is about to have a new value.
		/// </summary>
		protected virtual void OnBeforePackageChanged(PackageCancelEventArgs e)
		{
			// Handlers can set Cancel on the arguments; SelectPackage checks it right after this
			// returns.
			if (this.BeforePackageChanged != null)
			{
				BeforePackageChanged(this, e);
			}
		}

		private void OnOptionSelectedChanged(EventArgs e)
		{
			if (this.OptionSelectedChanged != null)
			{
				this.OptionSelectedChanged(this, e);
			}
			this.OnPropertyChanged("IsOptionSelected");
		}

		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Base notification runs first. XamlChanged follows only when the name maps to true.
			// Null and false both suppress it, so subclasses extend the list by overriding the
			// method below.
			base.OnPropertyChanged(e);
			bool? xamlChange = DoesPropertyChangeIndicateXamlChange(e.PropertyName);
			if (xamlChange.HasValue && xamlChange.Value)
			{
				this.OnXamlChanged(e);
			}
		}

		/// <summary>
		/// Called by OnPropertyChanged to determine whether the specified property change indicates a change in the Xaml this element produces.
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns>If the data represented by the given propertyName is known to not affect the xaml, then returns false.  If a change in the given property will affect the xaml, it returns true.  If unknown, returns null.</returns>
		protected virtual bool? DoesPropertyChangeIndicateXamlChange(string propertyName)
		{
			// Names not listed, such as Type, SharedRole, SeasonsToHide, SilentRemoval, ProperName
			// and SlideTemplate, return null and so raise no XamlChanged here.
			switch (propertyName)
			{
				case "CustomSubcaption":
				case "HideCaption":
				case "IncludeAntiphon":
				case "IncludeChantPointing":
				case "IncludeContext":
				case "IncludeGloriaPatri":
				case "IncludeHeadings":
				case "IncludeSelahs":
				case "IncludeStanzaNumbers":
				case "IncludeVerseNumbers":
				case "IncludeWordsOfChristInRed":
				case "Name":
				case "OverrideDefaultSubcaption":
				case "SelectedContentName":
				case "SelectedPackage":
				case "TemplatePackage":
					return true;
				default:
					return null;
			}
		}

		private void commonElement_Deleted(object sender, EventArgs e)
		{
			// Clearing the link through the setter unsubscribes both handlers and sets the stored
			// ID to Guid.Empty, so later saves no longer carry the link. The rendered output is
			// then flagged as changed.
			this.CommonElement = null;
			this.OnXamlChanged(e);
		}

		private void commonElement_AfterFieldChanged(object sender, RecordFieldChangedEventArgs e)
		{
			// Any field change on the linked record may alter this element's rendering, so no
			// field filtering is done.
			this.OnXamlChanged(EventArgs.Empty);
		}

		private Stack<LiturgyElementPackage> GetPackageStack()
		{
			// Pushes the non-empty actual selected package first, then whatever subclasses add,
			// then the non-empty template package, taken from the linked data when the link is
			// valid. Being a stack, the last push comes out first. For example, selected S and
			// template T give T on top and S beneath. Empty packages are skipped.
			Stack<LiturgyElementPackage> packages = new Stack<LiturgyElementPackage>();

			// exposed package in element
			LiturgyElementPackage exposedPackage = this.ActualSelectedPackage;
			if (exposedPackage != null && !exposedPackage.IsEmpty) packages.Push(exposedPackage);

			// next template package
			PopulateTemplateStack(packages);

			// next template package
			if (RefersToValidCommonElement)
			{
				LiturgyElement data = CommonElementData;
				LiturgyElementPackage templatePackage = (data == null ? null : data.TemplatePackage);
				if (templatePackage != null && !templatePackage.IsEmpty) packages.Push(templatePackage);
			}
			else
			{
				LiturgyElementPackage templatePackage = this.TemplatePackage;
				if (templatePackage != null && !templatePackage.IsEmpty) packages.Push(templatePackage);
			}
			return packages;
		}

		protected void OnXamlChanged(EventArgs e)
		{
			// Subscribers always receive EventArgs.Empty, whatever arguments were passed in.
			if (this._xamlChanged != null)
				this._xamlChanged(this, System.EventArgs.Empty);
		}

		public void XamlChanged()
		{
			// Lets outside code force a rebuild of the rendered output without changing any
			// property.
			this.OnXamlChanged(EventArgs.Empty);
		}

		#region Explicit Interface Implementations

		ILiturgyElementCollection ILiturgyElement.Elements
		{
			get
			{
				return this.Elements;
			}
		}

		#region IServiceFormat Properties

		bool IServiceFormat.IncludeChantPointing
		{
			get
			{
				// The element's own setting wins, and unset falls back to the service format. For
				// example, IncludeChantPointing unset with a format value of true gives true.
				bool? includeChantPointing = this.IncludeChantPointing;
				if (includeChantPointing.HasValue) return includeChantPointing.Value;
				return this.ServiceFormat.IncludeChantPointing;
			}
		}

		bool IServiceFormat.IncludeHeadings
		{
			get
			{
				bool? includeHeadings = this.IncludeHeadings;
				if (includeHeadings.HasValue) return includeHeadings.Value;
				return this.ServiceFormat.IncludeHeadings;
			}
		}

		bool IServiceFormat.IncludeSelahs
		{
			get
			{
				bool? includeSelahs = this.IncludeSelahs;
				if (includeSelahs.HasValue) return includeSelahs.Value;
				return this.ServiceFormat.IncludeSelahs;
			}
		}

		bool IServiceFormat.IncludeStanzaNumbers
		{
			get
			{
				bool? includeStanzaNumbers = this.IncludeStanzaNumbers;
				if (includeStanzaNumbers.HasValue) return includeStanzaNumbers.Value;
				return this.ServiceFormat.IncludeStanzaNumbers;
			}
		}

		bool IServiceFormat.IncludeVerseNumbers
		{
			get
			{
				bool? includeVerseNumbers = this.IncludeVerseNumbers;
				if (includeVerseNumbers.HasValue) return includeVerseNumbers.Value;
				return this.ServiceFormat.IncludeVerseNumbers;
			}
		}

		bool IServiceFormat.IncludeWordsOfChristInRed
		{
			get
			{
				bool? includeWordsOfChristInRed = this.IncludeWordsOfChristInRed;
				if (includeWordsOfChristInRed.HasValue) return includeWordsOfChristInRed.Value;
				return this.ServiceFormat.IncludeWordsOfChristInRed;
			}
		}

		GroupFormat IServiceFormat.HymnFormat
		{
			get
			{
				// Group formats have no element-level override; they always come from the
				// effective ServiceFormat.
				return this.ServiceFormat.HymnFormat;
			}
		}

		GroupFormat IServiceFormat.LiturgyFormat
		{
			get
			{
				return this.ServiceFormat.LiturgyFormat;
			}
		}

		GroupFormat IServiceFormat.ProperFormat
		{
			get
			{
				return this.ServiceFormat.ProperFormat;
			}
		}

		GroupFormat IServiceFormat.ReadingFormat
		{
			get
			{
				return this.ServiceFormat.ReadingFormat;
			}
		}

		#endregion

		#endregion

		private PrintTextStylesheet Stylesheet
		{
			get
			{
				// The owner's stylesheet is preferred, then the preference stylesheet. Its Values
				// are returned as the print stylesheet.
				ILiturgyElementOwner owner = this.Owner;
				Stylesheet stylesheet = (owner == null ? null : owner.Stylesheet);
				if (stylesheet == null)
				{
					stylesheet = Globals.Preferences.Stylesheet;
				}
				return stylesheet.Values;
			}
		}

		protected override List<string> Properties
		{
			get
			{
				// Adds TemplatePackage to the XML-serialized object properties; GetProperty and
				// TrySettingProperty below handle that name.
				List<string> properties = base.Properties;
				properties.Add("TemplatePackage");
				return properties;
			}
		}

		protected override IXmlObject GetProperty(string name)
		{
			switch (name)
			{
				case "TemplatePackage":
					return this.templatePackage;
			}
			return base.GetProperty(name);
		}

		/// <summary>
		/// Gets or creates a new IXmlObject of the given type.  Subclasses should overrid this method to manage the objects they store in properties.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="typeName"></param>
		/// <returns></returns>
		protected override bool TrySettingProperty(string name, string typeName, object context, out IXmlObject o)
		{
			switch (name)
			{
				case "TemplatePackage":
					// The package is created straight into the field during loading, which
					// bypasses the TemplatePackage setter and its notification. The context is
					// passed as an IModuleRecord, or as null when it is not one.
					bool success = LiturgyElementPackage.TryCreatingPackage(typeName, context as IModuleRecord, out this.templatePackage);
					o = this.templatePackage;
					return success;
			}
			return base.TrySettingProperty(name, typeName, context, out o);
		}

		protected override Dictionary<string, IXmlCollection> Collections
		{
			get
			{
				Dictionary<string, IXmlCollection> dictionary = base.Collections;
				// Registers the suggested packages under the SuggestedPackages key so they are
				// saved and loaded with the element.
				dictionary.Add("SuggestedPackages", this.suggestedPackages);
				return dictionary;
			}
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection attributes = base.ToAttributes();
			attributes.AddAttribute("Type", type.Key);
			attributes.AddAttribute("Name", this.Name);
			// IsOptionSelected is written only for an option that is selected, so an unselected
			// option simply has no attribute.
			attributes.AddAttributeIf("IsOptionSelected", this.isOptionSelected.ToString(), this.IsOption && this.isOptionSelected);
			if (this.hideCaption != null) attributes.AddAttribute("HideCaption", hideCaption.Value);
			attributes.AddAttributeIf("SharedRoleID", this.sharedRoleID, (!this.sharedRoleID.Equals(Guid.Empty)));
			// The common-element ID is saved whenever it is set, also when its module is not
			// loaded now, so the link is kept for when it is.
			attributes.AddAttributeIf("CommonElementID", commonElementID, !this.commonElementID.Equals(Guid.Empty));
			attributes.AddAttributeIf("ProperName", properName, this.UseProperName);
			// Reading SelectedContentName here completes any pending loaded name. Default is
			// omitted, and on load a missing attribute leaves the field at its Default initial
			// value.
			if (this.SelectedContentName != null && this.SelectedContentName != ContentName.Default)
			{
				attributes.AddAttribute("SelectedContentName", this.SelectedContentName.Name);
			}
			if (overrideDefaultSubcaption)
			{
				attributes.AddAttribute("OverrideDefaultSubcaption", overrideDefaultSubcaption.ToString());
				attributes.AddAttributeIf("CustomSubcaption", customSubcaption, (customSubcaption.Length > 0));
			}
			if (this.ExpectsContent)
			{
				// Seasons are written unless the array is empty or holds just Season.None.
				attributes.AddAttributeIf("SeasonsToHide", this.seasonsToHide, (seasonsToHide.Length > 0 && !(seasonsToHide.Length == 1 && seasonsToHide[0] == Season.None)));
				attributes.AddAttributeIf("SilentRemoval", true, this.silentRemoval);
				// Saving has a side effect: when packages exist but no valid one is selected, the
				// field is set to 0 without raising any events. For example, two packages with
				// index -1 are saved, and left in memory, as index 0.
				if (this.SuggestedPackages.Count > 0 && this.SelectedPackage == null)
				{
					this.selectedPackageIndex = 0;
				}
				attributes.AddAttributeIf("SelectedPackageIndex", this.selectedPackageIndex, (this.selectedPackageIndex >= 0));
			}
			return attributes;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			// Attributes are written straight into fields, so loading raises no notifications.
			// Name is the exception, because it goes through Text. Returning false reports an
			// unparsable value.
			switch (attribute.Name)
			{
				case "CommonElementID":
					if (!attribute.TryParseGuid(ref commonElementID))
					{
						return false;
					}
					return true;
				case "CustomSubcaption":
					customSubcaption = attribute.Value;
					return true;
				case "HideCaption":
					bool hide = false;
					if (!attribute.TryParseBoolean(ref hide))
					{
						return false;
					}
					hideCaption = hide;
					return true;
				case "IsOptionSelected":
					return attribute.TryParseBoolean(ref isOptionSelected);
				case "Name":
					this.Name = attribute.Value;
					return true;
				case "OverrideDefaultSubcaption":
					return attribute.TryParseBoolean(ref this.overrideDefaultSubcaption);
				case "ProperName":
					this.properName = attribute.Value;
					return true;
				case "SeasonsToHide":
					string[] days = null;
					if (!attribute.TryParseStrings(ref days))
					{
						return false;
					}
					// Each stored string is parsed on its own with Season.Parse, in the saved
					// order.
					this.seasonsToHide = new Season[days.Length];
					for (int i = 0; i < days.Length; i++)
					{
						this.seasonsToHide[i] = Season.Parse(days[i]);
					}
					return true;
				case "SelectedContentName":
					// Stored as raw text and resolved on the first read of SelectedContentName.
					this._loadedSelectedContentName = attribute.Value;
					return true;
				case "SelectedPackageIndex":
					if (!attribute.TryParseInt32(ref selectedPackageIndex))
					{
						return false;
					}
					// Attaches whatever package sits at that index at this moment. An out-of-range
					// index gives a null SelectedPackage, which the attach step ignores. The
					// OnSetPackageOnInit hook runs in either case.
					if (selectedPackageIndex >= 0)
					{
						this.AttachLiturgyElementPackage(this.SelectedPackage);
					}
					OnSetPackageOnInit();
					return true;
				case "SharedRoleID":
					return attribute.TryParseGuid(ref this.sharedRoleID);
				case "SilentRemoval":
					return attribute.TryParseBoolean(ref this.silentRemoval);
				case "Type":
					int typeKey = 0;
					if (!attribute.TryParseInt32(ref typeKey))
					{
						return false;
					}
					// The stored integer is cast directly to the element type, and no range check
					// is made here.
					this.type = (LiturgyElementType)typeKey;
					return true;
			}
			return base.TryReadingAttribute(attribute);
		}

		protected override void OnAttached(RecordEventArgs e)
		{
			// After the base attach, the whole suggested collection and the template package are
			// attached to this element's record. This picks up packages added while the element
			// was not attached.
			base.OnAttached(e);
			this.suggestedPackages.Attach(this.Record);
			if (this.templatePackage != null)
			{
				this.templatePackage.Attach(this.Record);
			}
		}

		protected override void OnDetached(RecordEventArgs e)
		{
			// Mirrors OnAttached, detaching both the suggested collection and the template package
			// after the base detach.
			base.OnDetached(e);
			this.suggestedPackages.Detach();
			if (this.templatePackage != null)
			{
				this.templatePackage.Detach();
			}
		}

		protected virtual void OnSetPackageOnInit()
		{
		}

		private void OnSlideTemplateChanged(EventArgs e)
		{
			if (this.SlideTemplateChanged != null)
			{
				this.SlideTemplateChanged(this, e);
			}
		}

		private void OnTextMusicChanged(EventArgs e)
		{
			if (this.TextMusicChanged != null)
			{
				this.TextMusicChanged(this, e);
			}
		}
	}
}
