/*
 * A search result for a holiday instance. It collects word-index entry IDs, loads their words and
 * hits from the holiday module's word index on first use, and takes its score, title and identity
 * from that data and from the holiday instance. After the parameterless constructor,
 * HolidayInstance must be set before Module, Record, Title or the hit properties are used.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RENVATRA.Data;
using LANROTOR.Data.Indexing;

namespace LANROTOR.Data.Search
{
    public class HolidayInstanceSearchResult : ISearchResult
	{
		private HolidayInstance holidayInstance;
		private Holiday holiday;
		private Lectionary lectionary;
		private Index<string, iHit> hitsByWord;
		private List<int> wordIndexEntryIDs = new List<int>();
        private List<iHit> allHits;

		public HolidayInstanceSearchResult()
		{
		}
		public HolidayInstanceSearchResult(HolidayInstance holidayInstance)
		{
			this.holidayInstance = holidayInstance;
			// The Holiday is read from the instance here, so a null instance throws.
			this.holiday = holidayInstance.Holiday;
		}

		/// <summary>
		/// Used for grouping all hits in a result.
		/// </summary>
		public List<iHit> AllHits
		{
			get
			{
				// Built once from WixHits and cached.
				if (this.allHits == null)
				{
					this.allHits = new List<iHit>();
					foreach (List<iHit> key in this.WixHits.Values)
					    this.allHits.Add(key);
				}
				return this.allHits;
			}
		}
		public string Group
		{
			get { return "Holidays"; }
		}
		public IModule Module
		{
			get { return this.holiday.Module; }
		}
		public Packages.IPackage Package
		{
			get { return null; }
		}
		public string RecordsetName
		{
			get { return "Holidays"; }
		}
		public IModuleRecord Record
		{
			get { return this.holiday; }
		}
		public string Title
		{
			// CurrentLectionary may be unset, and then null is passed to GetTitle.
			get { return this.holidayInstance.GetTitle(this.lectionary); }
		}
		public Index<string, iHit> WixHits
		{
			get
			{
				// Loaded on first read and cached, so IDs merged into WixEntries later are not
				// looked up. MergeHits has to run before the first read of WixHits, AllHits or
				// GetScore.
				if (this.hitsByWord == null)
					this.hitsByWord = this.Module.WordIndex.GetHits(this.WixEntries);

				return this.hitsByWord;
			}
		}
		public List<int> WixEntries
		{
			get { return this.wordIndexEntryIDs; }
		}

		public HolidayInstance HolidayInstance
		{
			get { return this.holidayInstance; }
			set { this.holidayInstance = value; this.holiday = value.Holiday; }
		}
		public Lectionary CurrentLectionary
		{
			get { return this.lectionary; }
			set { this.lectionary = value; }
		}

		public override bool Equals(object obj)
		{
			HolidayInstanceSearchResult other = obj as HolidayInstanceSearchResult;
			if (other == null)
				return false;

			// Equal when the holiday instances are equal; hits and lectionary are ignored.
			return this.holidayInstance.Equals(other.holidayInstance);
		}

		public override int GetHashCode()
		{
			return this.holidayInstance.GetHashCode();
		}

		#region ISearchResult Members

        public override string ToString()
        {
            return this.HolidayInstance.ToString();
        }

		public object CreateTooltip()
		{
			Run titleRun = new Run(this.Title);
			Bold titleBold = new Bold(titleRun);

			// Create tooltip with header
			return new TextBlock(titleBold);
		}
		public int GetScore()
		{
			return this.WixHits.ValueCount;
		}
		public string GetXamlIndicated(iHitContext context)
		{
			return null;
		}
		public void MergeHits(ISearchResult result)
		{
			HolidayInstanceSearchResult holidayInstanceResult = result as HolidayInstanceSearchResult;
			// Results of other types are ignored, and IDs already present are skipped: merging [1,
			// 2] into [2, 3] gives [2, 3, 1].
			if (holidayInstanceResult == null)
				return;

			int id;
			foreach (int entry in holidayInstanceResult.WixEntries)
			{
				id = entry;
				if (!this.wordIndexEntryIDs.Contains(id))
					this.wordIndexEntryIDs.Add(id);
			}
		}

		#endregion
	}
}
