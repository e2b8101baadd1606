/*
 * Reads packages from XML by creating an empty package object for each recognized element name and
 * adding it to the collection.
 */
namespace LANROTOR.Data.Packages
{
	using RENVATRA;
	using RENVATRA.Data;

	public class PackageCollection : XmlObjectCollectionBase<IPackage>
	{
		protected override bool TryAppendingType(string typeName, object context, out IXmlObject newObject)
		{
			IPackage item = null;
			// Nine element names are mapped to package types; any other name gives null and false,
			// and nothing is added.
			switch (typeName)
			{
				case "ProperPackage":
					item = new ProperPackage();
					break;

				case "ProperPackageLink":
					item = new ProperPackageLink();
					break;

				case "ReadingPackage":
					item = new ReadingPackage();
					break;

				case "PsalmPackage":
					item = new PsalmPackage();
					break;

				case "StaticPackage":
					item = new StaticPackage();
					break;

				case "TextPackage":
					item = new TextPackage();
					break;

				case "HymnPackageLink":
					item = new HymnPackageLink();
					break;

				case "CollectPackageLink":
					item = new CollectPackageLink();
					break;

				case "PsalmTonePackage":
					item = new PsalmTonePackage();
					break;

				default:
					newObject = null;
					return false;
			}
			// The item is added before it is returned, so the caller fills in the entry that is
			// already in the list.
			Add(item);
			newObject = item;
			return true;
		}
	}
}
