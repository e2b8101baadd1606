/*
 * Holds the rite records of one module and supplies the shared Rite.Empty as its only default. The
 * constructor gives the base just the name field when the module's OpenMode is Empty, and the full
 * field list otherwise.
 */
using System;
using RENVATRA;
using RENVATRA.IO;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Indexing;

namespace LANROTOR.Data
{
    public sealed class Rites : LiturgyRecordsetBase<LiturgyElement, Rite, Rites, LiturgyElementCollection, ModuleBase>
    {
        #region Constructor(s)
        /// <summary>
        /// Runs once, before Rites is first used, and fills Rite.Empty with a default rite whose id
        /// is Guid.Empty and whose name is "Empty".
        /// </summary>
        static Rites()
        {
            Rite.Empty = Rite.CreateDefault();
            Rite.Empty.id = Guid.Empty;
            Rite.Empty.Name = "Empty";
        }

        public Rites(ModuleBase hymnal)
            : base(hymnal, 
                (hymnal.OpenMode == ModuleOpenMode.Empty) 
                    ? new string[]
                        {
                            "name"
                        }
                    : new string[]
                        {
                            "position",
                            "name",
                            "categoryID",
                            "pageNumber",
                            "xaml",
                            "notes",
                            "authors2",
                            "copyrights2",
                        })
        {
        }
        #endregion

        /// <summary>
        /// Every call returns the same Rite.Empty instance.
        /// </summary>
        protected override Rite[] GetDefaults()
        {
            return new Rite[] { Rite.Empty };
        }

        #region Normal Members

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
        #endregion
    }
}
