namespace LANROTOR.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using RENVATRA;
	using RENVATRA.Controls;
	using LANROTOR.Data;

	/// <summary>
	/// An editor is disabled until its first value is assigned.
	/// </summary>
	public abstract class EditorBase : FlashControlBase, IEditor, ICanHasChanges
	{
		//
		// Interface
		//
		#region Interface

		public abstract bool HasChanges { get; }
		protected abstract void _ApplyEdits(bool duringDisplayValue);
		protected abstract void DisplayValue();
		#endregion

		//
		// Construction and Destruction
		//
		#region Construction and Destruction
		public EditorBase()
		{
			this.IsEnabled = false;
		}
		#endregion

		//
		// Public
		//
		#region Public

		/// <summary>
		/// Applies the currently changed values to the value.
		/// </summary>
		public void ApplyEdits()
		{
			// _ApplyEdits always runs with IsEnabled true. The prior state is restored afterwards.
			bool wasEnabled = this.IsEnabled;
			this.IsEnabled = true;
			this._ApplyEdits(false);
			this.IsEnabled = wasEnabled;
		}
		#endregion

		//
		// Virtual
		//
		#region Virtual
		// Basic events
		protected virtual void OnValueChanged(ValueChangedEventArgs<Object> e)
		{
			this.ClearFlash();
			this.DisplayValue();
		}
		#endregion

		//
		// Value
		//
		#region Value

		private bool firstValue = true;
		private Object value = null;
		protected Object Value
		{
			get { return this.value; }
			set
			{
				// The first-value hooks wrap only the first assignment, even when that value is
				// null. There is no equality check, so assigning the same value repeats every
				// step.
				if (this.firstValue)
					this.OnBeforeFirstValue();

				this.IsEnabled = true;
				// Pending edits are applied to the outgoing value before it is replaced.
				this._ApplyEdits(true);

				Object oldValue = this.value;
				this.value = value;
				this.OnValueChanged(new ValueChangedEventArgs<Object>(oldValue, this.value));
				// The editor is enabled only while it holds a non-null value.
				this.IsEnabled = (this.value != null);

				if (this.firstValue)
					this.OnAfterFirstValue();

				this.firstValue = false;
			}
		}
		
		/// <summary>
		/// Called after the Value property has been changed for the first time.
		/// </summary>
		protected virtual void OnAfterFirstValue() { }

		/// <summary>
		/// Called before the Value property has been changed for the first time.
		/// </summary>
		protected virtual void OnBeforeFirstValue() { }

		Object IEditor.Value
		{
			get { return this.Value; }
			set { this.Value = value; }
		}
		#endregion

		//
		// FrameworkElement Hacks
		//
		#region FrameworkElement Hacks

		public void Show()
		{
			this.Visibility = Visibility.Visible;
		}
		public void Hide()
		{
			this.Visibility = Visibility.Collapsed;
		}
		#endregion

		//
		// ValudateControl
		//
		#region ValidateControl
		bool IEditor.ValidateControl()
		{
			return base.ValidateControl();
		}
		#endregion
	}
}
