using System;
using RENVATRA.Data;

namespace LANROTOR.Data
{
	/// <summary>
	/// A reusable liturgical element. Like a Rite, it holds one root element (its data), whose
	/// type, packages and settings are used by every element that refers to it.
	/// </summary>
	public sealed class CommonElement : LiturgyRecordBase<LiturgyElement, CommonElement, CommonElements, LiturgyElementCollection, ModuleBase>
	{
		protected override RecordFieldSchema[] schema
		{
			get { return _schema; }
		}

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
			new RecordFieldSchema("xaml", typeof(String)),
			new RecordFieldSchema("notes", typeof(String))
		};

		/// <summary>
		/// "No common element" (id Guid.Empty); lookups return it instead of null.
		/// </summary>
		public static CommonElement Empty;

		/// <summary>
		/// The built-in common elements offered for every service: one per basic element type.
		/// </summary>
		public static CommonElement Collect, Heading, Hymn, Rubric, Subheading;

		static CommonElement()
		{
			Empty = CreateBuiltIn(Guid.Empty, "None", LiturgyElementTypes.Default);
			Collect = CreateBuiltIn(new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01), "Collect", LiturgyElementTypes.Collect);
			Heading = CreateBuiltIn(new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02), "Heading", LiturgyElementTypes.Heading);
			Hymn = CreateBuiltIn(new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03), "Hymn", LiturgyElementTypes.Hymn);
			Rubric = CreateBuiltIn(new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x04), "Rubric", LiturgyElementTypes.Rubric);
			Subheading = CreateBuiltIn(new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x05), "Subheading", LiturgyElementTypes.Caption);
		}

		private static CommonElement CreateBuiltIn(Guid id, string name, LiturgyElementType type)
		{
			CommonElement element = CreateDefault();
			element.id = id;
			element.Name = name;
			element.Data.Type = type;
			return element;
		}

		/// <summary>
		/// A new common element always gets its root element first, so Data finds it.
		/// </summary>
		protected override void OnInstantiateNew()
		{
			base.OnInstantiateNew();
			LiturgyElement root = this.Elements.Append();
			root.Name = this.Name;
		}

		/// <summary>
		/// Gets the root element that holds this common element's content; null when there is none.
		/// </summary>
		public LiturgyElement Data
		{
			get
			{
				if (this.Elements == null || this.Elements.Count == 0) return null;
				return this.Elements[0];
			}
		}

		/// <summary>
		/// Data, under the name ServiceElement and the element editors give it.
		/// </summary>
		public LiturgyElement data
		{
			get { return this.Data; }
		}

		/// <summary>
		/// Keeps the root element's name equal to the common element's name.
		/// </summary>
		protected override void OnNameChanged(EventArgs e)
		{
			LiturgyElement root = this.Data;
			if (root != null)
				root.Name = this.Name;
			base.OnNameChanged(e);
		}

		public override string ToString()
		{
			return this.Name;
		}
	}

	public sealed class CommonElements : LiturgyRecordsetBase<LiturgyElement, CommonElement, CommonElements, LiturgyElementCollection, ModuleBase>
	{
		public CommonElements(ModuleBase module)
			: base(module, new string[] { "position", "name", "categoryID", "xaml", "notes" })
		{
			Name = "Common Elements";
		}

		protected override CommonElement[] GetDefaults()
		{
			return new CommonElement[] { CommonElement.Empty, CommonElement.Collect, CommonElement.Heading, CommonElement.Hymn, CommonElement.Rubric, CommonElement.Subheading };
		}

		public override bool BelongsInWordIndex
		{
			get { return true; }
		}
	}
}
