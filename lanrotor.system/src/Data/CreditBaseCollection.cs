/*
 * Keeps each credit item's Package pointing at the package that owns this collection: Assimilate
 * sets it when an item joins and Unassimilate clears it to null when it leaves, each before the
 * base XML collection runs. The parameterless constructor leaves the package null, so items
 * assimilated then get null.
 */
#region Using Directives

using System.Windows.Markup;
using System.Xml.Serialization;

using LANROTOR.Data.Packages;
using RENVATRA.Data;
using RENVATRA.Xml;

#endregion

namespace LANROTOR.Data
{
	public abstract class CreditBaseCollection<T> : XmlObjectCollection<T>, INotifyRecordFieldChanged where T : CreditBase, new()
	{

		#region Declarations

		private IContentPackage _package;

		#endregion

		#region Constructors

		protected CreditBaseCollection()
		{
		}

		protected CreditBaseCollection(IContentPackage package)
		{
			this._package = package;
		}				

		#endregion

		#region Properties

		public IContentPackage Package
		{
			get { return this._package; }
		}

		#endregion

		protected override void Assimilate(T item)
		{
			item.Package = this._package;

			base.Assimilate(item);
		}

		protected override void Unassimilate(T item)
		{
			item.Package = null;

			base.Unassimilate(item);
		}

	}
}
