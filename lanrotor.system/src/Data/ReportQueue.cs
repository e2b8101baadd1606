/*
 * Keeps a table of content-usage entries, each holding a hymn package id, content name, selected
 * stanzas, export format and the dates it was used and reported. Add records a used package with
 * today as DateUsed. An entry counts as unreported while its DateReported reads as zero ticks, and
 * marking it reported stamps today's date. Stanza selections are turned to and from a binary field
 * by PreLoadField and PreSaveField, which reach the stanza list through the entry's hymn.
 * RemoveOldReports deletes entries whose DateUsed is more than a year before today.
 */
using RENVATRA;
using static RENVATRA.AppUtilities;
using RENVATRA.Data;
using LANROTOR.Data.Packages;
using System;
using System.Collections.Generic;

namespace LANROTOR.Data
{
	/// <summary> A queue of reports that need to be uploaded.</summary>
	public sealed class ReportQueue : ModuleRecordsetBase<ReportQueue.Entry,ReportQueue>
	{
		public ReportQueue(UserModule user)
			: base(user, new string[] {"packageID","stanzas","contentName","exportFormat","dateUsed","dateReported"})
		{
			this.Name = "Report Queue";
		}

		/// <summary> The most recent report dateReported.</summary>
		public DateTime LastReport
		{
			get
			{
				// Any result that is not a DateTime, such as an empty table or a null value,
				// yields DateTime(0).
				DateTime lastReport = new DateTime(0);
				object result = this.ExecuteScalar("SELECT [dateReported] FROM [ReportQueue] ORDER BY [dateReported] DESC;");
				if(result is DateTime) lastReport = (DateTime)result;
				return lastReport;
			}
		}

		public List<Entry> Unreported
		{
			get
			{
				List<Entry> items = new List<Entry>();
				// A missing or non-DateTime dateReported also reads as zero ticks, so such entries
				// are listed too.
				for(int index=0; index<this.Count; index++)
					if(this[index].DateReported.Ticks==0)
						items.Add(this[index]);
				return items;
			}
		}

		/// <summary> Adds the used content package to the report queue.</summary>
		/// <param name="usedPackage">The used content package to add.</param>
		public void Add(UsedContentPackage usedPackage)
		{
			// Add sets only the package id, content name, stanzas and DateUsed; ExportFormat and
			// AttendanceBracket keep whatever Create gives them.
			Entry newEntry = RecordBase<Entry,ReportQueue>.Create();
			newEntry.Package = usedPackage.Package;
			newEntry.ContentName = usedPackage.ContentName.Name;
			newEntry.Stanzas = usedPackage.SelectedStanzas;
			newEntry.DateUsed = DateTime.Today;
			this.Add(newEntry);
		}

		/// <summary> Removed reports that are older than one year since they are now useless.</summary>
		public void RemoveOldReports()
		{
			// Entries used strictly before the cutoff are deleted. An entry used exactly one year
			// before today is kept, and one used a day earlier is deleted.
			DateTime date = DateTime.Today.AddYears(-1);
			int count = 0;
			for(int i=0; i<this.Count; i++)
				if(this[i].DateUsed<date)
				{
					this[i].Delete();
					count++;
				}
			AppLog.WriteLine(String.Format("Deleting {0} old reports.",count));
			// The deletions are persisted by this single Save, after the count has been logged.
			this.Save();
		}

		public void ReportedAll()
		{
			// Each entry is stamped without saving on its own, and then the whole set is saved
			// once.
			foreach(Entry entry in this.Unreported)
				entry.Reported(false);
			this.Save();
		}

		public sealed class Entry : ModuleRecordBase<Entry,ReportQueue>
		{
			/// <summary>
			/// A header with two sets of column headings, matching the padded field widths that
			/// GetLine produces.
			/// </summary>
			public const string ReportCaption = "Hymn  T/M/S    Format        Spanish?      Hymn  T/M/S    Format        Spanish?\r\n";
			/// <summary>
			/// Stanzas are stored as bytes, and the export format is stored as the enum name.
			/// </summary>
			private static RecordFieldSchema[] _schema = new RecordFieldSchema[] {
				new RecordFieldSchema("id",typeof(Guid),true,false),
				new RecordFieldSchema("created3",typeof(long)),
				new RecordFieldSchema("createdBy",typeof(String),50),
				new RecordFieldSchema("modified3",typeof(long)),
				new RecordFieldSchema("modifiedBy",typeof(String),50),
				new RecordFieldSchema("packageID",typeof(Guid)),
				new RecordFieldSchema("contentName",typeof(String),50),
				new RecordFieldSchema("stanzas",typeof(byte[])),
				new RecordFieldSchema("exportFormat",typeof(String),20),
				new RecordFieldSchema("attendanceBracket",typeof(int)),
				new RecordFieldSchema("dateUsed",typeof(DateTime)),
				new RecordFieldSchema("dateReported",typeof(DateTime)),
			};
			protected override RecordFieldSchema[] schema { get { return _schema; } }

