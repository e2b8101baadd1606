/*
 * Edits a hymn record in name only: DisplayValue keeps Value as a Hymn, or null when Value is
 * another type, and OnRecordFieldChanged returns early in that case, while applying edits and
 * validation do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using RENVATRA;
using LANROTOR.Data;
using RENVATRA.Data;
using System.ComponentModel;
using RENVATRA.Dialogs;

namespace LANROTOR.Controls.Editors
{
	public partial class HymnCompanionEditor : RecordEditorBase
	{
		public HymnCompanionEditor()
		{
			InitializeComponent();
		}

		Hymn hymnCompanion;

		protected override void _ApplyEdits(bool duringDisplayValue)
		{
		}

		protected override void OnValidateControl(CancelEventArgs e)
		{
		}

		protected override void DisplayValue()
		{
			hymnCompanion = Value as Hymn;
		}

		protected override void OnRecordFieldChanged(RecordFieldChangedEventArgs e)
		{
			if (hymnCompanion == null)
				return;
		}
	}
}
