/*
 * Lists one folder's files in a details view: name, last-write time and size in bytes. Each row
 * keeps the file's full path in its Tag, and FileName reads it back from the selected row. OK and
 * Enter, through AcceptButton, go to the same handler, which leaves DialogResult unset while no
 * row is selected, so the modal dialog stays open. Cancel and Escape close it with Cancel.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LogAnalyzer.Controls;

namespace LogAnalyzer.Grabbers.Dialogs
{
	/// <summary>
	/// Modal dialog listing the files of one folder. OK closes it only when a file is chosen, and
	/// FileName is then that file's full path.
	/// </summary>
	public class ChooseFileInFolder : Form
	{
		private System.ComponentModel.IContainer components = null;
		private ListView lstFiles;
		private ColumnHeader colFileName;
		private ColumnHeader colDateModified;
		private ColumnHeader colFileSize;
		private LocalizedButton btnCancel;
		private LocalizedButton btnOk;

		#region Constructors

		/// <summary>
		/// GetFiles lists only the folder's top level, not subfolders. A folder that does not exist
		/// makes the constructor throw before the dialog is shown.
		/// </summary>
		public ChooseFileInFolder(string folder)
		{
			InitializeComponent();

			this.Text = Globalization.ResourceManager.Current.GetString("CHOOSE_FILE_IN_FOLDER");
			colFileName.Text = Globalization.ResourceManager.Current.GetString("FILE_NAME");
			colDateModified.Text = Globalization.ResourceManager.Current.GetString("DATE_MODIFIED");
			colFileSize.Text = Globalization.ResourceManager.Current.GetString("ACTUAL_FILE_SIZE");

			// Each row keeps the file's full path in its Tag.
			foreach (FileInfo file in new DirectoryInfo(folder).GetFiles())
			{
				ListViewItem item = new ListViewItem(file.Name);
				// The time uses the current culture's format. The size is a plain byte count, e.g.
				// a 2048-byte file shows "2048".
				item.SubItems.Add(file.LastWriteTime.ToString());
				item.SubItems.Add(file.Length.ToString());
				item.Tag = file.FullName;
				lstFiles.Items.Add(item);
			}
		}
		#endregion

		#region Properties

		public string FileName
		{
			get
			{
				// MultiSelect is false, so at most one row is selected and index 0 is that row.
				if (lstFiles.SelectedItems.Count == 0)
					return null;
				return (string)lstFiles.SelectedItems[0].Tag;
			}
		}
		#endregion

		#region Button press handlers

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			if (FileName != null)
				this.DialogResult = DialogResult.OK;
		}
		#endregion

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
			this.lstFiles = new System.Windows.Forms.ListView();
			this.colFileName = new System.Windows.Forms.ColumnHeader();
			this.colDateModified = new System.Windows.Forms.ColumnHeader();
			this.colFileSize = new System.Windows.Forms.ColumnHeader();
			this.btnCancel = new LogAnalyzer.Controls.LocalizedButton();
			this.btnOk = new LogAnalyzer.Controls.LocalizedButton();
			this.SuspendLayout();
			// 
			// lstFiles
			// 
			this.lstFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colFileName,
            this.colDateModified,
            this.colFileSize});
			this.lstFiles.FullRowSelect = true;
			this.lstFiles.HideSelection = false;
			this.lstFiles.Location = new System.Drawing.Point(12, 12);
			this.lstFiles.MultiSelect = false;
			this.lstFiles.Name = "lstFiles";
			this.lstFiles.Size = new System.Drawing.Size(461, 230);
			this.lstFiles.TabIndex = 0;
			this.lstFiles.UseCompatibleStateImageBehavior = false;
			this.lstFiles.View = System.Windows.Forms.View.Details;
			// 
			// colFileName
			// 
			this.colFileName.Text = "File name";
			this.colFileName.Width = 220;
			// 
			// colDateModified
			// 
			this.colDateModified.Text = "Date modified";
			this.colDateModified.Width = 130;
			// 
			// colFileSize
			// 
			this.colFileSize.Text = "Actual File Size";
			this.colFileSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colFileSize.Width = 100;
			// 
			// btnCancel
			// 
			this.btnCancel.Arguments = null;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(317, 251);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ResourceName = "BTN_CANCEL";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.Arguments = null;
			this.btnOk.Location = new System.Drawing.Point(398, 251);
			this.btnOk.Name = "btnOk";
			this.btnOk.ResourceName = "BTN_OK";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// ChooseFileInFolder
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(485, 283);
			this.ControlBox = false;
			this.Controls.Add(this.lstFiles);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChooseFileInFolder";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Choose a file to browse to it:";
			this.ResumeLayout(false);

		}
	}
}
