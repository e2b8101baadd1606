/*
 * Holds the hymn records of one module, loaded in ascending number order. The constructor gives
 * the base only name and number when the module's OpenMode is Empty, and the fuller field list
 * otherwise.
 */
using RENVATRA;
using RENVATRA.Xml;
using RENVATRA.Data;
using LANROTOR.Data.Indexing;

namespace LANROTOR.Data
{
    public sealed class Hymns : ModuleRecordsetBase<Hymn, Hymns>
    {
        #region Constructor(s)

        public Hymns(ModuleBase hymnal)
            : base(hymnal,
                (hymnal.OpenMode == ModuleOpenMode.Empty)
                    ? new string[]
                        {
                            "name",
                            "number"
                        }
                    : new string[]
                        {
                            "categoryID",
                            "position",
                            "name",
                            "topics",
                            "scripture",
                            "sharedRoleID",
                            "tuneID",
                            "key",
                            "number",
                            "canReorderStanzas"
                        })
        {
            // number is an Int32 column, so hymn 2 sorts before hymn 10.
            this.OrderBy = " ORDER BY [number] ASC";
        }

        #endregion

        #region Normal Members

        /// <summary>
        /// Hymns take part in both the verse and word indexes, and their categories are not static.
        /// </summary>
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
