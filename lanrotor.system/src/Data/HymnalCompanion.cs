/*
 * A module that ties itself to one Hymnal. The Hymnal's ID is stored as bytes in the module's
 * properties, and the Hymnal is looked up from that ID on first use.
 */
namespace LANROTOR.Data
{
	using RENVATRA;
	using LANROTOR.Dialogs;
	using System;
	using System.Windows;

	public sealed class HymnalCompanion : ModuleBase
	{
		/// <summary>
		/// Type key that HymnalCompanions uses to build the module's database name.
		/// </summary>
		public const string TYPE = "hymnalcompanion";
		
		private Hymnal hymnal;

		#region Constructors
		public HymnalCompanion(string databaseName, string username, Guid id, ModuleOpenMode openMode)
			: base(databaseName, id, openMode)
		{
		}
		#endregion

		#region Public :: Properties (Overriden)
		public override bool HasProperties
		{
			get { return true; }
		}
		#endregion

		#region Public :: Properties
		public Hymnal Hymnal
		{
			get
			{
				// Resolved lazily from the "hymnalID" property. If the bytes are missing or not 16
				// long, or no Hymnal has that ID, the result is null and the lookup is tried again
				// on the next get.
				if (hymnal == null)
				{
					byte[] id = Properties["hymnalID"];
					if (id != null && id.Length == 16)
					{
						Guid key = new Guid(id);
						hymnal = Globals.Hymnals.Find(key);
					}
				}
				return hymnal;
			}
			set
			{
				hymnal = value;
				// Updates both the cached object and the stored ID bytes, so a later load finds
				// the same Hymnal.
				Properties["hymnalID"] = value.ID.ToByteArray();
			}
		}
		#endregion

		#region Public :: Methods
		public override void EditProperties()
		{
			HymnalCompanionPropertiesDialog dialog = new HymnalCompanionPropertiesDialog(this);
			dialog.Owner = Application.Current.MainWindow;
			dialog.ShowDialog();
		}
		#endregion
	}
}
