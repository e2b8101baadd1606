/*
 * Produces an XdmlPackage holding one named content of a liturgy element package, filled between
 * BeginChanges and CommitChanges. Without a package, the result is created and committed empty.
 */
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;
using RENVATRA.Documents;

namespace LANROTOR.Data.Packages
{
	public class PackageContentProvider : IXamlProvider
	{
		private LiturgyElementPackage package;
		private ContentName contentName;

		#region Constructors

		public PackageContentProvider(LiturgyElementPackage package, ContentName contentName)
		{
			this.package = package;
			this.contentName = contentName;
		}

		#endregion

		#region IXamlProvider Members

		public XdmlPackage ToXamlPackage()
		{
			XdmlPackage package = XdmlPackage.Create(true);
			package.BeginChanges();

			if (this.package != null)
				package.Append(this.package, this.contentName);

			package.CommitChanges();
			return package;
		}

		#endregion
	}
}
