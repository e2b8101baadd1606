/*
 * A message-box style dialog built on OldDialogBase that shows an icon, an auto-sized text label
 * and a third button beside the inherited OK and Cancel buttons. The base class moves OK and
 * Cancel whenever the form's size changes, and the LocationChanged handler on OK then places the
 * extra button to OK's left. Setting Message resizes the whole form to fit the label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
 
using RENVATRA.Dialogs;

namespace LANROTOR.Dialogs
{
  public sealed class RepairDataDialog : RENVATRA.Dialogs.OldDialogBase
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.PictureBox pictureIcon;
    private System.Windows.Forms.Label labelText;
		private System.Windows.Forms.Button btnRepair;

    public RepairDataDialog(Icon icon)
		{
			InitializeComponent();

      // The label is moved right to follow the icon's width; a 32 pixel icon at x 11 puts the
      // label at 59.
      Bitmap bmp = icon.ToBitmap();
      this.pictureIcon.Size = bmp.Size;
      this.pictureIcon.Image = bmp;
      this.labelText.Left = this.pictureIcon.Right + 16;
		}

    public string Message
    {
      get { return labelText.Text; }
      set 
      { 
        labelText.Text = value;
        // The border size plus a 70 pixel margin plus the label width; a 200 pixel label gives a
        // client width of 270.
        int w = this.Width  - this.ClientSize.Width  + 70 + labelText.Width;
        int h = this.Height - this.ClientSize.Height + 56 + labelText.Height;
        this.Size = new Size(w,h);
      }
    }

    public string ButtonOptionLabel
    {
      get { return btnRepair.Text; }
      set { btnRepair.Text = value; }
    }

		private void btnOK_LocationChanged(object sender, System.EventArgs e)
    {
			// Reuses the OK to Cancel spacing; with OK at 153 and Cancel at 234 the spacing is 81,
			// so the repair button lands at 72.
			int distance = btnCancel.Left - btnOK.Left;
			btnRepair.Location = new Point( btnOK.Left - distance, btnOK.Top );
		}
#region Windows Form Designer generated code

    protected override void Dispose( bool disposing )
    {
      if( disposing && components != null )
        components.Dispose();
      base.Dispose( disposing );
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.pictureIcon = new System.Windows.Forms.PictureBox();
      this.labelText = new System.Windows.Forms.Label();
			this.btnRepair = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pictureIcon)).BeginInit();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Retry;
      this.btnOK.Location = new System.Drawing.Point(153, 112);
      this.btnOK.Text = "Retry";
			this.btnOK.LocationChanged += new System.EventHandler(this.btnOK_LocationChanged);
      // 
      // btnCancel
      // 
      this.btnCancel.Location = new System.Drawing.Point(234, 112);
      // 
      // pictureIcon
      // 
      this.pictureIcon.Location = new System.Drawing.Point(11, 11);
      this.pictureIcon.Name = "pictureIcon";
      this.pictureIcon.Size = new System.Drawing.Size(32, 32);
      this.pictureIcon.TabIndex = 2;
      this.pictureIcon.TabStop = false;
      // 
      // labelText
      // 
      this.labelText.AutoSize = true;
      this.labelText.Location = new System.Drawing.Point(59, 11);
      this.labelText.Name = "labelText";
      this.labelText.Size = new System.Drawing.Size(50, 13);
      this.labelText.TabIndex = 0;
      this.labelText.Text = "labelText";
			// 
			// btnRepair
			// 
			this.btnRepair.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnRepair.Location = new System.Drawing.Point(72, 112);
			this.btnRepair.Name = "btnRepair";
			this.btnRepair.Size = new System.Drawing.Size(75, 23);
			this.btnRepair.TabIndex = 3;
			this.btnRepair.Text = "Restore";
			this.btnRepair.UseVisualStyleBackColor = true;
			// 
      // RepairDataDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(319, 147);
      this.Controls.Add(this.labelText);
      this.Controls.Add(this.pictureIcon);
			this.Controls.Add(this.btnRepair);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MinimumSize = new System.Drawing.Size(287, 127);
      this.Name = "RepairDataDialog";
      this.Controls.SetChildIndex(this.btnRepair, 0);
      this.Controls.SetChildIndex(this.pictureIcon, 0);
      this.Controls.SetChildIndex(this.labelText, 0);
      this.Controls.SetChildIndex(this.btnOK, 0);
      this.Controls.SetChildIndex(this.btnCancel, 0);
			((System.ComponentModel.ISupportInitialize)(this.pictureIcon)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
 #endregion

  }
}
