/*
 * Holds the recordset of Liturgy records. Its static constructor builds the shared Liturgy.Empty
 * record, and GetDefaults hands back that one instance. The instance constructor passes the base a
 * list of field names chosen by the module's open mode. The three overridden flags report constant
 * values.
 */
using System;
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.Data;

namespace LANROTOR.Data
{
	public sealed class Liturgies : 
        LiturgyRecordsetBase<LiturgyElement, Liturgy, Liturgies,
            LiturgyElementCollection, ModuleBase>
	{
        /// <summary>
        /// Creates the shared Empty record, named "None" with Guid.Empty as its id. GetDefaults
        /// returns this same instance.
        /// </summary>
        static Liturgies()
        {
            Liturgy.Empty = RecordBase<Liturgy, Liturgies>.CreateDefault();
            Liturgy.Empty.id = Guid.Empty;
            Liturgy.Empty.Name = "None";
        }

		/// <summary>
		/// In Empty open mode only "name" is listed. Otherwise seven fields are listed, leaving out
		/// id and the created and modified fields of Liturgy's schema.
		/// </summary>
		public Liturgies(ModuleBase hymnal) : 
            base(hymnal, 
            hymnal.OpenMode == ModuleOpenMode.Empty ?
            new string[]
            { 
                "name"
            } : new string[]
            {
                "categoryID", "position", "name", "xaml", "notes",
                "authors2", "copyrights2"
            })
		{
		}

        protected override Liturgy[] GetDefaults()
        {
            // A new array is built on each call, but it always holds the same shared Empty
            // instance.
            return new Liturgy[] { Liturgy.Empty };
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
