#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Linq;
using System.IO;

using RENVATRA.Documents;
using RENVATRA.Xml;

using LANROTOR.Data;
using LANROTOR.Data.Formats;
using LANROTOR.Data.Indexing;

using RENVATRA.Data;

#endregion

namespace LANROTOR.Data.Packages
{
	/// <summary>
	/// An abstract class that can be used as the basis for 
	/// custom-made content packages, such as <see cref="StaticPackage"/>, 
	/// <see cref="ReadingPackage"/> and <see cref="EntityPackage"/> classes.
	/// </summary>
	/// <typeparam name="PackageT">The IPackage implementing class</typeparam>
	public abstract class ContentPackageBase<PackageT> : PackageBase<PackageT>,

		IContentPackage

		where PackageT : ContentPackageBase<PackageT>, new()
	{
		#region Declarations

		private readonly ContentNameCollection contentNames = new ContentNameCollection();
		private readonly AuthorCollection authors;
		private readonly CopyrightCollection copyrights;
		private StanzaCollection stanzas;

		private readonly Dictionary<ContentName, byte[]> values = new Dictionary<ContentName, byte[]>();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the 
		/// <see cref="*ContentPackageBase`PackageT`*"/> class.
		/// </summary>
		public ContentPackageBase()
		{
			this.authors = new AuthorCollection(this);
			this.authors.Changed += this.authors_Changed;
			this.copyrights = new CopyrightCollection(this);
			this.copyrights.Changed += this.copyrights_Changed;
			this.stanzas = new StanzaCollection(this);
			this.stanzas.Changed += this.stanzas_Changed;
		}

		#endregion

		protected override void OnInstantiateNew()
		{
			// Runs only for a newly instantiated package, so derived classes can seed their
			// default content names without adding them again on load.
			AddDefaultContentTypes();
		}

		public event EventHandler StanzasChanged;		

		/// <summary>
		/// Gets the <see cref="AuthorCollection"/> belonging to this 
		/// package.
		/// </summary>
		public AuthorCollection Authors
		{
			get
			{
				return this.authors;
			}
		}

		/// <summary>
		/// Gets the <see cref="CopyrightCollection"/> belonging to this 
		/// package.
		/// </summary>
		public CopyrightCollection Copyrights
		{
			get
			{
				return this.copyrights;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="StanzaCollection"/> belonging to this 
		/// package.
		/// </summary>
		public StanzaCollection Stanzas
		{
			get
			{
				return this.stanzas;
			}
			set
			{
				// The new collection is not hooked to stanzas_Changed, so later edits inside it do
				// not raise OnObjectChanged; only StanzasChanged fires, once, here.
				this.stanzas = value;

				if (this.StanzasChanged != null)
					this.StanzasChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the page number that an instance of this package 
		/// would be expected to adhere to.
		/// </summary>
		/// <remarks>
		/// The value returned here is used (and validated) only 
		/// when an instance of this package is explicitly specified in 
		/// a <see cref="Rubric"/>. This value is never required by, or used 
		/// internally within, this class, or within the 
		/// <see cref="LANROTOR.Data"/> or <see cref="LANROTOR.Data.Packages"/> 
		/// namespaces.
		/// <para>
		/// Classes that derive from this base class, and where an actual 
		/// "page number" concept exists (such as hymns), should consider 
		/// overriding this property.
		/// </para>
		/// </remarks>
		public virtual Int32? PageNumber
		{
			get
			{
				return null;
			}
			set
			{ }
		}

		/// <summary>
		/// Gets a value indicating whether this package allows
		/// its content names to be modified.
		/// </summary>
		/// <remarks>
		/// If this value is <b>false</b>, then some functionality that 
		/// requires the awareness of the names/types of the content 
		/// will be affected.
		/// <para>
		/// The default implementation returns <b>true</b>.
		/// </para>
		/// </remarks>
		public virtual Boolean AllowsChangingContentNames
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether editing the authors in this 
		/// package may be allowed at all.
		/// </summary>
		public virtual Boolean AllowsEditingAuthors
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether editing the copyrights in this 
		/// package may be allowed at all.
		/// </summary>
		public virtual Boolean AllowsEditingCopyrights
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether editing the stanzas in this 
		/// package may be allowed at all.
		/// </summary>
		public virtual Boolean AllowsEditingStanzas
		{
			get
			{
				// True as soon as any content name has stanzas; a package with no content names
				// returns false.
				for (Int32 i = 0; i < this.contentNames.Count; i++)
				{
					ContentName name = this.contentNames[i];
					if (name.HasStanzas)
						return true;
				}				

				return false;
			}
		}

		/// <include file='Doc/Packages.xml' path='LANROTOR/Data.Packages/PackageBase/HasChanges/node()'/>
		public override Boolean HasChanges
		{
			get
			{
				return false;
			}
		}

		/// <include file='Doc/Packages.xml' path='LANROTOR/Data.Packages/PackageBase/IsEmpty/node()'/>
		public override Boolean IsEmpty
		{
			get
			{
				// Counts content names only; a name with no stored value still makes the package
				// non-empty.
				return this.contentNames.Count == 0;
			}
		}
		// this is not really a good indication if a package is empty, because 
		// a package could have a number of content names, but no values... but 
		// we can't really fix this, because we can't get the package values from
		// the general package classes... a possible fix would be to move this
		// to another method specificially on the module instance...
		#region IPackage Members

		/// <include file='Doc/Packages.xml' path='LANROTOR/Data.Packages/PackageBase/QueryContentNames/node()'/>
		public override IList<ContentName> QueryContentNames()
		{
			// Returns a copy, so callers may change the list without touching the package's own
			// names.
			List<ContentName> names = new List<ContentName>();
			foreach (ContentName name in this.contentNames)
			{
				names.Add(name);
			}

			return names;
		}

		/// <include file='Doc/Packages.xml' path='LANROTOR/Data.Packages/PackageBase/GetContent/node()'/>
		public override Byte[] GetContent(ContentName name)
		{
			// Unknown names yield an empty array rather than null.
			if (this.IndexOfName(name) < 0)
				return new Byte[] { };

			// While attached, the cache is emptied on every call, so the value is always read from
			// the module; while detached, the cache holds what SetContent stored until it is pushed.
			if (this.AttachedModule != null)
				this.values.Clear();

			if (this.values.ContainsKey(name))
			{
				return this.values[name];
			}
			else
			{
				// With no attached module there is no backing store, so an empty array is
				// returned.
				if (this.AttachedModule == null)
					return new Byte[] { };

				byte[] value = this.AttachedModule.ContentPackageValues[name.ValueID];
				this.values.Add(name, value);

				return value;
			}

		}

		/// <include file='Doc/Packages.xml' path='LANROTOR/Data.Packages/PackageBase/GetContentSize/node()'/>
		public Int32 GetContentSize(ContentName name)
		{
			if (this.IndexOfName(name) < 0)
				return 0;

			// Unlike GetContent, this keeps the cache and prefers a cached value's length over
			// asking the module.
			if (this.values.ContainsKey(name))
			{
				return this.values[name].Length;
			}
			else
			{
				if (this.AttachedModule == null)
					return 0;

				return this.AttachedModule.ContentPackageValues.GetContentSize(name.ValueID);
			}
		}

		/// <summary>
		/// Returns a new cloned instance of this package.
		/// </summary>
		/// <returns>A cloned <see cref="IPackage"/> instance.</returns>
		public override IPackage Clone()
		{
			// Stanzas are copied before content so that stanza-based content already has its
			// stanzas in the clone; every part is deep-cloned, so the clone shares no items with
			// this package.
			PackageT clone = (PackageT)base.Clone();
			clone.PageNumber = this.PageNumber;

			foreach (Stanza stanza in this.Stanzas)
			{
				clone.Stanzas.Add(stanza.Clone());
			}

			foreach (ContentName oldName in this.QueryContentNames())
			{
				ContentName newName = oldName.Clone();
				// Content names are cloned, then their bytes stored on the clone through
				// SetContent, which adds the name and caches the value.
				clone.SetContent(newName, this.GetContent(oldName));
			}

			foreach (Author author in this.Authors)
			{
				clone.Authors.Add(author.Clone());
			}

			foreach (Copyright copyright in this.Copyrights)
			{
				clone.Copyrights.Add(copyright.Clone());
			}

			return clone;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets all authors linked to the given content name.
		/// </summary>
		/// <param name="name">The <see cref="ContentName"/>.</param>
		/// <returns>A collection of <see cref="Author"/>s.</returns>
		public AuthorCollection GetAuthors(ContentName name)
		{
			// Null, Empty and Default names never have authors and return an empty collection.
			if (name == null || name == ContentName.Empty || name == ContentName.Default)
			{
				return new AuthorCollection();
			}

			AuthorCollection all = new AuthorCollection();

			for (Int32 i = 0; i < this.Authors.Count; i++)
			{
				Author author = this.Authors[i];
				if (author.ContentNames.Contains(name))
				{
					all.Add(author);
				}
			}

			return all;
		}

		/// <summary>
		/// Gets all copyrights linked to the given content name.
		/// </summary>
		/// <param name="name">The content name.</param>
		/// <returns>A collection of <see cref="Copyright"/>s.</returns>
		public CopyrightCollection GetCopyrights(ContentName name)
		{
			if (name == null || name == ContentName.Empty || name == ContentName.Default)
			{
				return new CopyrightCollection();
			};

			CopyrightCollection all = new CopyrightCollection();

			for (Int32 i = 0; i < this.Copyrights.Count; i++)
			{
				Copyright copyright = this.Copyrights[i];
				if (copyright.ContentNames.Contains(name) ||
					(name.Type == ContentType.Setting &&
					(copyright.ContentNames.Contains(ContentType.Melody) || copyright.ContentNames.Contains(ContentType.Text))) ||
					(name.Type == ContentType.Melody && copyright.ContentNames.Contains(ContentType.Text)))
				{
					all.Add(copyright);
				}
			}

			return all;
		}

		/// <summary>
		/// Determines whether a content name is actually a 
		/// copyrighted material based on the available copyrights.
		/// </summary>
		/// <remarks>
		/// This considers <see cref="CopyrightHolder.PublicDomain"/>  
		/// and <see cref="CopyrightHolder.Empty"/> as non-copyrighted 
		/// (but registered) work.
		/// </remarks>
		/// <param name="name"></param>
		/// <returns></returns>
		public Boolean IsCopyrighted(ContentName name) 
		{
			IList<Copyright> list = this.GetCopyrights(name);
			foreach (Copyright copyright in list)
			{
				if (copyright.CopyrightHolder != CopyrightHolder.Empty &&
					copyright.CopyrightHolder != CopyrightHolder.PublicDomain)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds a new content name to the list of content names managed by this package
		/// and returns <b>true</b> if the name has been added to the list, or 
		/// <b>false</b> if it already exists there.
		/// </summary>
		/// <param name="name">The <see cref="ContentName"/> instance.</param>
		/// <returns><b>true</b> or <b>false</b></returns>
		public Boolean AddContent(ContentName name)
		{
			// Duplicates are refused, and no change is signalled for them.
			if (this.ContainsName(name))
				return false;

			this.contentNames.Add(name);
			this.OnObjectChanged();

			return true;
		}

		/// <summary>
		/// Deletes all content values stored by this package.
		/// </summary>
		public void DeleteValues()
		{
			// Each value is deleted from the module before its name is dropped, since the name
			// carries the ValueID needed to find it. The local cache is not cleared.
			while (this.contentNames.Count > 0)
			{
				if (this.AttachedModule != null)
				{
					ContentName toRemove = this.contentNames[0];
					this.AttachedModule.ContentPackageValues.DeleteValue(toRemove.ValueID);
				}

				this.contentNames.RemoveAt(0);
			}

			this.OnObjectChanged();
		}

		/// <summary>
		/// Moves a content name at the specified position to a new position 
		/// in the list of managed content names.
		/// </summary>
		/// <param name="iOld">The current position.</param>
		/// <param name="iNew">The new position.</param>
		public void MoveName(Int32 iOld, Int32 iNew)
		{
			// iNew is an index in the list after removal; both indexes must be in range or the
			// list throws.
			ContentName toMove = this.contentNames[iOld];
			this.contentNames.RemoveAt(iOld);
			this.contentNames.Insert(iNew, toMove);

			this.OnObjectChanged();
		}

		/// <summary>
		/// Removes the specified content name from this package, 
		/// including any stored content.
		/// </summary>
		/// <param name="name">The <see cref="ContentName"/> instance to remove from this package.</param>
		public void RemoveContent(ContentName name)
		{
			if (this.contentNames.Contains(name))
			{
				this.contentNames.Remove(name);
			}

			// remove possible cached values
			if (this.values.ContainsKey(name))
			{
				this.values.Remove(name);
			}

			// remove the value record from the source module
			if (this.AttachedModule != null)
				this.AttachedModule.ContentPackageValues.DeleteValue(name.ValueID);
			this.OnObjectChanged();
		}

		/// <summary>
		/// Sets a <see cref="string"/> value for a content name in the list of 
		/// managed content names.
		/// </summary>
		/// <param name="name">The <see cref="ContentName"/>.</param>
		/// <param name="value">The <see cref="string"/>.</param>
		public void SetContent(ContentName name, String value)
		{
			if (value == null)
			{
				this.SetContent(name, new Byte[] { });
			}
			else
			{
				this.SetContent(name, DataUtilities.PreSaveString(value));
			}
		}

		/// <summary>
		/// Sets a <see cref="XdmlPackage"/> value for a content name in the 
		/// list of managed content names.
		/// </summary>
		/// <param name="name">The <see cref="ContentName"/>.</param>
		/// <param name="value">
		/// The <see cref="XdmlPackage"/> instance.
		/// </param>
		public void SetContent(ContentName name, XdmlPackage value)
		{
			if (value == null)
			{
				this.SetContent(name, new Byte[] { });
			}
			else
			{
				this.SetContent(name, value.SourceStream.ReadAllBytes());
			}
		}

		/// <summary>
		/// Sets a byte array value for a content name in the 
		/// list of managed content names.
		/// </summary>
		/// <param name="name">The <see cref="ContentName"/>.</param>
		/// <param name="value">
		/// An array of bytes representing content 
		/// in an internal format.
		/// </param>
		public void SetContent(ContentName name, Byte[] value)
		{
			// Setting a value for an unknown name adds that name; unlike AddContent, no change is
			// signalled.
			if (!this.contentNames.Contains(name))
			{
				this.contentNames.Add(name);
			}

			// insert into dictionary
			if (this.values.ContainsKey(name))
			{
				this.values[name] = value;
			}
			else
			{
				this.values.Add(name, value);
			}

			// While detached, the value lives only in the cache; OnAttachedModuleChanged copies it
			// to the module later.
			if (this.AttachedModule != null)
				this.AttachedModule.ContentPackageValues[name.ValueID] = value;
		}

		#endregion

		#region Overrides of PackageBase

		/// <summary>
		/// Gets the set of pericopes (scripture 
		/// references/lookups) that is indicated by 
		/// the given <see cref="iHit"/>.
		/// </summary>
		/// <param name="hit">The <see cref="iHit"/> instance.</param>
		/// <returns>
		/// A <see cref="string"/> object representing the well-format 
		/// references that is indicated by the 
		/// given hit.
		/// </returns>
		public override String GetPericopesIndicated(iHit hit)
		{
			String text = base.GetPericopesIndicated(hit);

			for (Int32 i = 0; i < this.Stanzas.Count; i++)
			{
				Stanza stanza = this.Stanzas[i];
				// hit.Index picks one entry from that stanza's Scripture; entries out of range or
				// not parsing to a valid pericope are skipped.
				if (stanza.Id.Equals(hit.StanzaID))
				{
					String[] scripture = stanza.Scripture;
					Int32 index = hit.Index;
					if (index >= 0 && index < scripture.Length)
					{
						Pericope p = Pericope.Parse(scripture[index]);
						if (p.IsValid)
						{
							text += p.WellFormatedPassage + " (" + stanza.Name + ")" + Environment.NewLine;
						}
					}

				}
			}

			return text;
		}

		/// <summary>
		/// Returns a <see cref="IList{T}"/> of <see cref="string"/>-
		/// representations of the text indicated by the given 
		/// <see cref="iHitContext"/> and the collection of 
		/// <see cref="iHit"/> instances in a result set.
		/// </summary>
		/// <param name="context">The <see cref="iHitContext"/>.</param>
		/// <param name="hits">The collection of <see cref="iHit"/>s.</param>
		/// <returns>
		/// A collection of plain text representations of the hit's content.
		/// </returns>
		public override IList<String> GetTextIndicated(
			iHitContext context,
			IList<iHit> hits)
		{
			IList<String> matches = base.GetTextIndicated(context, hits);

			if (String.IsNullOrEmpty(context.Field))
			{
				String xml = this.GetXamlIndicated(context);
				if (xml != null)
				{
					// Without hits, the whole markup string is returned as a single match.
					if (hits == null)
					{
						matches.Add(xml);
					}
					else
					{
						String translatedXml = new XamlToTextTranslator().Translate(xml);
						List<Int32> indexes = new List<Int32>();
						String word = null;
						Int32 index = 0;
						foreach (iHit hit in hits)
						{
							// A hit counts only when the word found at its WordIndex equals the
							// hit's word; index gets the line number, added once per line.
							if (translatedXml.FindWordInXaml(hit.WordIndex, out word, out index) &&
								word.Equals(hit.Word))
							{
								indexes.AddUnique(index);
							}
						}

						if (indexes.Count > 0)
						{
							// The line indexes refer to lines of the translated text split on
							// newline characters.
							String[] lines = translatedXml.Split(new Char[] { '\n' });
							for (Int32 i = 0; i < indexes.Count; i++)
							{
								matches.Add(lines[indexes[i]]);
							}
						}
					}					
				}
			}
			else if (context.Field.Equals("Authors"))
			{
				for (Int32 i = 0; i < this.authors.Count; i++)
				{
					Author author = this.authors[i];
					matches.Add(author.ToString() + "\r\n");
				}
			}
			else if (context.Field.Equals("Copyrights"))
			{
				for (Int32 i = 0; i < this.copyrights.Count; i++)
				{
					Copyright copyright = this.copyrights[i];
					matches.Add(copyright.ToString() + "\r\n");
				}
			}

			return matches;
		}

		/// <summary>
		/// Returns a xaml serialized string representing the content indicated 
		/// by the given <paramref name="context"/>.
		/// </summary>
		/// <remarks>
		/// To avoid too many parsings of xaml, this method does not return a 
		/// <see cref="XdmlPackage"/> instance (this approach also uses strings
		/// to represent xaml serializations). For replacing text-parts of a 
		/// xaml serialization, use methods of the extension class 
		/// <see cref="_XamlExtensions"/>. Additionally, the 
		/// <see cref="_StreamExtensions"/> class also includes extensions
		/// for pattern-replacing on xaml-representative content.
		/// <para>
		/// This method is mainly used to support export- and printing engines 
		/// within the library.
		/// </para>
		/// </remarks>
		/// <param name="context">
		/// An <see cref="iHitContext"/> instance containing information on 
		/// what content name and stanza should be indicated in the xaml 
		/// serialization.
		/// </param>
		/// <returns>
		/// A xaml serialized <see cref="string"/>
		/// </returns>
		public override String GetXamlIndicated(iHitContext context)
		{
			// Returns null when the context names no content held by this package.
			ContentName name = this.contentNames.Find(context.ContentName);
			if (name == null)
				return null;

			if (name.HasStanzas)
			{
				StanzaCollection stanzas = this.Stanzas;
				// Stanza content is limited to the stanza with the context's id; if none matches,
				// the selection stays empty.
				SelectedStanzaCollection selection = new SelectedStanzaCollection(stanzas);
				for (Int32 i = 0; i < stanzas.Count; i++)
				{
					Stanza stanza = stanzas[i];
					if (stanza.Id.Equals(context.StanzaID))
					{
						selection.Add(stanza);
					}
				}

				return this.ToXaml(name, selection);
			}
			else
			{
				return this.ToXaml(name);
			}
		}

		/// <summary>
		/// Populates the specified <see cref="ScriptureIndex"/> with 
		/// additional content from this package that can be considered 
		/// searchable content in scripture search scenarios.
		/// </summary>
		/// <param name="index">The index to populate.</param>
		public override void PopulateScriptureIndex(ScriptureIndex index)
		{
			base.PopulateScriptureIndex(index);

			for (Int32 i = 0; i < this.Stanzas.Count; i++)
			{
				Stanza stanza = this.Stanzas[i];
				// Each stanza's scripture references are tagged with its id so hits can be traced
				// back to it in GetPericopesIndicated.
				index.Add(stanza.Scripture, this, hit =>
				{
					hit.StanzaID = stanza.Id;
				});
			}
		}

		/// <summary>
		/// Populates the specified <see cref="WordIndex"/> with additional
		/// content from this package that can be considered searchable 
		/// content in text search scenarios.
		/// </summary>
		/// <param name="index">The index to populate.</param>
		public override void PopulateWordIndex(WordIndex index)
		{
			base.PopulateWordIndex(index);

			IList<ContentName> names = this.QueryContentNames();
			for (Int32 i = 0; i < names.Count; i++)
			{
				ContentName name = names[i];
				// Only names marked for indexing are added; stanza content is indexed one stanza
				// at a time so each hit carries its stanza id.
				if (name.IndexContent)
				{
					if (name.HasStanzas)
					{						
						StanzaCollection stanzas = this.Stanzas;
						for (Int32 j = 0; j < stanzas.Count; j++)
						{
							Stanza stanza = stanzas[j];
							String text = this.ToXaml(name, stanza.Id);
							index.AddXaml(text, this, hit =>
							{
								hit.ContentName = name.Name;
								hit.StanzaID = stanza.Id;
							});
						}
					}
					else
					{
						String text = this.ToXaml(name);
						index.AddXaml(text, this, hit =>
						{
							hit.ContentName = name.Name;
						});
					}
				}
			}

			for (Int32 i = 0; i < this.Authors.Count; i++)
			{
				Author author = this.authors[i];
				String text = author.Name;
				index.AddXaml(text, this, "Authors");											
			}

			for (Int32 i = 0; i < this.Copyrights.Count; i++)
			{
				Copyright copyright = this.Copyrights[i];
				CopyrightHolder holder = copyright.CopyrightHolder;
				if (holder != CopyrightHolder.Empty)
				{
					String text = holder.Name;
					index.AddXaml(text, this, "Copyrights");
				}
			}
		}

		/// <summary>
		/// Returns a new <see cref="AssociatedRecordCollection"/> based on 
		/// available records in this package.
		/// </summary>
		/// <returns></returns>
		public override AssociatedRecordCollection GetAssociatedRecords()
		{
			AssociatedRecordCollection records = new AssociatedRecordCollection();

			foreach (Copyright copyright in this.Copyrights)
			{
				if (!copyright.CopyrightHolder.IsDefault)
				{
					records.Add(new AssociatedRecord()
					{
						Association = Association.NonNavigatable,
						Record = copyright.CopyrightHolder
					});
				}
			}

			if (this.AttachedModule != null)
			{
				foreach (ContentName name in this.QueryContentNames())
				{
					records.Add(new AssociatedRecord()
					{
						Association = Association.Navigatable,
						Record = this.AttachedModule.ContentPackageValues.GetExportableEntry(name.ValueID)
					});
				}
			}

			return records;
		}

		#endregion

		#region Protected Methods

		protected virtual void AddDefaultContentTypes()
		{ }

		#endregion

		#region Private Methods

		#region Authors, copyrights, contents

		private void authors_Changed(Object sender, EventArgs e)
		{
			this.OnObjectChanged();
		}

		private void copyrights_Changed(Object sender, EventArgs e)
		{
			this.OnObjectChanged();
		}

		private void stanzas_Changed(Object sender, EventArgs e)
		{
			this.OnObjectChanged();
		}

		#endregion

		#region Serialization

		protected override XmlAttributeCollection ToAttributes()
		{
			return base.ToAttributes();
		}

		protected override Boolean TryReadingAttribute(XmlAttribute attribute)
		{
			return base.TryReadingAttribute(attribute);
		}

		protected override Dictionary<string, IXmlCollection> Collections
		{
			get
			{
				// A new dictionary on each call; the keys name the serialized collections.
				return new Dictionary<string, IXmlCollection>
				{
					{ "ContentNames", this.contentNames},
					{ "Stanzas", this.stanzas},
					{ "Authors", this.authors},
					{ "Copyrights", this.copyrights},
				};
			}
		}

		protected override void OnAttachedModuleChanged()
		{
			base.OnAttachedModuleChanged();

			// Pushes every cached value into the new module so content set while detached is kept;
			// AttachedModule must not be null here.
			foreach (ContentName name in this.values.Keys)
			{
				this.AttachedModule.ContentPackageValues[name.ValueID] = this.values[name];
			}
		}

		#endregion

		/// <summary>
		/// Returns a Xaml serialized representation of a package.
		/// </summary>
		/// <remarks>
		/// This is a wrapper method for the accompanying extension method 
		/// <see cref="_Extensions.Append"/> in the 
		/// <see cref="LANROTOR.Data.Packages"/> namespace.
		/// </remarks>
		private String ToXaml(ContentName name)
		{
			if (name == null)
				return "";

			StanzaCollection collection = this.Stanzas;
			// All stanzas are selected, so the whole content is rendered.
			SelectedStanzaCollection selection = new SelectedStanzaCollection(collection);
			for (Int32 i = 0; i < collection.Count; i++)
			{
				selection.Add(collection[i]);
			}

			return this.ToXaml(name, selection);
		}

		private String ToXaml(ContentName name, Guid stanzaID)
		{
			if (name == null)
				return "";

			StanzaCollection collection = this.Stanzas;
			SelectedStanzaCollection selection = new SelectedStanzaCollection(collection);
			for (Int32 i = 0; i < collection.Count; i++)
			{
				Stanza stanza = collection[i];
				if (stanza.Id.Equals(stanzaID))
				{
					selection.Add(stanza);
				}
			}

			return this.ToXaml(name, selection);
		}

		private String ToXaml(ContentName name, SelectedStanzaCollection selectedStanzas)
		{
			if (name == null)
				return "";

			// Renders as text-only format between BeginChanges and CommitChanges, then reads back
			// the markup string.
			XdmlPackage package = XdmlPackage.Create(true);
			package.BeginChanges();

			package.Append(this, name, new FormattingProperties()
			{
				Format = ServiceFormat.TextOnly,
				SelectedStanzas = selectedStanzas
			});

			package.CommitChanges();
			return package.GetXaml();
		}
		#endregion
	}
}
