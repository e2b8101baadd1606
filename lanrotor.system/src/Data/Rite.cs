using System;
using System.Windows.Controls;
using RENVATRA;
using RENVATRA.IO;
using RENVATRA.Data;
using RENVATRA.Controls;
using RENVATRA.Documents;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Packages;
using System.Security.AccessControl;

namespace LANROTOR.Data
{
    public sealed class Rite : LiturgyRecordBase<LiturgyElement, Rite, Rites, LiturgyElementCollection, ModuleBase>,
        IXamlProvider
    {
        protected override void OnInstantiateNew()
        {
            base.OnInstantiateNew();

            // Appended first into the element list, so this is the element rootElement returns.
            LiturgyElement rootElement = this.Elements.Append();

            rootElement.Type = LiturgyElementTypes.Rite;
            rootElement.Name = this.Name;
        }

        #region Schema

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
                new RecordFieldSchema("pageNumber", typeof(String), 10),
                new RecordFieldSchema("xaml", typeof(String)),
                new RecordFieldSchema("notes", typeof(String)),
                new RecordFieldSchema("authors2", typeof(String)),
                new RecordFieldSchema("copyrights2", typeof(String)),
            };

        #endregion

        #region Public Members

        /// <summary>
        /// Reads "" for anything but a string; the setter maps null to "" and keeps at most 10
        /// characters, matching the schema's length for pageNumber.
        /// </summary>
        public string pageNumber
        {
            get
            {
                object o = this["pageNumber"];

                return (o is string ? (string)o : "");
            }
            set
            {
                if (value == null) value = "";
                if (value.Length > 10) value = value.Substring(0, 10);
                this["pageNumber"] = value;
            }
        }

        /// <summary>
        /// Gets a list of authors for this rite.
        /// </summary>
        public AuthorCollection authors
        {
            get { return (AuthorCollection)this["authors2"]; }
            set { this["authors2"] = value; }
        }
        /// <summary>
        /// Gets a list of copyright holders for this rite.
        /// </summary>
        public CopyrightCollection copyrights
        {
            get { return (CopyrightCollection)this["copyrights2"]; }
            set { this["copyrights2"] = value; }
        }
        #endregion

        /// <summary>
        /// Gets the root element of this rite.
        /// </summary>
        public LiturgyElement rootElement
        {
            // Null when the rite has no element list or an empty one, so callers must check before
            // use.
            get
            {
                if (this.Elements == null) return null;
                if (this.Elements.Count == 0) return null;
                return this.Elements[0];
            }
        }

        #region Events (used to keep the root element's name in synch)

        /// <summary>
        /// Copies the new name to the root element, if there is one, before the base handling runs.
        /// </summary>
        protected override void OnNameChanged(EventArgs e)
        {
            LiturgyElement rootElement = this.rootElement;

            if (rootElement != null)
            {
                rootElement.Name = this.Name;
            }

            base.OnNameChanged(e);
        }
        #endregion

        /// <summary>
        /// A categoryID change is announced through OnCategoryChanged before the base handling.
        /// </summary>
        protected override void OnAfterFieldChanged(RecordFieldChangedEventArgs e)
        {
            switch (e.Field)
            {
                case "categoryID":
                    this.OnCategoryChanged(EventArgs.Empty);
                    break;
            }

            base.OnAfterFieldChanged(e);
        }

        protected override bool FieldChangeRequiresReindex(string fieldName)
        {
            switch (fieldName)
            {
                case "authors2":
                case "copyrights2":
                case "notes":
                    return true;

                default:
                    return base.FieldChangeRequiresReindex(fieldName);
            }
        }

        protected override object PreLoadField(string field, object value)
        {
            value = base.PreLoadField(field, value);

            switch (field)
            {
                case "authors2":
                    return AuthorCollection.PreLoad(value as string);

                case "copyrights2":
                    return CopyrightCollection.PreLoad(value as string);

                default:
                    return value;
            }
        }

        protected override object PreSaveField(string field, object value)
        {
            value = base.PreSaveField(field, value);

            switch (field)
            {
                case "authors2":
                    return AuthorCollection.PreSave(value as AuthorCollection);

                case "copyrights2":
                    return CopyrightCollection.PreSave(value as CopyrightCollection);

                default:
                    return value;
            }
        }

        #region Public Static Members

        /// <summary>
        /// Set by the Rites static constructor, so it stays null until the Rites type is first
        /// used.
        /// </summary>
        public static Rite Empty;

        #endregion

        /// <summary>
        /// Builds the XAML package from the nodes GetLiveDocumentNodes returns.
        /// </summary>
        XdmlPackage IXamlProvider.ToXamlPackage()
        {
            return this.GetLiveDocumentNodes().ToXamlPackage();
        }
    }
}
