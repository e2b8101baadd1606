using System;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;
using RENVATRA.Documents;

namespace LANROTOR.Data
{
	public sealed class Liturgy :
        LiturgyRecordBase<LiturgyElement, Liturgy, Liturgies, 
            LiturgyElementCollection, ModuleBase>
	{
        private static RecordFieldSchema[] _schema = new RecordFieldSchema[]
        {
            // primary key
            new RecordFieldSchema("id", typeof(Guid), true, false),
            new RecordFieldSchema("created3", typeof(long)),
            new RecordFieldSchema("createdBy", typeof(string), 50),
            new RecordFieldSchema("modified3", typeof(long)),
            new RecordFieldSchema("modifiedBy", typeof(string), 50),
            new RecordFieldSchema("position", typeof(int)),
            new RecordFieldSchema("name", typeof(string), 150),
            new RecordFieldSchema("categoryID", typeof(Guid)),
            new RecordFieldSchema("xaml", typeof(string)),
            new RecordFieldSchema("notes", typeof(string)),
            new RecordFieldSchema("authors2", typeof(string)),
            new RecordFieldSchema("copyrights2", typeof(string))
        };

        protected override RecordFieldSchema[] schema
        {
            get { return _schema; }
        }

        public static Liturgy Empty;

		public Liturgy()
		{
		}

        public AuthorCollection authors
        {
            // The cast assumes the field holds an AuthorCollection, which is what PreLoadField
            // returns for authors2; any other non-null object in the field makes the cast throw.
            get { return (AuthorCollection)this["authors2"]; }
            set { this["authors2"] = value; }
        }

        public CopyrightCollection copyrights
        {
            get { return (CopyrightCollection)this["copyrights2"]; }
            set { this["copyrights2"] = value; }
        }

        protected override void OnAfterFieldChanged(RecordFieldChangedEventArgs e)
        {
            switch (e.Field)
            {
                // Raised before the base handler runs, so category listeners fire ahead of
                // whatever the base does for every field.
                case "categoryID":
                    OnCategoryChanged(EventArgs.Empty);
                    break;
            }

            base.OnAfterFieldChanged(e);
        }

        protected override bool FieldChangeRequiresReindex(string fieldName)
        {
            switch (fieldName)
            {
                // These three return true here; any other name, including name and xaml, falls
                // through to the base decision.
                case "notes":
                case "authors2":
                case "copyrights2":
                    return true;
            }
            return base.FieldChangeRequiresReindex(fieldName);
        }
        
        protected override object PreLoadField(string field, object value)
        {
            // The base conversion runs first, so the collection parsers receive its output; a
            // value that is not a string reaches PreLoad as null.
            value = base.PreLoadField(field, value);
            switch (field)
            {
                case "authors2":
                    return AuthorCollection.PreLoad(value as string);
                case "copyrights2":
                    return CopyrightCollection.PreLoad(value as string);
            }
            return value;
        }

        protected override object PreSaveField(string field, object value)
        {
            // Mirror of PreLoadField: collections are turned back into their stored form after the
            // base step, and a value of the wrong type reaches PreSave as null.
            value = base.PreSaveField(field, value);
            switch (field)
            {
                case "authors2":
                    return AuthorCollection.PreSave(value as AuthorCollection);
                case "copyrights2":
                    return CopyrightCollection.PreSave(value as CopyrightCollection);
            }
            return value;
        }
    }
}
