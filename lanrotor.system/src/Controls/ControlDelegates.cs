/*
 * Declares the shared contracts for LANROTOR editing controls. IEditor exposes an untyped Value
 * along with ApplyEdits, ValidateControl, Show and Hide, and inherits change tracking from
 * ICanHasChanges; IRecordEditor adds the module record being edited. The file also holds the mode
 * enums for the music slice viewer and the service outline, and the delegate signatures for
 * record, selected-name, service outline and recordset tab events.
 */
using RENVATRA.Controls;
using LANROTOR.Data;
namespace LANROTOR.Controls
{
	public delegate void AsnycResultCallbackDelegate(AsyncResultCallback callback);

	public interface IEditor : ICanHasChanges
	{
		object Value { get; set; }
		void ApplyEdits();
		bool ValidateControl();
		void Show();
		void Hide();
	}

	public interface IRecordEditor : IEditor, ICanHasChanges
	{
		IModuleRecord CurrentRecord { get; set; }
	}

	public enum MusicSliceViewerMode
	{
		ReadOnly,
		SelectStanzas,
		AssignStanzas
	}

	public delegate void RecordCategoryChangedHandler(object sender, RecordCategoryChangedArgs e);
	public delegate void RecordLabelChangedHandler(object sender, RecordLabelChangedArgs e);
	public delegate void RecordSelectingEventHandler(object sender, RecordSelectingEventArgs e);
	public delegate void RecordTreeEventHandler(object sender, RecordTreeEventArgs e);
	public delegate void SelectedNameChangingEventHandler(object sender, SelectedNameChangingEventArgs e);
	public delegate void ServiceOutlineCancelEventHandler(object sender, ServiceOutlineCancelEventArgs e);
	public delegate void ServiceOutlineEventHandler(object sender, ServiceOutlineEventArgs e);

	public enum ServiceOutlineMode
	{
		Layout,
		Edit,
		Insert,
		Preview
	}
}
namespace LANROTOR.Controls.Editors
{
	public delegate void RecordsetTabListCancelEventHandler(object sender, RecordsetTabListCancelEventArgs e);
	public delegate void RecordsetTabListEventHandler(object sender, RecordsetTabListEventArgs e);
}
