/*
 * Keeps a per-module index of records keyed by verse number and answers verse-based searches
 * against it. Records enter through GetRecordIndex, which asks each record to fill a fresh
 * ScriptureIndex, or through AddValues, which copies every key and value from an existing
 * ScriptureIndex. When stored values are loaded, PreLoadValue stamps each resulting hit with the
 * verse it was stored under. Search turns a set of pericopes into a single list of verse keys and
 * runs one OR query over them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANROTOR.Data.Search;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Documents;
using LANROTOR.Data.Indexing;
using LANROTOR.Text;

namespace LANROTOR.Data
{
	/// <summary>
	/// Defines a scripture index that is a part of a module.
	/// </summary>
	public class ModuleScriptureIndex : ModuleIndexBase<int>
	{
		#region <Schema>
		static RecordFieldSchema[] schema = new RecordFieldSchema[]
		{
			 new RecordFieldSchema("id", typeof(Autonumber))
			,new RecordFieldSchema("verseNumber", typeof(int))
			,new RecordFieldSchema("recordsetName", typeof(string), 50)
			,new RecordFieldSchema("recordID", typeof(Guid))
			,new RecordFieldSchema("packageID", typeof(Guid))
			,new RecordFieldSchema("hits", typeof(string))
			,new RecordFieldSchema("title", typeof(string))
		};
		#endregion
		public ModuleScriptureIndex(ModuleBase module)
			: this(schema, module)
		{
		}

		/// <summary>
		/// The final argument names verseNumber as the index key, so every value added or searched
		/// here is addressed by that integer.
		/// </summary>
		protected ModuleScriptureIndex(RecordFieldSchema[] schema, ModuleBase module)
			: base(schema, module, "ModuleScriptureIndex", "verseNumber")
		{
		}

		public SearchResultCollection Search(PericopeCollection pericopes)
		{
			SearchResultCollection results = new SearchResultCollection();
			Search(pericopes, results);
			return results;
		}

		public void Search(PericopeCollection pericopes, SearchResultCollection results)
		{
			List<int> keys = new List<int>();
			foreach (Pericope p in pericopes)
			{
				List<int> pKeys = p.RangeList.ToList();
				// Each pericope's range contributes its verse numbers to one shared key list, so
				// several passages become a single query rather than one query per pericope.
				CollectionUtilities.CombineCollections<int>(keys, pKeys, default(CollectionCombineMode));
			}
			// The keys are joined with Or, so a record matches if it is indexed under any verse in
			// any of the pericopes.
			Search(keys, SearchCommandOperator.Or, false, results);
		}

		public void AddValues(ScriptureIndex index)
		{
			foreach (int verseNumber in index.Keys)
			{
				foreach (iValue value in index[verseNumber])
				{
					AddValue(verseNumber, value);
				}
			}
		}

		protected override List<iHit> PreLoadValue(int verseNumber, object value)
		{
			List<iHit> hits = PreLoadValue(value);
			// The hits come back from the single-argument overload, and each is stamped here with
			// the verse key it was loaded under.
			for (int i=0; i < hits.Count; i++)
			{
				hits[i].VerseNumber = verseNumber;
			}
			return hits;
		}

		protected override ObjectIndexBase<int> GetRecordIndex(IModuleRecord record)
		{
			ScriptureIndex index = new ScriptureIndex();
			((IIndexableObject)record).PopulateScriptureIndex(index);
			return index;
		}
	}
}
