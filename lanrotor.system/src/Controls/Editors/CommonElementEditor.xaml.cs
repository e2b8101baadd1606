/*
 * Lets a user edit a CommonElement record through an inner liturgy-element editor. The wrapper
 * limits which element types are offered, passes apply, change and validation calls to the inner
 * editor, and loads the record's data into it. It also follows the record's field-change events,
 * so a rename of the record carries into the element name the editor shows.
 */
namespace LANROTOR.Controls.Editors
{
	using RENVATRA;
	using LANROTOR.Data;
	using RENVATRA.Data;

	public partial class CommonElementEditor : RecordEditorBase
	{
		#region Fields
		private CommonElement commonElement;
		#endregion

		#region Constructors
		public CommonElementEditor()
		{
			InitializeComponent();

			// By default four element types are allowed; the AllowedElementTypes property below
			// can replace this array.
			editor.AllowedElementTypes = new LiturgyElementType[]
			{
				LiturgyElementTypes.Default, LiturgyElementTypes.Proper,
				LiturgyElementTypes.Reading, LiturgyElementTypes.Collect
			};
		}
		#endregion

		#region Public :: Properties
		public LiturgyElementType[] AllowedElementTypes
		{
			get { return editor.AllowedElementTypes; }
			set { editor.AllowedElementTypes = value; }
		}
		#endregion

		#region Base Class Overrides
		protected override void _ApplyEdits(bool duringDisplayValue)
		{
			// Edits are pushed into the record only outside a display refresh, so loading a value
			// does not write it straight back.
			if (!duringDisplayValue)
			{
				editor.ApplyEdits();
			}
		}

		protected override bool CalculateHasChanges()
		{
			return editor.HasChanges;
		}

		protected override void OnValidateControl(System.ComponentModel.CancelEventArgs e)
		{
			if (!editor.ValidateControl())
			{
				e.Cancel = true;
			}
			base.OnValidateControl(e);
		}

		protected override void OnRecordFieldChanged(RecordFieldChangedEventArgs e)
		{
		}

		protected override void DisplayValue()
		{
			// Unhook the previous record first, so that its later renames no longer change this
			// editor.
			if (commonElement != null)
			{
				commonElement.AfterFieldChanged -= commonElement_AfterFieldChanged;
			}

			commonElement = Value as CommonElement;

			if (commonElement != null)
			{
				commonElement.AfterFieldChanged += commonElement_AfterFieldChanged;
			}
			// A value that is not a CommonElement clears the inner editor to null.
			editor.LiturgyElement = (commonElement == null) ? null : commonElement.data;
		}
		#endregion

		#region Event Handlers
		private void commonElement_AfterFieldChanged(object sender, RecordFieldChangedEventArgs e)
		{
			if (e.Field.Equals("name"))
			{
				string oldValue = e.OldValue as string;
				// The editor's name follows a rename only if it still shows the old name. For
				// example, if the record goes from "A" to "B" while the editor shows "A", it
				// becomes "B"; a name the user has typed, such as "C", is kept.
				if (editor.NameOfElement.Equals(oldValue))
				{
					editor.NameOfElement = e.NewValue as string;
				}
			}
		}
		#endregion
	}
}
