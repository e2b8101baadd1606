/*
 * Defines a hymnal module: a ModuleBase that owns four tables, for collects, hymns, liturgies and
 * rites. The constructor builds each table with this module, and GetAllTables adds them to the
 * base tables. The module also stores an abbreviation as UTF-8 bytes in its properties and lets
 * the user edit its properties through a dialog owned by the main window.
 */
using System;
using System.Text;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Documents;
using LANROTOR.Data;
using LANROTOR.Dialogs;
using LANROTOR.Properties;

namespace LANROTOR.Data
{
    public class Hymnal : ModuleBase
    {
        // TYPE CONSTANTS
        new public const string TYPE = "hymnal";
        // INSTANCE VARIABLES
        protected Collects collects;
        protected Hymns hymns;
        protected Liturgies liturgies;
        protected Rites rites;

        public Hymnal(
            string databaseName, 
            string username, 
            Guid id, 
            ModuleOpenMode openMode) : 
            base(databaseName, id, openMode)
        {
            this.collects = new Collects(this);
            this.hymns = new Hymns(this);
            this.liturgies = new Liturgies(this);
            this.rites = new Rites(this);
        }

        /// <summary>
        /// A missing or empty stored abbreviation reads as N/A, and that value is written back into
        /// the properties, so even a call to the getter can change the stored data.
        /// </summary>
        public virtual string Abbreviation
        {
            get
            {
                byte[] name = this.Properties["abbreviation"];
                string v;
                if (name == null) v = "";
                else v = Encoding.UTF8.GetString(name);
                if (v.Length > 0) return v;
                this.Properties["abbreviation"] = DataUtilities.PreSaveString("N/A");
                return "N/A";
            }
            set
            {
                // A null value is ignored and the stored abbreviation stays as it was; an empty
                // string is stored but later reads as N/A.
                if (value != null)
                    this.Properties["abbreviation"] = DataUtilities.PreSaveString(value);
            }
        }

        public override bool HasProperties
        {
            get { return true; }
        }

        public Collects Collects
        {
            get { return this.collects; }
        }

        public Hymns Hymns
        {
            get { return this.hymns; }
        }

        public Liturgies Liturgies
        {
            get { return this.liturgies; }
        }

        public Rites Rites
        {
            get { return this.rites; }
        }

        public override void EditProperties()
        {
            HymnalPropertiesDialog dialog = new HymnalPropertiesDialog(this);
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            dialog.ShowDialog();
        }

        protected override ITableCollection GetAllTables()
        {
            // The base tables come first, and the four hymnal tables are added to the same
            // collection after them.
            ITableCollection result = base.GetAllTables();
            result.Add(this.collects);
            result.Add(this.hymns);
            result.Add(this.liturgies);
            result.Add(this.rites);
            return result;
        }
    }
}