			private Guid PackageID
			{
				get
				{
					object o = this["packageID"];
					if(o is Guid) return (Guid)o;
					return Guid.Empty;
				}
				set
				{
					this["packageID"] = value;
				}
			}
			public string ContentName
			{
				get { return this["contentName"] as String; }
				set { this["contentName"] = value; }
			}
			public SelectedStanzaCollection Stanzas
			{
				get
				{
					// Falls back to a new collection built from the hymn package's stanzas;
					// GetStanzas may pass null here.
					SelectedStanzaCollection s = this["stanzas"] as SelectedStanzaCollection;
					if(s!=null) return s;
					return new SelectedStanzaCollection(this.GetStanzas());
				}
				set { this["stanzas"] = value; }
			}
			public UsedFormat ExportFormat
			{
				// A null or unparsable stored name gives UsedFormat.Unknown.
				get { return DataUtilities.ParseEnum<UsedFormat>(this["exportFormat"] as string,UsedFormat.Unknown); }
				set { this["exportFormat"] = value.ToString(); }
			}
			public DateTime DateUsed
			{
				set { this["dateUsed"] = value; }
				get
				{
					object result = this["dateUsed"];
					if(result is DateTime) return (DateTime)result;
					return new DateTime(0);
				}
			}
			public DateTime DateReported
			{
				set { this["dateReported"] = value; }
				get
				{
					object result = this["dateReported"];
					if(result is DateTime) return (DateTime)result;
					return new DateTime(0);
				}
			}
			public int AttendanceBracket
			{
				set { this["attendanceBracket"] = value; }
				get
				{
					object result = this["attendanceBracket"];
					if(result is Int32) return (Int32)result;
					// Returns -1 when no integer value is stored.
					return -1;
				}
			}
			public IContentPackage Package
			{
				set
				{
					// Only the package's id is stored; a null package stores Guid.Empty.
					this.PackageID = (value==null) ? Guid.Empty : value.PackageID;
				}
			}

			public bool UsedSpanishStanzas
			{
				get
				{
					// True as soon as any stanza's Language equals "Spanish"; the comparison is
					// ordinal and case-sensitive.
					SelectedStanzaCollection stanzas = this.Stanzas;
					if(stanzas!=null)
						foreach(Stanza stanza in stanzas)
							if(stanza.Language.Equals("Spanish"))
								return true;
					return false;
				}
			}

			private Hymn hymn;
			public Hymn Hymn
			{
				get
				{
					// The hymn is looked up by PackageID across Globals.Modules and cached. A null
					// result is not cached, so the lookup runs again on the next access.
					if(hymn==null)
						this.hymn = Extensions.FindHymn(Globals.Modules,this.PackageID);
					return hymn;
				}
				set
				{
					this.hymn = value;
					this.PackageID = (value==null) ? Guid.Empty : value.id;
				}
			}

			public string GetLine()
			{
				// Pads the number, content name, format and Spanish flag to widths 6, 9, 14 and 8.
				// It needs the Hymn to resolve and ContentName to be set.
				return String.Format("{0}{1}{2}{3}",
					this.Hymn.number.PadRight(6),
					this.ContentName.ToString().PadRight(9),
					this.ExportFormat.ToString().PadRight(14),
					this.UsedSpanishStanzas.ToString().PadRight(8));
			}

			public void Reported() { this.Reported(true); }
			/// <summary>
			/// Saving is optional so that ReportedAll can stamp many entries and save them
			/// together.
			/// </summary>
			public void Reported(bool saveChanges)
			{
				this.DateReported = DateTime.Today;
				if(saveChanges)
					this.Save();
			}

			/// <summary>
			/// The base conversion runs first; then the stanzas field is turned from binary to a
			/// string and parsed against the hymn's stanza list.
			/// </summary>
			protected override object PreLoadField(string field,object value)
			{
				value = base.PreLoadField(field,value);
				switch(field)
				{
					case "stanzas":
						value = PreLoad_Stanzas(value);
						break;
				}
				return value;
			}
			private object PreLoad_Stanzas(object value)
			{
				return SelectedStanzaCollection.PreLoad(this.GetStanzas(),DataUtilities.PreLoadString(DataUtilities.PreLoadBinary(value)));
			}

			/// <summary>
			/// A stored value that is not a SelectedStanzaCollection reaches PreSave as null.
			/// </summary>
			protected override object PreSaveField(string field,object value)
			{
				value = base.PreSaveField(field,value);
				switch(field)
				{
					case "stanzas":
						return SelectedStanzaCollection.PreSave(value as SelectedStanzaCollection);
				}
				return value;
			}

			/// <summary>
			/// Returns null when either the hymn or its package cannot be found.
			/// </summary>
			private StanzaCollection GetStanzas()
			{
				{
					Hymn hymn = this.Hymn;
					if(hymn==null) return null;
					IContentPackage package = hymn.Package;
					if(package==null) return null;
					return package.Stanzas;
				}
			}
		}
	}

	public static class _Extensions
	{
		/// <summary> The UsedFormat as a 6 letter string.</summary>
		public static string ToShortString(this UsedFormat format)
		{
			// Returns six-character labels, with Unknown and every unlisted value shown as
			// "Unknwn".
			switch(format)
			{
				default: // Unknown or All (print)
					return "Unknwn";
				case UsedFormat.DirectPrint:
					return "Print ";
				case UsedFormat.SaveForPrint:
					return "Bulltn";
				case UsedFormat.SaveForDisplay:
					return "Slides";
				case UsedFormat.Clipboard:
					return "Clipbd";
			}
		}
	}
}
