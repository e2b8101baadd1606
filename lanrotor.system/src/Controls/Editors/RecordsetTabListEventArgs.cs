using System;
using System.ComponentModel;
using LANROTOR.Data;

namespace LANROTOR.Controls.Editors
{
	/// <summary>
	/// Names the recordset a RecordsetTabList has changed to; null when no tab is selected.
	/// </summary>
	public class RecordsetTabListEventArgs : EventArgs
	{
		public RecordsetTabListEventArgs(IModuleRecordset newRecordset)
		{
			NewRecordset = newRecordset;
		}

		public IModuleRecordset NewRecordset { get; private set; }
	}

	/// <summary>
	/// Names the recordset a RecordsetTabList is about to change to; setting Cancel keeps the
	/// current tab.
	/// </summary>
	public class RecordsetTabListCancelEventArgs : CancelEventArgs
	{
		public RecordsetTabListCancelEventArgs(IModuleRecordset newRecordset)
		{
			NewRecordset = newRecordset;
		}

		public IModuleRecordset NewRecordset { get; private set; }
	}
}
