/*
 * Adds helper methods for finding content names in a package, with fallbacks, and for classifying
 * packages. Most lookups go through a private helper that returns an empty list for a null
 * package, so they return null or -1 instead of throwing. ToContentPackage unwraps package
 * providers, and GetPackageType relies on that to decide the kind of package.
 */
using System;
using System.Collections.Generic;
using RENVATRA.Data;
using RENVATRA.IO;
using LANROTOR.Data;
using LANROTOR.Data.Formats;

namespace LANROTOR.Data.Packages
{
	public static class _PackageExtensions
	{
		#region IPackage
		public static bool ContainsName(this IPackage package, ContentName name)
		{
			if (package == null || name == null)
				return false;

			return (package.IndexOfName(name) >= 0);
		}

		/// <summary>
		/// Title and Empty always count as present, because the lookup returns ContentName.Empty
		/// for them.
		/// </summary>
		public static bool ContainsType(this IPackage package, ContentType type)
		{
			return (package.FindContentName(type) != null);
		}

		/// <summary>
		/// Matches the Name exactly and returns the first match, or null.
		/// </summary>
		public static ContentName FindContentName(this IPackage package, string name)
		{
			IList<ContentName> names = QueryContentNames(package);
			foreach (ContentName item in names)
				if (item.Name.Equals(name))
					return item;

			return null;
		}

		/// <summary>
		/// Matches by type and format, not by the name itself.
		/// </summary>
		public static ContentName FindContentName(this IPackage package, ContentName name)
		{
			if (name == null)
				return null;

			return package.FindContentName(name.Type, name.Format);
		}

		public static ContentName FindContentName(this IPackage package, ContentType preferredContentType)
		{
			return package.FindContentName(preferredContentType, null);
		}

		/// <summary>
		/// Title and Empty return the ContentName.Empty marker. Otherwise names of the requested
		/// type are collected. If there are none, Setting falls back to Melody and Melody to Text,
		/// so asking for Setting in a text-only package returns the Text name. If there are
		/// matches, one with the preferred format wins, otherwise the first.
		/// </summary>
		public static ContentName FindContentName(this IPackage package, ContentType preferredContentType, IContentFormat preferredContentFormat)
		{
			if (preferredContentType == ContentType.Title || preferredContentType == ContentType.Empty)
				return ContentName.Empty;

			IList<ContentName> names = QueryContentNames(package);
			List<ContentName> allResults = new List<ContentName>();
			foreach (ContentName item in names)
				if (item.Type == preferredContentType)
					allResults.Add(item);

			// NOTE: allResults.Count is now number of names with preferred content type

			if (allResults.Count == 0)
			{
				// fall back to melody if no setting defined
				if (preferredContentType == ContentType.Setting)
					return package.FindContentName(ContentType.Melody);

				// fall back to text if no melody defined
				if (preferredContentType == ContentType.Melody)
					return package.FindContentName(ContentType.Text);

				// no result - will be handled by caller
				return null;
			}

			if (preferredContentFormat != null)
			{
				foreach (ContentName name in allResults)
					if (name.Format == preferredContentFormat)
						return name;
			}

			return allResults[0];
		}

		/// <summary>
		/// Compares with Equals, so the result is the position of the first equal name.
		/// </summary>
		public static int IndexOfName(this IPackage package, ContentName name)
		{
			if (name == null)
				return -1;

			IList<ContentName> names = QueryContentNames(package);
			for (int i = 0; i < names.Count; i++)
				if (names[i].Equals(name))
					return i;

			return -1;
		}

		public static IContentPackage ToContentPackage(this IPackage package)
		{
			if (package is IPackageProvider)
				return (package as IPackageProvider).Package;

			return package as IContentPackage;
		}

		/// <summary>
		/// The order of checks decides the result: Hymn and Proper are tested on the unwrapped
		/// content, Reading on the package itself, any other content package counts as Liturgy, and
		/// everything else is Other.
		/// </summary>
		public static PackageType GetPackageType(this IPackage package)
		{
			IContentPackage content = package.ToContentPackage();

			if (content is HymnPackage)
				return PackageType.Hymn;

			if (content is ProperPackage)
				return PackageType.Proper;

			if (package is ReadingPackage)
				return PackageType.Reading;

			if (content != null)
				return PackageType.Liturgy;

			return PackageType.Other;
		}

		// because it is not an extension method, can be called when package is null
		private static IList<ContentName> QueryContentNames(IPackage package)
		{
			if (package != null)
				return package.QueryContentNames();

			// return empty collection if package is null
			return new List<ContentName>();
		}
		#endregion
	}
}
