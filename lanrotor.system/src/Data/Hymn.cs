/*
 * Holds one hymn record whose fields are declared in the schema and read and written through the
 * record indexer. Its properties turn raw stored values such as DBNull and strings into typed
 * results with defaults. PreLoadField and PreSaveField convert topics, scripture and the package
 * between their stored strings and in-memory forms, so the properties see arrays and a
 * HymnPackage. Searching, indexing and package lookup are passed on to the HymnPackage, and
 * FieldChangeRequiresReindex reports which field changes must rebuild the indexes. A MIDI blob can
 * be copied to or from a file in the temp folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
    public sealed class Hymn : ModuleRecordBase<Hymn, Hymns>, IPackageProvider
    {
        /// <summary>
        /// A new hymn starts with number "0", which the setter stores as 0 and the getter shows as
        /// "000", so ToString shows just the name. It also gets a HymnPackage from
        /// PackageBase.Create, since Package may not be null.
        /// </summary>
        protected override void OnInstantiateNew()
        {
            base.OnInstantiateNew();

            this.number = "0";
            this.Package = PackageBase<HymnPackage>.Create();
        }

        #region Schema

        protected override RecordFieldSchema[] schema
        {
            get { return _schema; }
        }

        /// <summary>
        /// topics, scripture and package are stored as strings and converted in PreLoadField and
        /// PreSaveField; number is stored as an int although its property is a string.
        /// </summary>
        private static RecordFieldSchema[] _schema =
            new RecordFieldSchema[]
            {
                new RecordFieldSchema("id", typeof(Guid), true, false),
                new RecordFieldSchema("created3", typeof(Int64)),
                new RecordFieldSchema("createdBy", typeof(String), 50),
                new RecordFieldSchema("modified3", typeof(Int64)),
                new RecordFieldSchema("modifiedBy", typeof(String), 50),
                new RecordFieldSchema("position", typeof(Int32)),
                new RecordFieldSchema("name", typeof(String), 150),
                new RecordFieldSchema("categoryID", typeof(Guid)),
                new RecordFieldSchema("number", typeof(Int32)),
                new RecordFieldSchema("topics", typeof(String)),
                new RecordFieldSchema("scripture", typeof(String)),
                new RecordFieldSchema("sharedRoleID", typeof(Guid)),
                new RecordFieldSchema("tuneID", typeof(Guid)),
                new RecordFieldSchema("key", typeof(String), 6),
                new RecordFieldSchema("canReorderStanzas", typeof(Boolean)),
                new RecordFieldSchema("isElectronicOnly", typeof(Boolean)),
                new RecordFieldSchema("package", typeof(String))
            };

        #endregion

        #region Public Members

        /// <summary>
        /// Null whenever the stored value is not a string array.
        /// </summary>
        public string[] scripture
        {
            get { return this["scripture"] as string[]; }
            set { this["scripture"] = value; }
        }

        [Browsable(false)]
        public Guid tuneID
        {
            get
            {
                object o = this["tuneID"];
                if (o is Guid) return (Guid)o;
                return Guid.Empty;
            }
            set { this["tuneID"] = value; }
        }

        /// <summary>
        /// Stored as the enum's name; ParseEnum is given KeySignature.Empty as the fallback for a
        /// missing or unrecognised name.
        /// </summary>
        public KeySignature key
        {
            get
            {
                string keyName = this["key"] as string;

                return DataUtilities.ParseEnum<KeySignature>(keyName, KeySignature.Empty);
            }
            set { this["key"] = value.ToString(); }
        }

        /// <summary>
        /// Reads "" for anything but a string; the setter maps null to "" and keeps only the first
        /// 100 characters.
        /// </summary>
        public string category
        {
            get 
            { 
                object o = this["category"]; 
                return (o is string ? (string)o : ""); 
            }
            set
            {
                if (value == null)
                    value = "";
                if (value.Length > 100)
                    value = value.Substring(0, 100);
                this["category"] = value;
            }
        }

        public string[] topics
        {
            get { return this["topics"] as string[]; }
            set { this["topics"] = value; }
        }

        [Browsable(false)]
        public Guid sharedRoleID
        {
            get
            {
                object o = this["sharedRoleID"];
                if (o is Guid) return (Guid)o;
                return Guid.Empty;
            }
            set { this["sharedRoleID"] = value; }
        }

        /// <summary>
        /// Stored as an int and read back zero-padded to at least three digits, so 7 gives "007"
        /// and 1234 gives "1234"; anything else, such as DBNull, reads as "".
        /// </summary>
        public string number
        {
            get
            {
                object o = this["number"];
                if (o is int)
                {
                    return ((int)o).ToString("000");
                }
                return "";
            }
            set
            {
                // An empty string clears the number to DBNull, after which the getter returns "".
                if (value.Length == 0)
                {
                    this["number"] = DBNull.Value;
                    return;
                }
                string modified = "";

                // Only digit characters are kept, so "12a" stores 12; input with no digits, or too
                // many to fit an int, does not parse and keeps the stored number.
                for (int i = 0; i < value.Length; i++)
                {
                    if (Char.IsNumber(value, i))
                    {
                        modified += value[i];
                    }
                }

                int parsed;
                if (int.TryParse(modified, out parsed))
                    this["number"] = parsed;
            }
        }

        [Browsable(false)]
        [ReadOnly(true)]
        public bool canReorderStanzas
        {
            // False unless a bool true is stored; DBNull reads as false. IsElectronicOnly below
            // works the same way.
            get
            {
                object o = this["canReorderStanzas"];

                return (o is bool && (bool)o);
            }
            set
            {
                this["canReorderStanzas"] = value;
            }
        }

        [Browsable(false)]
        [ReadOnly(true)]
        public bool IsElectronicOnly
        {
            get
            {
                object o = this["isElectronicOnly"];
                return (o is bool && (bool)o);
            }
            set
            {
                this["isElectronicOnly"] = value;
            }
        }

        public HymnPackage Package
        {
            get
            {
                return this["package"] as HymnPackage;
            }
            // Rejects null. Here it is set only by OnInstantiateNew; loaded hymns get their
            // package from PreLoadField.
            private set
            {
                if (value == null) throw new ArgumentNullException();
                this["package"] = value;
            }
        }

        /// <summary>
        /// Looked up by sharedRoleID in the system module's SharedRoles; setting null stores
        /// Guid.Empty.
        /// </summary>
        [DefaultValue("None")]
        public SharedRole SharedRole
        {
            get 
            {
                return Globals.SystemModule.SharedRoles.Find(this.sharedRoleID);
            }
            set
            {
                this.sharedRoleID = (value == null ? Guid.Empty : value.id);
            }
        }

        public Tune Tune
        {
            // Throws when the hymn has no Module, although the tune is looked up by tuneID across
            // Globals.Modules.
            get
            {
                if (this.Module == null) throw new Exception("hymnal is null");
                string name = this.Module.Name;

                return Globals.Modules.FindTune(this.tuneID);
            }
            set
            {
                this.tuneID = (value == null ? Guid.Empty : value.id);
            }
        }

        /// <summary>
        /// The hymn's own package is matched first and reported as not a template; any other id is
        /// left to the base class.
        /// </summary>
        public override bool TryFindingPackage(Guid id, out bool isTemplatePackage, ref IPackage package)
        {
            if (id.Equals(this.Package.PackageID))
            {
                isTemplatePackage = false;
                package = this.Package;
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

        /// <summary>
        /// Separates number and name with two spaces, giving "012  Name"; unlike ToString it keeps
        /// "000".
        /// </summary>
        public string ToString(bool appendModuleBaseName)
        {
            return String.Format("{0}  {1}", this.number, this.Name);
        }

        public override string ToString()
        {
            // Number 0, shown as "000", is left out, so a new hymn shows just its name; otherwise
            // number and name are joined with one space, giving "012 Name".
            if (this.number.Equals("000")) return this.Name;

            return this.number + " " + this.Name;
        }

        /// <summary>
        /// Adds the package's associated records and, when the tune is not Tune.Empty, a Linked
        /// entry for it; reading Tune throws if the hymn has no Module.
        /// </summary>
        public override AssociatedRecordCollection GetAssociatedRecords()
        {
            AssociatedRecordCollection records = base.GetAssociatedRecords();

            foreach (AssociatedRecord ar in this.Package.GetAssociatedRecords())
            {
                records.Add(ar);
            }

            if (this.Tune != Tune.Empty)
            {
                records.Add(new AssociatedRecord()
                {
                    Association = Association.Linked,
                    LinkedTo = "Hymn",
                    Record = this.Tune
                });
            }

            return records;
        }

        protected override void OnAfterFieldChanged(RecordFieldChangedEventArgs e)
        {
            // The number is part of ToString's text, so a number change is also announced as a
            // name change.
            if (e.Field.Equals("number"))
            {
                this.OnNameChanged(EventArgs.Empty);
            }

            base.OnAfterFieldChanged(e);
        }

        /// <summary>
        /// Writes the stored midi bytes to a temp file named by the hymn id as 32 lower-case hex
        /// digits plus ".mid" and returns its path. An existing file is returned as is, without
        /// comparing its content. Returns "" when no bytes are stored.
        /// </summary>
        public string GetMidiPath()
        {
            byte[] data = this["midi"] as byte[];

            if (data == null || data.Length == 0) return "";

            string path = Globals.TempPath + this.id.ToString("N").ToLower() + ".mid";

            if (!File.Exists(path))
            {
                FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                BinaryWriter writer = new BinaryWriter(stream);

                writer.Write(data);
                writer.Flush();
                writer.Close();
            }

            return path;
        }

        /// <summary>
        /// Copies the whole file into the midi field; a missing path leaves the field unchanged.
        /// </summary>
        public void SetMidiPath(string path)
        {
            byte[] data = new byte[0];

            if (File.Exists(path))
            {
                FileStream stream = new FileStream(path,FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(stream);

                data = reader.ReadBytes((int)stream.Length);

                reader.Close();
                stream.Close();

                this["midi"] = data;
            }
        }

        /// <summary>
        /// topics and scripture are stored as one string and read as arrays through
        /// Globals.PreLoadStrings; the package string becomes a HymnPackage tied to this hymn.
        /// </summary>
        protected override object PreLoadField(string field, object value)
        {
            value = base.PreLoadField(field, value);

            switch (field)
            {
                case "topics":
                case "scripture":
                    return Globals.PreLoadStrings(value as string);

                case "package":
                    return HymnPackage.PreLoad(value as string, this);

                default:
                    return value;
            }
        }

        

        /// <summary>
        /// The reverse of PreLoadField, applied after the base class conversion.
        /// </summary>
        protected override object PreSaveField(string field, object value)
        {
            value = base.PreSaveField(field, value);

            switch (field)
            {
                case "topics":
                case "scripture":
                    return Globals.PreSaveStrings(value as string[]);

                case "package":
                    return HymnPackage.PreSave(value as HymnPackage);

                default:
                    return value;
            }
        }

        /// <summary>
        /// These six fields, the package among them, force a rebuild of the indexes; other fields
        /// follow the base rules.
        /// </summary>
        protected override bool FieldChangeRequiresReindex(string fieldName)
        {
            switch (fieldName)
            {
                case "number":
                case "topics":
                case "scripture":
                case "tuneID":
                case "sharedRoleID":
                case "package":
                    return true;

                default:
                    return base.FieldChangeRequiresReindex(fieldName);
            }
        }

        /// <summary>
        /// Exposes the same HymnPackage through IPackageProvider.
        /// </summary>
        IContentPackage IPackageProvider.Package
        {
            get
            {
                return this.Package;
            }
        }

        #endregion
    }
}
