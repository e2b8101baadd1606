/*
 * A base dialog form that keeps its OK and Cancel buttons at the bottom right, placing them on
 * load and again on every size change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace RENVATRA.Dialogs
{
  public partial class OldDialogBase : Form
  {
    public OldDialogBase()
		{
			InitializeComponent();
		}
    // The fields and InitializeComponent stand in OldDialogBase.designer.cs.

    protected override void OnLoad(EventArgs e)
    {
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      RepositionButtons();

      base.OnLoad(e);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged (e);
      RepositionButtons();
    }

    private void RepositionButtons()
    {
      // Assign buttons positions.
      int y = ClientSize.Height - (btnCancel.Height + 12);

      // With a client width of 319 and 75 pixel buttons, Cancel is at 234 and OK is at 153.
      int x2 = ClientSize.Width - (btnCancel.Width + 10);
      int x1 = x2 - (btnCancel.Width + 6);

      // When the form is shown with Cancel hidden, OK takes Cancel's place.
      if ( Visible && !btnCancel.Visible )
        x1 = x2;

      btnCancel.Location = new Point(x2,y);
      // Moving OK raises its LocationChanged event, and derived dialogs such as RepairDataDialog
      // use that event to place extra buttons.
      btnOK.Location = new Point(x1,y);
    }
  }
}
