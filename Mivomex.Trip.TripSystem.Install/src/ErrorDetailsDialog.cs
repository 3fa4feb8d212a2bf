/*
 * Shows one log entry's details in a read-only rich text box. ShowError loads the RTF and blocks
 * in a modal loop until the OK button closes the dialog; OK is also the accept button, so Enter
 * closes it too.
 */
using System;
using System.Windows.Forms;

namespace Mivomex.Trip.TripSystem.Install
{
	/// <summary>
	/// Shows the RTF details of one log entry, opened from InstallErrorDialog.
	/// </summary>
	public class ErrorDetailsDialog : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.RichTextBox txtDetails;
		private System.Windows.Forms.Button btnOK;

		public ErrorDetailsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Loads the RTF and blocks until the dialog is closed.
		/// </summary>
		internal void ShowError(string rtf, IWin32Window owner)
		{
			// The Rtf setter parses the string, so text that is not RTF makes it throw before the
			// dialog opens.
			txtDetails.Rtf = rtf;
			this.ShowDialog(owner);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		#region Windows Form Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.txtDetails = new System.Windows.Forms.RichTextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtDetails
			// 
			this.txtDetails.Location = new System.Drawing.Point(12, 12);
			this.txtDetails.Name = "txtDetails";
			this.txtDetails.ReadOnly = true;
			this.txtDetails.Size = new System.Drawing.Size(600, 300);
			this.txtDetails.TabIndex = 0;
			this.txtDetails.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(262, 322);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(100, 28);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// ErrorDetailsDialog
			// 
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(624, 362);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtDetails);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorDetailsDialog";
			this.ShowInTaskbar = false;
			this.Text = "Error Details";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
