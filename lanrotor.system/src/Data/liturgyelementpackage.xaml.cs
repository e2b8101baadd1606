/*
 * Wraps one IPackage for use in a liturgy element, adding an optional display name and a set of
 * selected stanzas. It forwards the owner, attach and detach to the package. When loaded from XML,
 * the Package child is created by type name in TrySettingProperty. Selected stanzas arrive as a
 * saved string that is resolved against the content package's stanzas only on the first read of
 * SelectedStanzas. CloneWith uses the same deferred string so a selection can move to another
 * package by stanza ID. Several queries return null or an empty result when there is no package or
 * it is not a content package.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
	public sealed class LiturgyElementPackage : XmlObjectBase
	{
		private ILiturgyElement owner;
		private IPackage package;
		private SelectedStanzaCollection _selectedStanzas;
		/// <summary>
		/// Saved selection string waiting for the content package's stanzas. The SelectedStanzas
		/// getter uses it once and clears it.
		/// </summary>
		private string _selectedStanzasTemp;
		private string name;

		public LiturgyElementPackage()
			: this((IPackage)null, null)
		{
		}

		/// <summary>
		/// Starts with the stanzas flagged IsSelectedDefault in the package's content, or with no
		/// selection when the package is not a content package.
		/// </summary>
		public LiturgyElementPackage(IPackage package)
			: this(package, GetDefaultSelectedStanzas(package.ToContentPackage()))
		{
		}

		public LiturgyElementPackage(string name, IPackage package)
			: this(package, GetDefaultSelectedStanzas(package.ToContentPackage()))
		{
			Name = name;
		}

		internal LiturgyElementPackage(IPackage package, SelectedStanzaCollection selectedStanzas)
		{
			this.package = package;
			// A package given to an element that is already attached joins the same record at
			// once; otherwise OnAttached attaches it later.
			if (this.package != null && IsAttached)
				this.package.Attach(Record);
			_selectedStanzas = selectedStanzas;
		}

		#region Public Methods

		public static bool TryCreatingPackage(string name, IModuleRecord context, out LiturgyElementPackage liturgyElementPackage)
		{
			liturgyElementPackage = null;
			// Only the exact name "LiturgyElementPackage" is accepted, and context is not used.
			// The result is an empty instance for the XML reader to fill.
			if (name.Equals("LiturgyElementPackage"))
			{
				liturgyElementPackage = new LiturgyElementPackage();
				return true;
			}
			return false;
		}

		#endregion

		#region Public Properties

		public string Name
		{
			get
			{
				// Without an explicit name this shows the package's Name, or "" when there is no
				// package. The fallback is never stored in the field, so ToAttributes does not
				// write it.
				if (name == null)
				{
					IPackage package = this.Package;
					if (package == null)
						return "";
					return package.Name;
				}
				return name;
			}
			set
			{
				if (name != value)
				{
					name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		public ILiturgyElement Owner
		{
			get
			{
				return owner;
			}
			internal set
			{
				if (owner != value)
				{
					// The package learns the new owner here. TrySettingProperty does the same for
					// a package created later, so either order leaves the two linked.
					owner = value;
					if (package != null)
						package.SetLiturgyElement(owner);
				}
			}
		}

		public IPackage Package
		{
			get
			{
				return package;
			}
		}

		public SelectedStanzaCollection SelectedStanzas
		{
			get
			{
				if (_selectedStanzas == null)
				{
					// With no saved string, the selection becomes a new collection over the
					// package's stanzas with none added, unlike the defaults picked by the public
					// constructors. With a saved string, PreLoad rebuilds it and the string is
					// dropped. If the package is not a content package, the result stays null.
					IContentPackage contentPackage = package.ToContentPackage();
					if (contentPackage != null)
					{
						if (_selectedStanzasTemp == null)
						{
							_selectedStanzas = new SelectedStanzaCollection(contentPackage.Stanzas);
						}
						else
						{
							_selectedStanzas = SelectedStanzaCollection.PreLoad(contentPackage.Stanzas, _selectedStanzasTemp);
							_selectedStanzasTemp = null;
						}
					}
				}
				return _selectedStanzas;
			}
			set
			{
				if (_selectedStanzas != value)
				{
					_selectedStanzas = value;
					OnPropertyChanged("SelectedStanzas");
				}
			}
		}

		public bool IsHymn
		{
			get { return this.Package is HymnPackageLink; }
		}

		public bool IsLiturgy
		{
			get
			{
				if (this.Package is StaticPackageLink)
					return true;
				if (this.Package is StaticPackage)
					return true;
				return false;
			}
		}

		public bool IsReading
		{
			get { return this.Package is ReadingPackage; }
		}

		public bool IsProper
		{
			get { return this.Package is ProperPackageLink; }
		}

		public bool IsEmpty
		{
			get { return package.IsEmpty; }
		}

		#endregion

		#region Public Methods

		public override bool Equals(object obj)
		{
			return Equals(obj as LiturgyElementPackage);
		}

		public bool Equals(LiturgyElementPackage that)
		{
			if (that == null)
				return false;
			// Compares the stored name, not the Name fallback. Reading SelectedStanzas on both
			// sides may first resolve a pending saved selection.
			if (!object.Equals(this.package, that.package))
				return false;
			if (this.name != that.name)
				return false;
			if (this.SelectedStanzas == null)
				return that.SelectedStanzas == null;
			return this.SelectedStanzas.Equals(that.SelectedStanzas);
		}

		public override int GetHashCode()
		{
			// Uses the package alone, which Equals also requires to match.
			if (package == null)
				return 0;
			return package.GetHashCode();
		}

		public override string ToString()
		{
			if (name == null)
			{
				IPackage package = this.Package;
				if (package == null)
					return "";
				return package.ToString();
			}
			return name;
		}

		public bool ContainsContent(ContentType preferredContentType)
		{
			return this.GetContentName(preferredContentType) != null;
		}

		public ContentName GetContentName(ContentType preferredContentType)
		{
			if (this.Package == null)
				return null;
			return this.Package.FindContentName(preferredContentType);
		}

		public ContentName GetContentName(string name)
		{
			var p = package.ToContentPackage();
			if (p == null)
				return null;
			return p.FindContentName(name);
		}

		public LiturgyElementPackage Clone()
		{
			// The constructor computes default stanzas, which the initializer then replaces with a
			// copy of this selection through the notifying setter.
			return new LiturgyElementPackage(this.package)
			{
				name = this.name,
				SelectedStanzas = (this.SelectedStanzas == null) ? null : this.SelectedStanzas.Clone()
			};
		}

		/// <summary>
		/// A copy over another package that keeps this one's name and, by stanza ID, its selected
		/// stanzas.
		/// </summary>
		internal LiturgyElementPackage CloneWith(IPackage package)
		{
			// The null selection leaves the lazy getter to rebuild it from the saved string
			// against the new package's stanzas.
			return new LiturgyElementPackage(package, null)
			{
				name = this.name,
				_selectedStanzasTemp = (this.SelectedStanzas == null) ? null : SelectedStanzaCollection.PreSave(this.SelectedStanzas)
			};
		}

		public void GetAssociatedRecords(AssociatedRecordCollection associatedRecords)
		{
			if (Package == null)
				return;

			foreach (var record in Package.GetAssociatedRecords())
				associatedRecords.Add(record);
		}

		public void GetUsedContentPackages(UsedContentPackageCollection usedPackages, ContentName name)
		{
			IContentPackage contentPackage = Package.ToContentPackage();
			if (contentPackage != null)
			{
				var p = new UsedContentPackage();
				p.Package = contentPackage;
				p.SelectedStanzas = this.SelectedStanzas;
				p.ContentName = name;
				p.UsedCopyrights = contentPackage.GetCopyrights(name);
				usedPackages.Add(p);
			}
		}

		public CopyrightCollection GetUsedCopyrights(ContentName contentName)
		{
			var p = Package.ToContentPackage();
			if (p == null)
				return new CopyrightCollection();
			return p.GetCopyrights(contentName);
		}

		#endregion

		#region Protected Methods


		#region XmlObjectBase Members

		protected override List<string> Properties
		{
			get
			{
				// Adds Package to the base list of property names; GetProperty and
				// TrySettingProperty handle that name.
				List<string> list = base.Properties;
				list.Add("Package");
				return list;
			}
		}

		protected override IXmlObject GetProperty(string name)
		{
			switch (name)
			{
				case "Package":
					return package;
			}
			return null;
		}

		protected override bool TrySettingProperty(string name, string typeName, object context, out IXmlObject o)
		{
			if (name.Equals("Package"))
			{
				// The type name picks one of ten concrete package classes, and an unknown name
				// returns false with no object. The new package gets the current owner and is
				// returned through o.
				switch (typeName)
				{
					case "StaticPackage":
						package = new StaticPackage();
						break;
					case "StaticPackageLink":
						package = new StaticPackageLink();
						break;
					case "ReadingPackage":
						package = new ReadingPackage();
						break;
					case "PsalmPackage":
						package = new PsalmPackage();
						break;
					case "ProperPackage":
						package = new ProperPackage();
						break;
					case "ProperPackageLink":
						package = new ProperPackageLink();
						break;
					case "HymnPackageLink":
						package = new HymnPackageLink();
						break;
					case "PsalmTonePackage":
						package = new PsalmTonePackage();
						break;
					case "TextPackage":
						package = new TextPackage();
						break;
					case "CollectPackageLink":
						package = new CollectPackageLink();
						break;
					default:
						o = null;
						return false;
				}
				package.SetLiturgyElement(owner);
				o = package;
				return true;
			}
			return base.TrySettingProperty(name, typeName, context, out o);
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection collection = base.ToAttributes();
			collection.AddAttributeIf("Name", name, name != null);
			// Reading SelectedStanzas resolves any pending saved string first. The selection is
			// written only when non-empty, under the same "SelectedStanzs" name that
			// TryReadingAttribute looks for.
			SelectedStanzaCollection stanzas = SelectedStanzas;
			if (stanzas != null && stanzas.Count > 0)
				collection.AddAttribute("SelectedStanzs", SelectedStanzaCollection.PreSave(this.SelectedStanzas));
			return collection;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "SelectedStanzs":
					// Kept raw because resolving it needs the content package's stanzas;
					// SelectedStanzas parses it later.
					_selectedStanzasTemp = attribute.Value;
					return true;
				case "Name":
					name = attribute.Value;
					return true;
			}
			return base.TryReadingAttribute(attribute);
		}

		private static SelectedStanzaCollection GetDefaultSelectedStanzas(IContentPackage package)
		{
			if (package == null)
				return null;
			SelectedStanzaCollection stanzas = new SelectedStanzaCollection(package.Stanzas);
			foreach (var stanza in package.Stanzas)
				if (stanza.IsSelectedDefault)
					stanzas.Add(stanza);
			return stanzas;
		}

		protected override void OnAttached(RecordEventArgs e)
		{
			// Attach and detach are forwarded so the package follows this element's record.
			base.OnAttached(e);
			if (package != null)
				package.Attach(e.Record);
		}

		protected override void OnDetached(RecordEventArgs e)
		{
			base.OnDetached(e);
			if (package != null)
				package.Detach();
		}

		#endregion

		#endregion
	}
}
