/*
 * Collect is a module record whose fields are declared in a static schema and read and written
 * through the record's string indexer. Topic and scripture lists are held as string arrays but
 * stored as single strings, and the package field is stored as text and loaded as a
 * CollectPackage, through the PreLoadField and PreSaveField hooks. A collect created as new gets a
 * fresh package in OnInstantiateNew, and the pericope, text and index calls are handed on to that
 * package. Collects is the matching recordset: its only default record is Collect.Empty, and it
 * takes part in both the verse index and the word index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENVATRA.Data;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
	/// <summary>
	/// A collect (prayer) of a hymnal or service collection. Its text lives in its CollectPackage,
	/// which also does its scripture and word indexing.
	/// </summary>
	public sealed class Collect : ModuleRecordBase<Collect, Collects>, IPackageProvider
	{
		/// <summary>
		/// Where a column has a number after its type, it is a length limit; index's limit of 10
		/// matches the truncation in its setter.
		/// </summary>
		private static RecordFieldSchema[] _schema = new RecordFieldSchema[]
		{
			new RecordFieldSchema("id", typeof(Guid), true, false),
			new RecordFieldSchema("created3", typeof(Int64)),
			new RecordFieldSchema("createdBy", typeof(String), 50),
			new RecordFieldSchema("modified3", typeof(Int64)),
			new RecordFieldSchema("modifiedBy", typeof(String), 50),
			new RecordFieldSchema("position", typeof(Int32)),
			new RecordFieldSchema("name", typeof(String), 150),
			new RecordFieldSchema("categoryID", typeof(Guid)),
			new RecordFieldSchema("pageNumber", typeof(Int32)),
			new RecordFieldSchema("index", typeof(String), 10),
			new RecordFieldSchema("topics", typeof(String)),
			new RecordFieldSchema("scripture", typeof(String)),
			new RecordFieldSchema("package", typeof(String))
		};

		/// <summary>
		/// Shared "no collect" entry with an empty id; lookups return it instead of null.
		/// </summary>
		public static Collect Empty;

		static Collect()
		{
			Empty = CreateDefault();
			// Whatever id and name CreateDefault gave it, the shared entry is forced to Guid.Empty
			// and "None".
			Empty.id = Guid.Empty;
			Empty.Name = "None";
		}

		protected override RecordFieldSchema[] schema
		{
			get { return _schema; }
		}

		protected override void OnInstantiateNew()
		{
			base.OnInstantiateNew();
			// The new record gets its own package so that the members that call through Package
			// have one to use.
			this.Package = PackageBase<CollectPackage>.Create();
		}

		/// <summary>
		/// Page of the collect in its hymnal; null when it has none.
		/// </summary>
		public int? pageNumber
		{
			get
			{
				object o = this["pageNumber"];
				// A DBNull or any other non-int value reads as null, and setting null stores
				// DBNull.Value.
				return (o is int) ? (int?)o : null;
			}
			set { this["pageNumber"] = value.HasValue ? (object)value.Value : DBNull.Value; }
		}

		/// <summary>
		/// The collect's number within its hymnal, kept as text (e.g. "12").
		/// </summary>
		public string index
		{
			get
			{
				object o = this["index"];
				return (o is string ? (string)o : "");
			}
			set
			{
				if (value == null) value = "";
				// Longer text is cut to the column's 10 characters, so "12345678901" is stored as
				// "1234567890".
				if (value.Length > 10) value = value.Substring(0, 10);
				this["index"] = value;
			}
		}

		public string[] topics
		{
			// A missing or non-array value reads as an empty array, so callers can loop over it
			// without a null check.
			get { return (this["topics"] as string[]) ?? new string[0]; }
			set { this["topics"] = value; }
		}

		public string[] scripture
		{
			get { return (this["scripture"] as string[]) ?? new string[0]; }
			set { this["scripture"] = value; }
		}

		[Browsable(false)]
		public CollectPackage Package
		{
			get { return this["package"] as CollectPackage; }
			private set
			{
				// The setter is private and rejects null; within this class it is set only in
				// OnInstantiateNew.
				if (value == null) throw new ArgumentNullException();
				this["package"] = value;
			}
		}

		public override bool TryFindingPackage(Guid id, out bool isTemplatePackage, ref IPackage package)
		{
			CollectPackage own = this.Package;
			// Only this collect's own package is matched, by PackageID; any other id goes to the
			// base lookup.
			if (own != null && id.Equals(own.PackageID))
			{
				isTemplatePackage = false;
				package = own;
				return true;
			}
			return base.TryFindingPackage(id, out isTemplatePackage, ref package);
		}

		public override string GetPericopesIndicated(iHit value)
		{
			return this.Package.GetPericopesIndicated(value);
		}

		public override IList<string> GetTextIndicated(iHitContext context, IList<iHit> hits)
		{
			return this.Package.GetTextIndicated(context, hits);
		}

		public override void PopulateScriptureIndex(ScriptureIndex index)
		{
			this.Package.PopulateScriptureIndex(index);
		}

		public override void PopulateWordIndex(WordIndex index)
		{
			this.Package.PopulateWordIndex(index);
		}

		public override AssociatedRecordCollection GetAssociatedRecords()
		{
			AssociatedRecordCollection records = base.GetAssociatedRecords();
			// The base records come first, and the package's records are appended to that same
			// collection.
			foreach (AssociatedRecord ar in this.Package.GetAssociatedRecords())
			{
				records.Add(ar);
			}
			return records;
		}

		public override string ToString()
		{
			return this.Name;
		}

		protected override object PreLoadField(string field, object value)
		{
			// The base conversion runs first, and its result is what the switch converts.
			value = base.PreLoadField(field, value);
			switch (field)
			{
				case "topics":
				case "scripture":
					// Both list fields share one conversion between stored text and a string
					// array, and PreSaveField applies the reverse.
					return Globals.PreLoadStrings(value as string);
				case "package":
					// The collect is passed in so that the loaded package is tied to it.
					return CollectPackage.PreLoad(value as string, this);
				default:
					return value;
			}
		}

		protected override object PreSaveField(string field, object value)
		{
			value = base.PreSaveField(field, value);
			switch (field)
			{
				case "topics":
				case "scripture":
					return Globals.PreSaveStrings(value as string[]);
				case "package":
					return CollectPackage.PreSave(value as CollectPackage);
				default:
					return value;
			}
		}

		/// <summary>
		/// These fields feed the verse and word indexes, so a change requires reindexing.
		/// </summary>
		protected override bool FieldChangeRequiresReindex(string fieldName)
		{
			switch (fieldName)
			{
				case "pageNumber":
				case "index":
				case "topics":
				case "scripture":
				case "package":
					return true;
				default:
					return base.FieldChangeRequiresReindex(fieldName);
			}
		}

		IContentPackage IPackageProvider.Package
		{
			// This exposes the same package under the IContentPackage type that IPackageProvider
			// requires.
			get { return this.Package; }
		}
	}

	/// <summary>
	/// Collect recordset sorted by position.
	/// </summary>
	public sealed class Collects : ModuleRecordsetBase<Collect, Collects>
	{
		public Collects(ModuleBase module)
			: base(module, new string[]
				{
					"categoryID",
					"position",
					"name",
					"pageNumber",
					"index",
					"topics",
					"scripture"
				})
		{
		}

		protected override Collect[] GetDefaults()
		{
			return new Collect[] { Collect.Empty };
		}

		public override bool BelongsInVerseIndex
		{
			get { return true; }
		}

		public override bool BelongsInWordIndex
		{
			get { return true; }
		}

		public override bool HasStaticCategories
		{
			get { return false; }
		}
	}
}
