using System.Collections.Generic;
using System.Text;

namespace RENVATRA.Dialogs
{
	/// <summary>
	/// The file types a CommonDialog offers, in the order shown. ToString gives the filter string
	/// the Windows file dialog takes: each entry's text and pattern, each ended by a null char.
	/// </summary>
	public class FilterEntryCollection : List<FilterEntry>
	{
		public static FilterEntryCollection AllFiles
		{
			get { return new FilterEntryCollection { FilterEntry.AllFiles }; }
		}

		/// <summary>
		/// Adds an entry that shows its extensions (given without the dot) after its name.
		/// </summary>
		public void Add(string display, params string[] extensions)
		{
			Add(new FilterEntry(display, extensions, true));
		}

		public override string ToString()
		{
			var s = new StringBuilder();
			foreach (FilterEntry entry in this)
				s.Append(entry.ToString());
			return s.ToString();
		}
	}

	/// <summary>
	/// The filters the program's open and save dialogs use. Each call gives a new collection, so a
	/// caller may add entries of its own.
	/// </summary>
	public static class Filters
	{
		/// <summary>
		/// The formats a flow document is saved in (the extension chooses the writer).
		/// </summary>
		public static FilterEntryCollection FlowDocumentFilter
		{
			get
			{
				return new FilterEntryCollection
				{
					{ "Word Document", "docx" },
					{ "Rich Text Format", "rtf" },
					{ "Web Page", "htm", "html" },
					{ "Unicode Text", "txt" }
				};
			}
		}

		public static FilterEntryCollection ImageFilter
		{
			get
			{
				return new FilterEntryCollection
				{
					{ "Image Files", "png", "jpg", "jpeg", "gif", "bmp", "tif", "tiff" },
					FilterEntry.AllFiles
				};
			}
		}

		public static FilterEntryCollection MidiFilter
		{
			get
			{
				return new FilterEntryCollection
				{
					{ "MIDI Files", "mid", "midi" },
					FilterEntry.AllFiles
				};
			}
		}
	}
}
