/*
 * Specializes EditorBase for editors bound to a module record. Setting CurrentRecord stores the
 * record and passes it through the base Value setter, whose OnValueChanged override moves the
 * AfterFieldChanged and Deleted subscriptions from the old record to the new one. Change detection
 * and name validation read the record directly.
 */
namespace LANROTOR.Controls
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using RENVATRA;
	using RENVATRA.Controls;
	using RENVATRA.Data;
	using LANROTOR.Data;

	public abstract class RecordEditorBase : EditorBase, IRecordEditor, IEditor, ICanHasChanges
	{
		#region Data

		private LANROTOR.Data.IModuleRecord record;
		private Boolean hideIfInvalid = false;

		#endregion

		//
		// Construction and Destruction
		//
		#region Construction and Destruction
		public RecordEditorBase()
		{
		}
		#endregion

		//
		// Virtual
		//
		#region Virtual
		protected virtual Boolean CalculateHasChanges()
		{
			// With no record there is nothing to compare. Otherwise ApplyEdits first pushes
			// pending control edits into the record, so HasChanges reflects them.
			if (this.record == null)
				return false;

			this.ApplyEdits();
			return record.HasChanges;
		}
		protected override void OnValidateControl(CancelEventArgs e)
		{
			// With no record this returns without touching e, so validation passes.
			if (this.record == null)
				return;

			String name = this.record.Name;
			if (String.IsNullOrEmpty(name))
			{
				// For a record whose type is named Service, this reads "What should this service
				// be called?".
				this.Flash = "What should this " + this.record.GetType().Name.ToLower() + " be called?";
				this.FlashName();
				e.Cancel = true;
			}
			else
			{
				base.OnValidateControl(e);
			}
		}
		protected virtual void FlashName()
		{
			// default: nothing
		}

		// Model
		protected virtual void OnRecordFieldChanged(RecordFieldChangedEventArgs e)
		{
		}
		#endregion

		//
		// Basic Events
		//
		#region Basic Events
		protected override void OnValueChanged(RENVATRA.ValueChangedEventArgs<Object> e)
		{
			base.OnValueChanged(e);

			LANROTOR.Data.IModuleRecord oldRecord = e.OldValue as LANROTOR.Data.IModuleRecord;
			LANROTOR.Data.IModuleRecord newRecord = e.NewValue as LANROTOR.Data.IModuleRecord;

			if (oldRecord != null)
			{
				oldRecord.AfterFieldChanged -= this.record_AfterFieldChanged;
				oldRecord.Deleted -= this.record_Deleted;
			}
			if (newRecord != null)
			{
				newRecord.AfterFieldChanged += this.record_AfterFieldChanged;
				newRecord.Deleted += this.record_Deleted;
			}

			if (this.hideIfInvalid)
				this.ShowHide();
		}
		#endregion

		//
		// LANROTOR.Data.Model Events
		//
		#region LANROTOR.Data.Model Events

		private void record_Deleted(Object sender, EventArgs e)
		{
			// Clearing CurrentRecord goes through Value, which unsubscribes from the deleted
			// record and disables the editor.
			this.CurrentRecord = null;
		}
		private void record_AfterFieldChanged(Object sender, RecordFieldChangedEventArgs e)
		{
			this.OnRecordFieldChanged(e);
		}
		#endregion

		//
		// Private
		//
		#region Private
		private void ShowHide()
		{
			this.Visibility = ((this.CurrentRecord == null) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
		}
		#endregion

		//
		// Implementation
		//
		#region Implementation

		Object IEditor.Value
		{
			get { return this.CurrentRecord; }
			// Values that are not module records arrive as null.
			set { this.CurrentRecord = value as LANROTOR.Data.IModuleRecord; }
		}

		#endregion

		#region IRecordEditor Members

		public LANROTOR.Data.IModuleRecord CurrentRecord
		{
			get
			{
				return this.record;
			}
			set
			{
				// The field is set before Value, so ShowHide, reached through OnValueChanged,
				// already sees the new record.
				this.record = value;
				this.Value = value;
			}
		}

		#endregion

		#region ICanHasChanges Members

		public override Boolean HasChanges
		{
			get { return this.CalculateHasChanges(); }
		}

		#endregion

		#region RecordEditorBase Members

		public Boolean HideIfInvalid
		{
			get
			{
				return this.hideIfInvalid;
			}
			set
			{
				this.hideIfInvalid = value;
				// When hiding is switched off, the editor is shown whatever the record is.
				if (this.hideIfInvalid)
					this.ShowHide();
				else
					this.Visibility = System.Windows.Visibility.Visible;
			}
		}
		#endregion
	}

}
