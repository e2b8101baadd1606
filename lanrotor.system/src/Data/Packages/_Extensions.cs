using System.Collections.Generic;
using System.Linq;

namespace LANROTOR.Data.Packages
{
	using RENVATRA.Documents;
	using LANROTOR.Data.Formats;

	/// <summary>
	/// Various extension methods.
	/// </summary>
	public static class _Extensions
	{
		/// <summary>
		/// Appends the content from the specified package to the xamlPackage.
		/// </summary>
		/// <param name="xdmlPackage">The xdml package.</param>
		/// <param name="package">The package.</param>
		/// <param name="name">The name of the package content to export.</param>
		/// <param name="properties">The formatting properties.</param>
		/// <returns>True, normally; False, to cancel.</returns>
		public static bool Append(this XdmlPackage xdmlPackage, IPackage package, ContentName name, FormattingProperties properties)
		{
			// A missing package is skipped rather than treated as a cancel, so the caller carries
			// on with the next item.
			if (package == null)
				return true;

			return package.WriteToXamlPackage(xdmlPackage, name, properties);
		}
		/// <summary>
		/// Appends the content from the specified liturgy element package to the xamlPackage.
		/// </summary>
		/// <param name="xdmlPackage">The xdml package.</param>
		/// <param name="lep">The liturgy element package.</param>
		/// <param name="name">The name.</param>
		/// <returns>True, normally; False, to cancel.</returns>
		public static bool Append(this XdmlPackage xdmlPackage, LiturgyElementPackage lep, ContentName name)
		{
			// Unlike the overload above, a null element package or a null inner package yields
			// false, which callers read as cancel.
			return lep?.Package?.WriteToXamlPackage(xdmlPackage, name, new FormattingProperties(lep)) ?? false;
		}
		/// <summary>
		/// Appends the content of the specified stack of packages to the xamlPackage.
		/// </summary>
		/// <param name="xdmlPackage"></param>
		/// <param name="element">The liturgy element package.</param>
		/// <param name="stack"></param>
		/// <param name="token"></param>
		/// <returns>True, normally; False, to cancel.</returns>
		public static bool AppendStack(this XdmlPackage xdmlPackage, ILiturgyElement element, Stack<LiturgyElementPackage> stack, RENVATRA.Controls.FormattingToken token)
		{
			if (stack.Count == 0)
				return true;

			// Pops the outermost package; the rest of the stack is handed to the content provider,
			// which fills "#content#" from the next level down.
			LiturgyElementPackage lep = stack.Pop();

			// The content source.
            RecursivePackageContentProvider contentProvider = new RecursivePackageContentProvider(
                    stack, element, token);

			// Create the replace pattern.
			BlockReplacePattern pattern = new BlockReplacePattern("#content#", contentProvider);

			// The pattern is pushed before appending so any "#content#" in this package's content
			// is replaced by the nested content; it is popped after.
			xdmlPackage.PushReplacePattern(pattern);

			ContentName actualName = element.GetActualContentName(lep);

			if (actualName != ContentName.Empty)
			{
                // get the package
                IPackage pkg = lep.Package;
                // The pattern pushed above is popped before returning.
                if (pkg == null)
                {
                    xdmlPackage.PopReplacePattern();
                    return false;
                }
				// Get the content.
				xdmlPackage.Append(pkg, actualName, new FormattingProperties(element, lep, token));
			}

			// Pops the pattern pushed above so outer levels do not replace "#content#" with this
			// level's provider.
			xdmlPackage.PopReplacePattern();

			// An empty actual content name still counts as success; nothing is appended for that
			// level.
			return true;
		}
	}
}
