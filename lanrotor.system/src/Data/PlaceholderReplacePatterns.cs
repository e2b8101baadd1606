#region Using Directives

using System;

using LANROTOR.Data.Packages;
using RENVATRA.Documents;

#endregion

namespace LANROTOR.Data
{
	/// <summary>
	/// Represents a pattern that, when replaced by another text value,
	/// will cause the page number of the package in the given 
	/// <see cref="LiturgyElementPackage"/> to be inserted.
	/// </summary>
	internal sealed class PageNumberReplacePattern : StringReplacePattern
	{
		/// <summary>
		/// Inserts the page number with a leading space and the LANROTOR prefix, e.g. " LANROTOR 123"; a
		/// missing or zero page yields an empty string.
		/// </summary>
		private const string Pattern = "#pg#";

		private LiturgyElementPackage lep;


		public PageNumberReplacePattern(LiturgyElementPackage package):
			base(Pattern)
		{
			// track parent element for present formatted values
			// (this formatter is not really applicable for anything else)
			this.lep = package;
		}

		/// <summary>
		/// Represents the given pattern's string replacement value.
		/// </summary>
		public override string String
		{
			get
			{
				if (this.lep == null)
					return "";

				IContentPackage package = this.lep.Package.ToContentPackage();
				if (package == null)
					return "";

				Int32? page = package.PageNumber;
				if (!page.HasValue || page.Value == 0)
					return "";

				return " LANROTOR " + page.ToString();
			}
		}
	}

	/// <summary>
	/// Represents a pattern that, when replaced by another text value,
	/// will cause the name of the package in the given 
	/// <see cref="LiturgyElementPackage"/> to be inserted.
	/// </summary>
	internal sealed class PackageNameReplacePattern : StringReplacePattern
	{
		private const string Pattern = "#pkg#";

		private LiturgyElementPackage lep;


		public PackageNameReplacePattern(LiturgyElementPackage package):
			base(Pattern)
		{
			// track parent element for present formatted values
			// (this formatter is not really applicable for anything else)
			this.lep = package;
		}

		/// <summary>
		/// Represents the given pattern's string replacement value.
		/// </summary>
		public override string String
		{
			get
			{
				if (this.lep == null)
					return "";

				// The leading space lets the placeholder follow text directly.
				return " " + lep.Name;
			}
		}
	}

	/// <summary>
	/// Represents a pattern that, when replaced by another text value,
	/// will cause the stanza range (i.e. st. 1, sts. 1-3) of the package in 
	/// the given <see cref="LiturgyElementPackage"/> to be inserted.
	/// </summary>
	internal sealed class SelectedStanzasReplacePattern : StringReplacePattern
	{
		private const string Pattern = "#sts#";

		private LiturgyElementPackage lep;


		public SelectedStanzasReplacePattern(LiturgyElementPackage package) :
			base(Pattern)
		{
			// track parent element for present formatted values
			// (this formatter is not really applicable for anything else)
			this.lep = package;
		}

		/// <summary>
		/// Represents the given pattern's string replacement value.
		/// </summary>
		public override string String
		{
			get
			{
				if (lep == null)
					return "";

				IContentPackage package = this.lep.Package.ToContentPackage();
				if (package == null)
					return "";

				SelectedStanzaCollection stanzas = lep.SelectedStanzas;
				// Nothing is inserted when no stanza is selected or all of them are; a single
				// stanza gives " st. ", several give " sts. ".
				if (stanzas == null || stanzas.Count == 0 ||
					stanzas.Count >= package.Stanzas.Count)
				{
					return "";
				}
				else if (stanzas.Count == 1)
				{
					return " st. " + stanzas.ToString();
				}
				else
				{
					return " sts. " + stanzas.ToString();
				}
			}
		}
	}

	/// <summary>
	/// Represents a pattern that, when replaced by another text value,
	/// will cause the reference(s) of the package in the given 
	/// <see cref="LiturgyElementPackage"/> to be inserted.
	/// </summary>
	internal sealed class PericopeReplacePattern : StringReplacePattern
	{
		private const string Pattern = "#ref#";

		private LiturgyElementPackage lep;


		public PericopeReplacePattern(LiturgyElementPackage package) :
			base(Pattern)
		{
			// track parent element for present formatted values
			// (this formatter is not really applicable for anything else)
			this.lep = package;
		}

		/// <summary>
		/// Represents the given pattern's string replacement value.
		/// </summary>
		public override string String
		{
			get
			{
				if (this.lep == null)
					return "";

				IPackage package = lep.Package;
				IContentPackage contentPackage = package.ToContentPackage();
				// Proper packages are checked first; reading and static packages are tested on the
				// package itself rather than its content package. A static package uses only its
				// first related reference.
				if (contentPackage is IProperPackage)
				{
					return ((IProperPackage)contentPackage).Reference;
				}
				else if (package is ReadingPackage)
				{
					return ((ReadingPackage)package).Pericope.WellFormatedPassage;
				}
				else if (package is StaticPackage)
				{
					StaticPackage staticPackage = (StaticPackage)package;
					if (staticPackage.RelatedScripture.Length > 0)
					{
						return staticPackage.RelatedScripture[0];
					}
				}

				return "";
			}
		}
	}
}
