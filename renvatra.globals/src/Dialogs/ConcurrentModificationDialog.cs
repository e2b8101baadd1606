/*
 * Shows a modal form that asks how to resolve an item another user changed, with a question icon,
 * a message built from the item's name, type, changer and change time, and three radio choices:
 * load their version, save mine, or don't save. OK starts disabled, and checking any radio button
 * enables it. Clicking OK turns the checked button into a ConcurrentModificationResolution, which
 * Resolution exposes.
 */
namespace RENVATRA.Dialogs
{
  using System;
  using System.Windows.Forms;
  using System.ComponentModel;
  using System.Drawing;

  /// <summary>
  /// Asks the user how to resolve a change made concurrently by another user.
  /// </summary>
  public sealed class ConcurrentModificationDialog 
    : OldDialogBase
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label labelText;
    private System.Windows.Forms.PictureBox pictureIcon;
    private System.Windows.Forms.RadioButton radioLoad;
    private System.Windows.Forms.RadioButton radioCancel;
    private System.Windows.Forms.RadioButton radioSave;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) 
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      this.labelText = new System.Windows.Forms.Label();
      this.pictureIcon = new System.Windows.Forms.PictureBox();
      this.radioLoad = new System.Windows.Forms.RadioButton();
      this.radioCancel = new System.Windows.Forms.RadioButton();
      this.radioSave = new System.Windows.Forms.RadioButton();
      ((System.ComponentModel.ISupportInitialize)(this.pictureIcon)).BeginInit();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      this.btnOK.Enabled = false;
      this.btnOK.Location = new System.Drawing.Point(304, 152);
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Location = new System.Drawing.Point(385, 152);
      // 
      // labelText
      // 
      this.labelText.Location = new System.Drawing.Point(59, 11);
      this.labelText.Name = "labelText";
      this.labelText.Size = new System.Drawing.Size(401, 65);
      this.labelText.TabIndex = 3;
      this.labelText.Text = "This <type> was changed by <user> on <date>.\r\nIf you save your changes to it, yo" +
        "u will overwrite the changes made by <user>.\r\nWhat would you like to do?";
      // 
      // pictureIcon
      // 
      this.pictureIcon.Location = new System.Drawing.Point(11, 11);
      this.pictureIcon.Name = "pictureIcon";
      this.pictureIcon.Size = new System.Drawing.Size(32, 32);
      this.pictureIcon.TabIndex = 4;
      this.pictureIcon.TabStop = false;
      // 
      // radioLoad
      // 
      this.radioLoad.AutoSize = true;
      this.radioLoad.Location = new System.Drawing.Point(60, 77);
      this.radioLoad.Name = "radioLoad";
      this.radioLoad.Size = new System.Drawing.Size(254, 17);
      this.radioLoad.TabIndex = 5;
      this.radioLoad.TabStop = true;
      this.radioLoad.Text = "Load the version of this <type> saved by <user>.";
      this.radioLoad.UseVisualStyleBackColor = true;
      this.radioLoad.CheckedChanged += new System.EventHandler(this.radioLoad_CheckedChanged);
      // 
      // radioCancel
      // 
      this.radioCancel.AutoSize = true;
      this.radioCancel.Location = new System.Drawing.Point(60, 123);
      this.radioCancel.Name = "radioCancel";
      this.radioCancel.Size = new System.Drawing.Size(140, 17);
      this.radioCancel.TabIndex = 6;
      this.radioCancel.TabStop = true;
      this.radioCancel.Text = "Do not save this <type>.";
      this.radioCancel.UseVisualStyleBackColor = true;
      this.radioCancel.CheckedChanged += new System.EventHandler(this.radioLoad_CheckedChanged);
      // 
      // radioSave
      // 
      this.radioSave.AutoSize = true;
      this.radioSave.Location = new System.Drawing.Point(60, 100);
      this.radioSave.Name = "radioSave";
      this.radioSave.Size = new System.Drawing.Size(303, 17);
      this.radioSave.TabIndex = 7;
      this.radioSave.TabStop = true;
      this.radioSave.Text = "Save my version of this <type>.  Discard <user>\'s changes.";
      this.radioSave.UseVisualStyleBackColor = true;
      this.radioSave.CheckedChanged += new System.EventHandler(this.radioLoad_CheckedChanged);
      // 
      // ConcurrentModificationDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.ClientSize = new System.Drawing.Size(470, 187);
      this.Controls.Add(this.radioSave);
      this.Controls.Add(this.radioCancel);
      this.Controls.Add(this.radioLoad);
      this.Controls.Add(this.labelText);
      this.Controls.Add(this.pictureIcon);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Name = "ConcurrentModificationDialog";
      this.Controls.SetChildIndex(this.btnOK, 0);
      this.Controls.SetChildIndex(this.btnCancel, 0);
      this.Controls.SetChildIndex(this.pictureIcon, 0);
      this.Controls.SetChildIndex(this.labelText, 0);
      this.Controls.SetChildIndex(this.radioLoad, 0);
      this.Controls.SetChildIndex(this.radioCancel, 0);
      this.Controls.SetChildIndex(this.radioSave, 0);
      ((System.ComponentModel.ISupportInitialize)(this.pictureIcon)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    /// <summary>
    /// Starts as Cancel, so Resolution reports Cancel whenever OK is never clicked.
    /// </summary>
    private ConcurrentModificationResolution resolution 
      = ConcurrentModificationResolution.Cancel;


    /// <exclude/>
    public ConcurrentModificationDialog(string name, string type, string modified, string modifiedBy)
    {
      //
      // Required for Windows Form Designer support.
      //
      InitializeComponent();


      // ICON
      Bitmap bmp = SystemIcons.Question.ToBitmap();
      // Sizing the box to the bitmap overrides the 32x32 size set by the designer.
      this.pictureIcon.Size = bmp.Size;
      this.pictureIcon.Image = bmp;

      // TEXT
      this.labelText.Text = string.Format("The {1} \"{0}\" was changed by {2} on {3}. "
        + "If you save your changes to this {1}, you will overwrite the changes made by {2}. "
        + "What would you like to do?", name, type, modifiedBy, modified);

      // Replaces the designer's placeholder text; {0} is the type and {1} is modifiedBy.
      this.radioLoad.Text = string.Format("Load the version of this {0} saved by {1}. "
        + "Discard my changes.", type, modifiedBy);

      this.radioSave.Text = string.Format("Save my version of this {0}.  "
        + "Discard the changes made by {1}.", type, modifiedBy);

      this.radioCancel.Text = string.Format("Do not save my changes at this time.");
    }

    /// <summary>
    /// OK is enabled only after a radio button is checked, so the final else stands for
    /// radioCancel.
    /// </summary>
    private void btnOK_Click(object sender, System.EventArgs e)
    {
      if (this.radioLoad.Checked)
      {
        this.resolution = ConcurrentModificationResolution.Load;
      }
      else if (this.radioSave.Checked)
      {
        this.resolution = ConcurrentModificationResolution.Save;
      }
      else
      {
        this.resolution = ConcurrentModificationResolution.Cancel;
      }
    }

    public ConcurrentModificationResolution Resolution
    {
      get
      {
        return resolution;
      }
    }

    /// <summary>
    /// All three radio buttons share this handler, so OK cannot be pressed before any choice is
    /// made.
    /// </summary>
    private void radioLoad_CheckedChanged(object sender, System.EventArgs e)
    {
      this.btnOK.Enabled = true;
    }
    
	}
}
