using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace RENVATRA.Dialogs
{
  public class OldDialogBase : Form
  {
    public Button btnOK;
    public Button btnCancel;
 
    public OldDialogBase()
		{
			InitializeComponent();
		}
    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(
        typeof(OldDialogBase));
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Location = new System.Drawing.Point(369, 249);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 1;
      this.btnOK.Text = "OK";
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(450, 249);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 1;
      this.btnCancel.Text = "Cancel";
      // 
      // DialogBase
      // 
      this.AcceptButton = this.btnOK;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(537, 284);
      this.Controls.Add(btnCancel);
      this.Controls.Add(btnOK);
      this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DialogBase";
      this.Padding = new System.Windows.Forms.Padding(16, 16, 16, 40);
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Lutheran Service Builder";
      this.ResumeLayout(false);

    }
    #endregion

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

    /// <summary>
    /// For the designer size 537x284 with 75x23 buttons: y = 284 - 35 = 249, Cancel x = 537 - 85 =
    /// 452, and OK x = 452 - 81 = 371.
    /// </summary>
    private void RepositionButtons()
    {
      // Assign buttons positions.
      int y = ClientSize.Height - (btnCancel.Height + 12);

      int x2 = ClientSize.Width - (btnCancel.Width + 10);
      int x1 = x2 - (btnCancel.Width + 6);

      // Before the form is shown, btnCancel.Visible reads false because its parent is hidden.
      // Checking the form's Visible stops OK from taking Cancel's slot at load.
      if ( Visible && !btnCancel.Visible )
        x1 = x2;

      btnCancel.Location = new Point(x2,y);
      btnOK.Location = new Point(x1,y);
    }
  }
}
