/*
 * A modal Windows Forms dialog that lists log entries in a two-column table of level and message
 * text, then lets the user double-click a row to open that entry's details. ShowErrorLog fills the
 * list, picks a window title from the severities seen and blocks in ShowDialog until OK or close.
 * Each row's Tag holds its entry, which the double-click handler reads back to render the details
 * as RTF.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace Mivomex.Trip.TripSystem.Install
{
    public class InstallErrorDialog : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
		private System.Windows.Forms.ListView logList;
		private System.Windows.Forms.ColumnHeader colHeaderLevel;
		private System.Windows.Forms.ColumnHeader colHeaderMessage;
        private System.Windows.Forms.Label lblHelpText;
		private System.Windows.Forms.Button btnOK;

		public InstallErrorDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Adds one row per line of the message, splitting on '\n' only. The counts count rows, not
		/// entries, so a three-line error adds 3. A mix of errors with no fatal keeps the default
		/// title.
		/// </summary>
		internal void ShowErrorLog(List<ErrorLog.Entry> log)
		{
			bool hasFatal = false;
			int errorCount = 0;
			int warningCount = 0;
			int infoCount = 0;

			foreach (ErrorLog.Entry entry in log) 
			{

				// A null message throws here. An empty message still gives one empty row, and text
				// with "\r\n" keeps the '\r' on every row but the last, so "a\r\nb" gives rows
				// "a\r" and "b".
				string[] lines = entry.Message.Split('\n');

				foreach (string line in lines)
				{
					ListViewItem item;

					if (entry.Level == ErrorLog.Level.Fatal)
					{
						item = new ListViewItem("FATAL ERROR");
						hasFatal = true;
						errorCount++;
					}
					else if (entry.Level == ErrorLog.Level.Error)
					{
						item = new ListViewItem("ERROR");
						errorCount++;
					}
					else if (entry.Level == ErrorLog.Level.Warning)
					{
						item = new ListViewItem("WARNING");
						warningCount++;
					}
					else
					{
						item = new ListViewItem("INFORMATION");
						infoCount++;
					}

					item.SubItems.Add(line);
					// Every row of a multi-line entry points to the same entry, so double-clicking
					// any of its rows opens the details.
					item.Tag = entry;
					logList.Items.Add(item);
				}
			}

			// Any fatal row wins. Errors without a fatal, with or without warnings, match no
			// branch and keep the "Installation Anomalies" title set in InitializeComponent.
			if (hasFatal)
			{
				this.Text = "Installation Errors";
			}
			else if (warningCount > 0 && errorCount == 0)
			{
				this.Text = "Installation Warnings";				
			}
			else if (warningCount == 0 && errorCount == 0 && infoCount > 0)
			{
				this.Text = "Installation Log";
			}

			// An empty list adds no rows and opens no window.
			if (log.Count > 0) 
			{
			    // Blocks until OK is pressed or the window is closed.
			    this.ShowDialog();
			    this.BringToFront();
      		}
		}

		private void logList_DoubleClick(object sender, EventArgs e)
		{
			try 
			{
				// Only the first selected row is used. Entries without an exception do nothing,
				// and any failure is swallowed.
				if (logList.SelectedItems.Count > 0) 
				{
					ListViewItem item = logList.SelectedItems[0];
					// The cast holds because ShowErrorLog sets every row's Tag to its entry.
					ErrorLog.Entry entry = (ErrorLog.Entry)item.Tag;
	
					if (entry.HasDetails) 
					{
						ErrorDetailsDialog dialog = new ErrorDetailsDialog();
						dialog.ShowError(entry.DetailsAsRTF, this);
						dialog.Dispose();
					}
				}
			} 
			catch (Exception) 
			{
				// Not big enough to hold up the install!
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Closing the form returns control from the ShowDialog call in ShowErrorLog.
			this.Close();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// When called with false, only the base class is released and the components container
			// is left alone.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InstallErrorDialog));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.logList = new System.Windows.Forms.ListView();
            this.colHeaderLevel = new System.Windows.Forms.ColumnHeader();
            this.colHeaderMessage = new System.Windows.Forms.ColumnHeader();
            this.lblHelpText = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(4);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.logList);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.lblHelpText);
            this.splitContainer1.Panel2.Controls.Add(this.btnOK);
            this.splitContainer1.Size = new System.Drawing.Size(748, 353);
            this.splitContainer1.SplitterDistance = 265;
            this.splitContainer1.SplitterWidth = 5;
            this.splitContainer1.TabIndex = 2;
            // 
            // logList
            // 
            this.logList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colHeaderLevel,
            this.colHeaderMessage});
            this.logList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logList.FullRowSelect = true;
            this.logList.GridLines = true;
            this.logList.HideSelection = false;
            this.logList.Location = new System.Drawing.Point(0, 0);
            this.logList.Margin = new System.Windows.Forms.Padding(4, 4, 4, 25);
            this.logList.Name = "logList";
            this.logList.Size = new System.Drawing.Size(748, 265);
            this.logList.TabIndex = 2;
            this.logList.UseCompatibleStateImageBehavior = false;
            this.logList.View = System.Windows.Forms.View.Details;
            this.logList.DoubleClick += new System.EventHandler(this.logList_DoubleClick);
            // 
            // colHeaderLevel
            // 
            this.colHeaderLevel.Text = "Level";
            this.colHeaderLevel.Width = 104;
            // 
            // colHeaderMessage
            // 
            this.colHeaderMessage.Text = "Message";
            this.colHeaderMessage.Width = 450;
            // 
            // lblHelpText
            // 
            this.lblHelpText.AutoSize = true;
            this.lblHelpText.Location = new System.Drawing.Point(132, 15);
            this.lblHelpText.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblHelpText.Name = "lblHelpText";
            this.lblHelpText.Size = new System.Drawing.Size(484, 17);
            this.lblHelpText.TabIndex = 3;
            this.lblHelpText.Text = "Please check the messages above (double click on errors to get more info).";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(324, 34);
            this.btnOK.Margin = new System.Windows.Forms.Padding(4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 28);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // InstallErrorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(748, 353);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallErrorDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Installation Anomalies";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
