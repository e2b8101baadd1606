/*
 * Keeps one ProperPackageCollection per lectionary year for a holiday and returns it by year
 * number or by date. Each lookup adds one to the year before using it as a dictionary key. For
 * holidays with constant propers, every year folds onto a single key. A missing key is filled with
 * the holiday's default collection on first read. PreLoad and PreSave convert the dictionary to
 * and from XML, using each collection's ForYear as its key, and attach and detach calls pass the
 * owning record down to every stored collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using RENVATRA;
using RENVATRA.Data;
using LANROTOR.Data.Packages;
using LANROTOR.Data.Indexing;

namespace LANROTOR.Data
{
	/// <summary>
	///	Represents a helper class to manage proper collections and retrieve them by year.
	/// </summary>
	public sealed class ProperIndexer : AttachableObjectBase, INotifyRecordFieldChanged
	{
		private Holiday holiday;

		/// <summary>
		/// Keys are shifted years (year plus one), not raw year indexes.
		/// </summary>
		private Dictionary<int, ProperPackageCollection> dictionary = new Dictionary<int, ProperPackageCollection>();

		public ProperIndexer(Holiday holiday)
		{
		    this.holiday = holiday;
		}

	    public ProperPackageCollection this[DateTime date]
		{
			get
			{
				// The empty holiday reads as a fresh collection that is not stored; any other
				// holiday goes through its lectionary to turn the date into a year index.
				if (holiday == Holiday.Empty)
					return new ProperPackageCollection();
				else
                    return this[holiday.Lectionary.GetIndexForDate(date)];
			}
            set
            {
                this[holiday.Lectionary.GetIndexForDate(date)] = value;
            }
		}

		public ProperPackageCollection this[int year]
		{
			get
			{
				// Example: a read for year 2 returns key 3; with constantPropers, every year maps
				// to key 1.
				if (holiday.constantPropers)
					year = 0;
				year += 1;//0-index for lookup in the xml

				if (!dictionary.ContainsKey( year))
					dictionary.Add(year, ProperPackageCollection.GetDefault(this.holiday));

				return(ProperPackageCollection)dictionary[year];
			}
			set
			{
                if (holiday.constantPropers)
                    year = 0;
				year += 1;//0-index for lookup in the xml

				if (dictionary.ContainsKey( year))
					dictionary[year] = value;
				else
					dictionary.Add(year , value);

				// Only the setter raises the change notification, after storing the value.
				this.OnObjectChanged();
			}
		}

		public Dictionary<int, ProperPackageCollection> Dictionary
		{
			get
			{
				return dictionary;
			}
		}

        #region Static Factory Methods
		public static ProperIndexer PreLoad(Holiday holiday, string xml, int years)
		{
		    // Keys come straight from each parsed collection's ForYear, with no plus-one shift, so
		    // the XML already holds shifted keys. A repeated ForYear makes Dictionary.Add throw.
		    List<ProperPackageCollection> list = XmlObjectSerializer.ParseObjects<ProperPackageCollection>(xml, null);
            ProperPackageCollection collection;
            Dictionary<int, ProperPackageCollection> dictionary = new Dictionary<int, ProperPackageCollection>();
            for (int i = 0; i < list.Count; i++)
            {
                collection = list[i];
                dictionary.Add(collection.ForYear, collection);
            }

		    ProperIndexer indexer = new ProperIndexer(holiday);
			indexer.SetDictionaryInternal(dictionary);
		    return indexer;
		}

		public static string PreSave(ProperIndexer value)
		{
            List<ProperPackageCollection> list = new List<ProperPackageCollection>();
            ProperPackageCollection collection;
            Dictionary<int, ProperPackageCollection> dictionary = value.Dictionary;
            foreach (int k in dictionary.Keys)
            {
                collection = dictionary[k];
                // Copying the key into ForYear before serializing is what lets PreLoad rebuild the
                // same keys.
                collection.ForYear = k;
                list.Add(collection);
            }

            return PreSave(list);
		}

        public static string PreSave(ICollection<ProperPackageCollection> value)
        {
            return XmlObjectSerializer.WriteObjects(value);
        }
        #endregion

        /// <summary>
        /// Searches every stored year and returns the first package whose ID matches.
        /// isTemplatePackage always comes back false, and package is left as passed in when nothing
        /// matches.
        /// </summary>
        public bool TryFindingPackage(Guid id, out bool isTemplatePackage, ref IPackage package)
        {
            isTemplatePackage = false;

            IPackage current;
            foreach (ProperPackageCollection collection in this.dictionary.Values)
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    current = collection[i];
                    if (current.PackageID.Equals(id))
                    {
                        package = current;
                        return true;
                    }
                }
            }
            return false;
        }

		#region IIndexableObject Support
		/// <summary>
		/// Forwards indexing to every package in every stored year, including default collections
		/// created by earlier reads.
		/// </summary>
		public void PopulateScriptureIndex(ScriptureIndex index)
        {
            IPackage p;
            foreach (ProperPackageCollection collection in this.dictionary.Values)
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    p = collection[i];
                    p.PopulateScriptureIndex(index);
                }
            }
        }

        public void PopulateWordIndex(WordIndex index)
        {
            IPackage p;
            foreach (ProperPackageCollection collection in this.dictionary.Values)
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    p = collection[i];
                    p.PopulateWordIndex(index);
                }
            }
        }
		#endregion

		#region AttachableObject Implementation
		protected override void OnAttached(RecordEventArgs e)
		{
			base.OnAttached (e);

			// Each stored collection is attached to the same record this indexer was attached to.
			if (dictionary != null)
			{
                foreach (ProperPackageCollection v in dictionary.Values)
				{
                    v.Attach(base.Record);
				}
			}
		}
	
		protected override void OnDetached(RecordEventArgs e)
		{
			base.OnDetached (e);

			if (dictionary != null)
			{
                foreach (ProperPackageCollection v in dictionary.Values)
				{
                    v.Detach();
				}
			}
		}
        #endregion

        #region Backdoor For Reflection
        internal void SetDictionaryInternal(Dictionary<int, ProperPackageCollection> dictionary)
        {
            // A null dictionary is refused here, so the field is never null through this path.
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            // Passing the instance already held does nothing. Otherwise, when already attached,
            // the new collections are attached to the current record to match the state OnAttached
            // would have set.
            if (!object.ReferenceEquals(this.dictionary, dictionary))
            {
                this.dictionary = dictionary;

                if (this.IsAttached)
                {
                    foreach (ProperPackageCollection v in this.dictionary.Values)
                    {
                        v.Attach(this.Record);
                    }
                }
            }
        }
        #endregion
    }
}
