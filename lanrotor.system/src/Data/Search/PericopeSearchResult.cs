/*
 * Presents one Bible passage as a search result. The pericope supplies the title, equality and
 * hash code, and the Bible supplies the group and module. The displayed text is fetched from the
 * Bible and translated to XAML on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using LANROTOR.Data.BibleML;
using LANROTOR.Data.Indexing;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data.Search
{
	public sealed class PericopeSearchResult : ISearchResult
	{
		private Bible bible;
		private Pericope pericope;
		private ReadingPackage package;

		public PericopeSearchResult(Bible bible, Pericope pericope)
		{
			this.bible = bible;
			this.pericope = pericope;
		}

		public Bible Bible
		{
			get { return bible; }
		}

		public Pericope Pericope
		{
			get { return pericope; }
		}

		public List<iHit> AllHits
		{
			get { return new List<iHit>(); }
		}

		public string Group
		{
			get { return bible.Name; }
		}

		public IModule Module
		{
			get { return bible; }
		}

		public IPackage Package
		{
			get
			{
				// The reading package is created on first read and reused after that.
				if (package == null)
					package = ReadingPackage.Create(this.Pericope);
				return package;
			}
		}

		public string RecordsetName
		{
			get { return "BibleText"; }
		}

		public IModuleRecord Record
		{
			get { return null; }
		}

		public string Title
		{
			get { return this.Pericope.WellFormatedPassage; }
		}

		public RENVATRA.Data.Index<string, iHit> WixHits
		{
			get { return new RENVATRA.Data.Index<string, iHit>(); }
		}

		/// <summary>
		/// Two results are equal when their pericopes are equal; the Bible is not compared.
		/// GetHashCode uses the same pericope, so the two stay consistent.
		/// </summary>
		public override bool Equals(object obj)
		{
			PericopeSearchResult result = obj as PericopeSearchResult;
			if (result == null)
				return false;

			return this.pericope.Equals(result.pericope);
		}

		public override int GetHashCode()
		{
			return this.pericope.GetHashCode();
		}

		public object CreateTooltip()
		{
			var textBlock = new TextBlock();
			textBlock.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run(this.Title)));
			return textBlock;
		}

		public int GetScore()
		{
			return this.WixHits.ValueCount;
		}

		/// <summary>
		/// The hit context is not used. The passage text is fetched from the Bible on every call
		/// and translated from BibleML to XAML.
		/// </summary>
		public string GetXamlIndicated(iHitContext context)
		{
			var content = this.Bible.GetTextOfPassage(this.Pericope, false);
			var translator = new BmlToXamlTranslator();
			return translator.Translate(content);
		}

		public void MergeHits(ISearchResult result)
		{
		}
	}
}
