/*
 * Defines the category record, whose rows carry a name, an owning table name and a parent category
 * id, and supplies the shared built-in categories. The field layout comes from the static schema
 * array returned through the schema override, and the property accessors read and write those
 * fields by name through the record indexer. GetFullPath walks the Category chain upward. The
 * static constructor creates one empty category plus four holiday groups that holiday records map
 * their type onto.
 */
using System;
using System.Text;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    public sealed class Category : ModuleRecordBase<Category, Categories>
    {
        #region Data
        /// <summary>
        /// Column order, types and string lengths for every stored field; the 150-character limits
        /// here are the same bounds the property setters truncate to.
        /// </summary>
        private static RecordFieldSchema[] _schema = new RecordFieldSchema[]
        { 
            new RecordFieldSchema("id", typeof(Guid), true, false),
            new RecordFieldSchema("created3", typeof(Int64)),
            new RecordFieldSchema("createdBy", typeof(string), 50),
            new RecordFieldSchema("modified3", typeof(Int64)),
            new RecordFieldSchema("modifiedBy", typeof(string), 50),
            new RecordFieldSchema("position", typeof(int)),
            new RecordFieldSchema("table", typeof(string), 150),
            new RecordFieldSchema("categoryID", typeof(Guid)),
            new RecordFieldSchema("name", typeof(string), 150)
        };
        #endregion

        #region Data 2.0
        /// <summary>
        /// Null is stored as an empty string and longer names are cut to 150 characters to fit the
        /// column; a missing or non-string value reads back as empty.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string tableName
        {
            get { return (this["table"] is string) ? (string)this["table"] : ""; }
            set
            {
                if (value == null)
                    value = "";

                if (value.Length > 150)
                    value = value.Substring(0, 150);

                this["table"] = value;
            }
        }

        /// <summary>
        /// Read-only; reads back Guid.Empty when the field is unset or holds another type.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        internal Guid categoryID
        {
            get { return (this["categoryID"] is Guid) ? (Guid)this["categoryID"] : Guid.Empty; }
        }
        #endregion

        /// <summary>
        /// Builds the path by prepending each ancestor. For Child under Parent it yields
        /// "Parent\Child\", so the result always ends with a backslash, and a category with no
        /// parent gives just "Name\".
        /// </summary>
        public string GetFullPath()
        {
            StringBuilder sb = new StringBuilder();
            for (Category c = this; c != null; c = c.Category)
            {
                sb.Insert(0, "\\");
                sb.Insert(0, c.Name);
            }

            return sb.ToString();
        }

        protected override RENVATRA.Data.RecordFieldSchema[] schema
        {
            get { return _schema; }
        }

        protected override object PreLoadField(string field, object value)
        {
            value = base.PreLoadField(field, value);
            return value;
        }

        protected override object PreSaveField(string field, object value)
        {
            value = base.PreSaveField(field, value);
            return value;
        }

        public static Category Empty;
        public static Category HolidaySeasonal;
        public static Category HolidayFestival;
        public static Category HolidayOccasion;
        public static Category HolidaySecular;

        /// <summary>
        /// The shared categories are fixed defaults of every module's Categories table; the
        /// holiday categories group the holidays by HolidayType.
        /// </summary>
        static Category()
        {
            Empty = CreateBuiltIn(Guid.Empty, "");
            HolidaySeasonal = CreateBuiltIn(new Guid("0c8e2b6a3f4d4e0f9b1a7d5c2e6f0a01"), "Seasonal");
            HolidayFestival = CreateBuiltIn(new Guid("0c8e2b6a3f4d4e0f9b1a7d5c2e6f0a02"), "Festivals and Commemorations");
            HolidayOccasion = CreateBuiltIn(new Guid("0c8e2b6a3f4d4e0f9b1a7d5c2e6f0a03"), "Occasions");
            HolidaySecular = CreateBuiltIn(new Guid("0c8e2b6a3f4d4e0f9b1a7d5c2e6f0a04"), "Secular");
        }

        private static Category CreateBuiltIn(Guid id, string name)
        {
            Category category = CreateDefault();
            category.id = id;
            category.Name = name;
            return category;
        }
    }
}
