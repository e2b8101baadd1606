/*
 * Collects a lectionary's holiday records, supplies Holiday.Empty as the default entry, and builds
 * a tree that groups holidays by type for display. It keeps a reference to its Lectionary, which
 * Holiday uses to reach the Suggestions set and the series length, and it caches one ChurchYear
 * built from these holidays. Saving a holiday first saves every suggestion that refers to it.
 */
using System;
using System.Collections.Generic;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Controls;
using LANROTOR.Data;

namespace LANROTOR.Data
{
    public sealed class Holidays : ModuleRecordsetBase<Holiday, Holidays>
    {
        /// <summary>
        /// Passes a field-name list to the base recordset; in Empty open mode the list leaves out
        /// position, liturgyID and constantPropers.
        /// </summary>
        public Holidays(Lectionary lectionary) :
            base(lectionary,
                lectionary.OpenMode == ModuleOpenMode.Empty
                    ? new string[] { "type", "name", "fullName", "dynamicName", "alternateName", "formula", "season", "color", "dontAutoPlan" }
                    : new string[] { "position", "type", "name", "fullName", "dynamicName", "alternateName", "formula", "season", "color", "liturgyID", "constantPropers", "dontAutoPlan" })
        {
            this.lectionary = lectionary;
        }

        /// <summary>
        /// Holiday.Empty is the only default record, so the shared "None" placeholder is offered in
        /// every lectionary's holidays.
        /// </summary>
        protected override Holiday[] GetDefaults()
        {
            return new Holiday[] { Holiday.Empty };
        }

        /// <summary>
        /// Static, so the setting applies to Holiday.GetCategory across all lectionaries at once.
        /// </summary>
        public static bool IncludeLectionaryInCategory
        {
            get { return includeLectionaryInCategory; }
            set { includeLectionaryInCategory = value; }
        }
        private static bool includeLectionaryInCategory = false;

        public override bool BelongsInVerseIndex
        {
            get { return true; }
        }
        public override bool BelongsInWordIndex
        {
            get { return true; }
        }

        public Lectionary Lectionary
        {
            get { return lectionary; }
        }
        private Lectionary lectionary;

        #region Public Members
        /// <summary>
        /// Returns one instance with no year for each holiday whose type is Occasion, in recordset
        /// order.
        /// </summary>
        public HolidayInstance[] GetOccasions()
        {
            List<HolidayInstance> instances = new List<HolidayInstance>();
            foreach (Holiday holiday in this)
            {
                if (holiday.type == HolidayType.Occasion)
                    instances.Add(holiday.GetInstance(null));
            }

            HolidayInstance[] results = new HolidayInstance[instances.Count];
            instances.CopyTo(results, 0);
            return results;
        }

        #region ChurchYear
        /// <summary>
        /// Only the most recently requested year is cached; asking for a different year replaces
        /// it, and GetChurchYear(DateTime) uses only the date's calendar year.
        /// </summary>
        private ChurchYear churchYear;

        public ChurchYear GetChurchYear(DateTime date)
        {
            return GetChurchYear(date.Year);
        }

        public ChurchYear GetChurchYear(int year)
        {
            if (churchYear == null || churchYear.year != year)
                churchYear = new ChurchYear(year, this);
            return churchYear;
        }
        #endregion
        #endregion

        /// <summary>
        /// The four holiday categories are shared static objects, so each call replaces the tree
        /// node stored on them as well as on every holiday. Holidays are placed under the node for
        /// their type; a type outside those four still gets a node but is left out of the tree.
        /// </summary>
        public override RENVATRA.Controls.ITreeNodeCollection ToNodes(bool includeDefaultValues, bool areCategoriesSelectable)
        {
            RENVATRA.Controls.ITreeNodeCollection nodes = new RENVATRA.Controls.TreeNodeCollection();
            RENVATRA.Controls.ITreeNode node;

            RENVATRA.Controls.ITreeNode nodeSeasonal = new RENVATRA.Controls.TreeNode((object)Category.HolidaySeasonal);
            RENVATRA.Controls.ITreeNode nodeFestival = new RENVATRA.Controls.TreeNode((object)Category.HolidayFestival);
            RENVATRA.Controls.ITreeNode nodeOccasion = new RENVATRA.Controls.TreeNode((object)Category.HolidayOccasion);
            RENVATRA.Controls.ITreeNode nodeSecular = new RENVATRA.Controls.TreeNode((object)Category.HolidaySecular);
            ((IModuleRecord)Category.HolidaySeasonal).node = nodeSeasonal;
            ((IModuleRecord)Category.HolidayFestival).node = nodeFestival;
            ((IModuleRecord)Category.HolidayOccasion).node = nodeOccasion;
            ((IModuleRecord)Category.HolidaySecular).node = nodeSecular;

            nodes.Add(nodeSeasonal);
            nodes.Add(nodeFestival);
            nodes.Add(nodeOccasion);
            nodes.Add(nodeSecular);
            for (int i = 0; i < Count; i++)
            {
                Holiday holiday = this[i];
                node = new TreeNode((object)holiday);
                ((IModuleRecord)holiday).node = node;

                switch (holiday.type)
                {
                    case HolidayType.Seasonal:
                        nodeSeasonal.Nodes.Add(node);
                        break;
                    case HolidayType.Festival:
                        nodeFestival.Nodes.Add(node);
                        break;
                    case HolidayType.Occasion:
                        nodeOccasion.Nodes.Add(node);
                        break;
                    case HolidayType.Secular:
                        nodeSecular.Nodes.Add(node);
                        break;
                }
            }

            return nodes;
        }

        #region Save
        /// <summary>
        /// Every suggestion referencing the holiday is saved first; only the holiday's own save
        /// receives the timestamp.
        /// </summary>
        protected override bool? Save(Holiday record, long timestamp)
        {
            Guid recordID = record.id;

            // update all suggestions related to this holiday.
            Suggestions suggestions = this.Lectionary.Suggestions;
            for (int c = 0; c < suggestions.Count; c++)
                if (suggestions[c].holidayID.Equals(recordID))
                    suggestions[c].Save();

            return base.Save(record, timestamp);
        }
        #endregion
    }
}
