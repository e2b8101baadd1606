/*
 * Adds an extension that merges every node's own package, in enumeration order, into one new
 * in-memory XdmlPackage. An empty collection still returns a package that was begun and committed.
 */
using RENVATRA.Documents;
using System.IO;
using RENVATRA.Imaging;
using RENVATRA.Controls;

namespace RENVATRA.Controls
{
	public static class _ILiveDocumentNodeCollectionExtensions
	{
		public static XdmlPackage ToXamlPackage(this ILiveDocumentNodeCollection collection)
		{
            // The appends are bracketed by BeginChanges and CommitChanges, so the package is
            // returned only after commit.
            XdmlPackage package = XdmlPackage.Create(new MemoryStream(), true);
			package.BeginChanges();
			foreach (var node in collection)
			{
				package.AppendXamlPackage(node.ToXamlPackage());
			}
			package.CommitChanges();
			return package;
		}
	}
}
