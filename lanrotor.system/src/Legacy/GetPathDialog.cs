/*
 * Asks the user for a folder. The constructor fills the message label and the path box, the Browse
 * button opens a folder browser, and Path reads whatever the box holds at that moment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LANROTOR.Legacy
{
  /// <summary>
  /// Asks for a folder: shows a message and the path so far, which the user may type over or
  /// choose with 'Browse'. Description is the text of the folder browser that 'Browse' opens.
  /// </summary>
  public sealed class GetPathDialog : RENVATRA.Dialogs.OldDialogBase
  {
    private System.Windows.Forms.Label labelText;
    private System.Windows.Forms.TextBox textPath;
    private System.Windows.Forms.Button btnBrowse;
    private string description = "";

    public GetPathDialog(string message, string path)
    {
      InitializeComponent();

      this.labelText.Text = message;
      this.textPath.Text = path;
    }

    public string Description
    {
      get { return description; }
      set { description = value; }
    }

    public string Path
    {
      // The value is read straight from the text box, so it includes anything typed after the
      // dialog opened.
      get { return textPath.Text; }
    }

    private void btnBrowse_Click(object sender, EventArgs e)
    {
      using (FolderBrowserDialog browser = new FolderBrowserDialog())
      {
        browser.Description = description;
        // The browser starts at the typed path and overwrites it only on OK, so cancelling keeps
        // what was typed.
        browser.SelectedPath = textPath.Text;
        if (browser.ShowDialog(this) == DialogResult.OK)
          textPath.Text = browser.SelectedPath;
      }
    }

    private void InitializeComponent()
    {
      this.labelText = new System.Windows.Forms.Label();
      this.textPath = new System.Windows.Forms.TextBox();
      this.btnBrowse = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // labelText
      // 
      this.labelText.Location = new System.Drawing.Point(16, 16);
      this.labelText.Name = "labelText";
      this.labelText.Size = new System.Drawing.Size(400, 40);
      this.labelText.TabIndex = 0;
      // 
      // textPath
      // 
      this.textPath.Location = new System.Drawing.Point(16, 64);
      this.textPath.Name = "textPath";
      this.textPath.Size = new System.Drawing.Size(319, 20);
      this.textPath.TabIndex = 1;
      // 
      // btnBrowse
      // 
      this.btnBrowse.Location = new System.Drawing.Point(341, 62);
      this.btnBrowse.Name = "btnBrowse";
      this.btnBrowse.Size = new System.Drawing.Size(75, 23);
      this.btnBrowse.TabIndex = 2;
      this.btnBrowse.Text = "Browse";
      this.btnBrowse.UseVisualStyleBackColor = true;
      this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
      // 
      // GetPathDialog
      // 
      this.ClientSize = new System.Drawing.Size(432, 135);
      this.Controls.Add(this.labelText);
      this.Controls.Add(this.textPath);
      this.Controls.Add(this.btnBrowse);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Name = "GetPathDialog";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
