using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Text;
using RENVATRA.Controls;
using static RENVATRA.AppUtilities;
using RENVATRA.Dialogs;
using RENVATRA.IO;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Dialogs;

namespace LANROTOR.Data
{
	public sealed class Bible : ModuleBase
	{
		public const string TYPE = "bible";

		#region constructors
		public Bible(string databaseName, string username, Guid id, ModuleOpenMode openMode)
			: base(databaseName, id, openMode)
		{
			text = new BibleText(this);
			index = new BibleIndex(this);
		}
		#endregion

		#region fields
		private BibleIndex index;
		private BibleText text;
		#endregion

		#region properties
		public string Abbreviation
		{
			get
			{
				byte[] bytes = Properties["abbreviation"];
				string result = (bytes == null ? "" : Encoding.UTF8.GetString(bytes));

				if (result.Length > 0)
					return result;

				// if no abbreviation defined, return "N/A" and define abbreviation to be "N/A"
				Properties["abbreviation"] = DataUtilities.PreSaveString("N/A");
				return "N/A";
			}
			set
			{
				// A null value is ignored, so the stored abbreviation cannot be cleared through
				// this setter.
				if (value != null)
					Properties["abbreviation"] = DataUtilities.PreSaveString(value);
			}
		}

		public string Copyright
		{
			get
			{
				byte[] bytes = Properties["copyright"];
				string result = (bytes == null ? "" : Encoding.UTF8.GetString(bytes));

				if (result.Length > 0)
					return result;

				// if no copyright statement defined, return "N/A", and define copyright to be "N/A"
				Properties["copyright"] = DataUtilities.PreSaveString("N/A");
				return "N/A";
			}
			set
			{
				// A null value is ignored, as with Abbreviation.
				if (value != null)
					Properties["copyright"] = DataUtilities.PreSaveString(value);
			}
		}

		public override bool HasProperties
		{
			get { return true; }
		}

		public BibleIndex Index
		{
			get { return index; }
		}

		public BibleText Text
		{
			get { return text; }
		}
		#endregion

		#region methods
		public override void EditProperties()
		{
			BiblePropertiesDialog dialog = new BiblePropertiesDialog(this);
			dialog.Owner = Application.Current.MainWindow;
			dialog.ShowDialog();
		}

		/// <summary>
		/// The steps run in this order: erase, fill the index inside the progress dialog, then
		/// CreateIndices after ShowDialog returns. The progress maximum equals the verse count,
		/// because the worker adds one per verse it reads.
		/// </summary>
		public override void RegenerateIndices()
		{
			Index.Erase();

			ProgressDialog progress = new ProgressDialog(false, false, false);
			progress.Label = "Building indices...";
			progress.Maximum = Text.Count;
			progress.DoWork += DoRegenerateIndices;
			progress.ShowDialog();

			Index.CreateIndices();
		}

		/// <summary>
		/// Without context, each range adds its pre-context, its verse values and its post-context,
		/// in the order the ranges are stored. Nothing is placed between pieces. With context, the
		/// call goes to GetTextOfPassage2.
		/// </summary>
		public string GetTextOfPassage(Pericope pericope, bool addContext)
		{
			if (addContext)
				return GetTextOfPassage2(pericope);

			StringBuilder builder = new StringBuilder();
			IntRangeCollection ranges = pericope.RangeList;

			for (int r = 0; r < ranges.Count; r++)
			{
				IntRange range = ranges[r];

				// get context
				builder.Append(Text.GetPreContext(range.low));

				// get range values
				List<string> texts = Text.GetRangeOfValues(range.low, range.high);
				for (int i = 0; i < texts.Count; i++)
					builder.Append(texts[i]);

				// get context
				builder.Append(Text.GetPostContext(range.high));
			}
			return builder.ToString();
		}
		#endregion

		#region event handlers
		/// <summary>
		/// Feeds each verse number and its markup into the index. Any exception is only logged, so
		/// the index keeps whatever verses were added before the failure. The reader is closed in
		/// every case.
		/// </summary>
		private void DoRegenerateIndices(object sender, ProgressedMethodArgs e)
		{
			IDataReader reader = null;

			try
			{
				reader = Text.ExecuteReader("SELECT [verseNumber], [bml] from [BibleText]");
				while (reader.Read())
				{
					Index.AddVerseBml(reader.GetInt32(0), reader.GetValue(1) as string);
					e.Value += 1;
				}
			}
			catch (Exception ex)
			{
				AppLog.WriteLine("Bible.DoRegenerateIndices: " + ex.Message);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}
		#endregion

		#region overrides
		/// <summary>
		/// Adds the text and index tables to the base set so that module-wide table operations
		/// include them.
		/// </summary>
		protected override RENVATRA.Data.ITableCollection GetAllTables()
		{
			RENVATRA.Data.ITableCollection result = base.GetAllTables();
			result.Add(text);
			result.Add(index);
			return result;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Sorts the ranges and widens the passage to whole chapters: from verse 1 of the first
		/// range's chapter up to verse number 999 of the last range's chapter. Gaps between
		/// requested ranges are wrapped in Context, and the ranges themselves are wrapped in Bold.
		/// For example, verses 3–5 and 8–9 of one chapter give Context 1–2, Bold 3–5, Context 6–7,
		/// Bold 8–9, and then Context from 10 to the end bound.
		/// </summary>
		private string GetTextOfPassage2(Pericope pericope)
		{
			StringBuilder builder = new StringBuilder();
			IntRange prange;
			List<string> texts;

			IntRangeCollection ranges = pericope.RangeList;
			ranges.Sort();

			int low = ranges[0].low;
			int high = ranges[ranges.Count - 1].high;
			int firstPre = Pericope.GetVerseID(Pericope.GetBook(low), Pericope.GetChapter(low), 1);
			int lastPost = Pericope.GetVerseID(Pericope.GetBook(high), Pericope.GetChapter(high), 999);


			// get context
			builder.Append(Text.GetPreContext(firstPre));

			int thisLow = firstPre;
			for (int r = 0; r < ranges.Count; r++)
			{
				prange = ranges[r];

				// get intervening text between last and this
				if (prange.low > thisLow)
				{
					builder.Append("<Context>");
					texts = Text.GetRangeOfValues(thisLow, prange.low - 1);
					for (int i = 0; i < texts.Count; i++)
						builder.Append(texts[i]);
					builder.Append("</Context>");
				}

				builder.Append("<Bold>");

				// get pericope
				texts = Text.GetRangeOfValues(prange.low, prange.high);
				for (int i = 0; i < texts.Count; i++)
					builder.Append(texts[i]);
				builder.Append("</Bold>");

				// thisLow moves just past each range, so the next gap begins at the first verse
				// not yet written.
				thisLow = prange.high + 1;
			}

			// get remaining verses
			if (thisLow < lastPost)
			{
				builder.Append("<Context>");
				texts = Text.GetRangeOfValues(thisLow, lastPost);
				for (int i = 0; i < texts.Count; i++)
					builder.Append(texts[i]);
				builder.Append("</Context>");
			}

			// get context
			builder.Append(Text.GetPostContext(lastPost));

			return builder.ToString();
		}
		#endregion
	}
}
