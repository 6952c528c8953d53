/*
 * A fixed modal dialog that collects a file or folder path, a preload buffer size and a data
 * encoding. The caller sets these through FileName, BufferSize and Encoding before showing the
 * dialog and reads them back after OK. The encoding list is filled with the DataEncoding names,
 * and the captions come from the localized resource manager.
 */
using System;
using System.Windows.Forms;
using System.IO;
using LogAnalyzer.Controls;

namespace LogAnalyzer.Grabbers.Dialogs
{
	public class FileGrabberCfg : Form
	{
		private System.ComponentModel.IContainer components;
		private GroupBox grpSelectFileOrFolder;
		private TextBox txtFile;
		private LocalizedButton btnCancel;
		private LocalizedButton btnOk;
		private LocalizedButton btnBrowseFile;
		private GroupBox grpOtherOptions;
		private NumericUpDown nupBufferKB;
		private LocalizedLabel label2;
		private LocalizedLabel label1;
		private ComboBox cmbEncoding;
		private LocalizedLabel label8;
		private LocalizedButton btnBrowseFolder;

		#region Constructors

		public FileGrabberCfg()
		{
			InitializeComponent();
            // Items are added in Enum.GetNames order, which the Encoding setter relies on when it
            // maps a name to a combo index.
            foreach (string s in Enum.GetNames(typeof(DataEncoding)))
            {
                cmbEncoding.Items.Add(s);
            }

            this.Text = Globalization.ResourceManager.Current.GetString("FILE_GRABBER_CONFIGURATION");
            grpSelectFileOrFolder.Text = Globalization.ResourceManager.Current.GetString("SELECT_FILE_OR_FOLDER");
            grpOtherOptions.Text = Globalization.ResourceManager.Current.GetString("OTHER_OPTIONS");
		}
		#endregion

		#region Properties

		public string FileName
		{
			get { return txtFile.Text; }
			set { this.txtFile.Text = value; }
		}

		public long BufferSize
		{
			// The control holds kilobytes, and bytes = KB * 1024; for example, 64 gives 65536.
			get { return (long)(this.nupBufferKB.Value * 1024); }
			set
			{
				if (value == 0)
				{
					this.nupBufferKB.Value = 0;
				}
				else
				{
					// Rounds bytes to the nearest whole KB using decimal rounding's default
					// to-even midpoint rule: 1536 (1.5 KB) becomes 2, and 2560 (2.5 KB) also
					// becomes 2. A result above the control's Maximum of 524288 KB makes
					// NumericUpDown throw ArgumentOutOfRangeException.
					this.nupBufferKB.Value = Math.Round((decimal)value / 1024, 0);
				}
			}
		}

        public DataEncoding Encoding
        {
            get
            {
                // Parses the selected item's text back to the enum, so an item must be selected.
                return (DataEncoding)Enum.Parse(typeof(DataEncoding), cmbEncoding.SelectedItem.ToString());
            }
            set
            {
                // Finds the position of value's name among the enum names. A value with no defined
                // name matches nothing and leaves the selection unchanged.
                string[] enumNames = Enum.GetNames(typeof(DataEncoding));
                for (int i = 0; i < enumNames.Length; i++)
                {
                    if (enumNames[i].Equals(Enum.GetName(typeof(DataEncoding), value)))
                    {
                        cmbEncoding.SelectedIndex = i;
                        return;
                    }
                }
            }
        }
        #endregion

        #region Button press handlers
        private void btnBrowseFile_Click(object sender, EventArgs e)
		{
			using(OpenFileDialog ofd = new OpenFileDialog())
			{
                ofd.AddExtension = false;
                ofd.CheckFileExists = true;
                ofd.Filter = Globalization.ResourceManager.Current.GetString("DLG_LOG_FILE_DESC") + " (*.txt; *.log)|*.log;*.txt|" +
                             Globalization.ResourceManager.Current.GetString("DLG_ALL_FILES_DESC") + " (*.*)|*.*";
				ofd.Multiselect = false;
				if (ofd.ShowDialog() == DialogResult.OK)
				{
					this.txtFile.Text = ofd.FileName;
					// Places the caret after the last character of the chosen path.
					this.txtFile.SelectionStart = this.txtFile.Text.Length;
				}
			}
		}

		private void btnBrowseFolder_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog fbd = new FolderBrowserDialog())
			{
                fbd.Description = Globalization.ResourceManager.Current.GetString("CHOOSE_FOLDER");
				fbd.ShowNewFolderButton = false;
				if (fbd.ShowDialog() == DialogResult.OK)
				{
					this.txtFile.Text = fbd.SelectedPath;
					this.txtFile.SelectionStart = this.txtFile.Text.Length;
				}
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
            // The dialog closes with OK only if the text names an existing file or directory;
            // otherwise a warning is shown and the dialog stays open.
            if (File.Exists(this.txtFile.Text) || Directory.Exists(this.txtFile.Text))
			{
                this.DialogResult = DialogResult.OK;
                return;
			}
            MessageBox.Show(Globalization.ResourceManager.Current.GetString("FILE_OR_FOLDER_NOT_EXISTS"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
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
			this.grpSelectFileOrFolder = new System.Windows.Forms.GroupBox();
			this.btnBrowseFolder = new LogAnalyzer.Controls.LocalizedButton();
			this.btnBrowseFile = new LogAnalyzer.Controls.LocalizedButton();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.btnCancel = new LogAnalyzer.Controls.LocalizedButton();
			this.btnOk = new LogAnalyzer.Controls.LocalizedButton();
			this.grpOtherOptions = new System.Windows.Forms.GroupBox();
			this.cmbEncoding = new System.Windows.Forms.ComboBox();
			this.label8 = new LogAnalyzer.Controls.LocalizedLabel();
			this.nupBufferKB = new System.Windows.Forms.NumericUpDown();
			this.label2 = new LogAnalyzer.Controls.LocalizedLabel();
			this.label1 = new LogAnalyzer.Controls.LocalizedLabel();
			this.grpSelectFileOrFolder.SuspendLayout();
			this.grpOtherOptions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nupBufferKB)).BeginInit();
			this.SuspendLayout();
			// 
			// grpSelectFileOrFolder
			// 
			this.grpSelectFileOrFolder.Controls.Add(this.btnBrowseFolder);
			this.grpSelectFileOrFolder.Controls.Add(this.btnBrowseFile);
			this.grpSelectFileOrFolder.Controls.Add(this.txtFile);
			this.grpSelectFileOrFolder.Location = new System.Drawing.Point(12, 12);
			this.grpSelectFileOrFolder.Name = "grpSelectFileOrFolder";
			this.grpSelectFileOrFolder.Size = new System.Drawing.Size(461, 75);
			this.grpSelectFileOrFolder.TabIndex = 0;
			this.grpSelectFileOrFolder.TabStop = false;
			this.grpSelectFileOrFolder.Text = "select file / folder";
			// 
			// btnBrowseFolder
			// 
			this.btnBrowseFolder.Arguments = null;
			this.btnBrowseFolder.Location = new System.Drawing.Point(366, 45);
			this.btnBrowseFolder.Name = "btnBrowseFolder";
			this.btnBrowseFolder.ResourceName = "BTN_BROWSE_FOLDER";
			this.btnBrowseFolder.Size = new System.Drawing.Size(89, 23);
			this.btnBrowseFolder.TabIndex = 2;
			this.btnBrowseFolder.Text = "";
			this.btnBrowseFolder.UseVisualStyleBackColor = true;
			this.btnBrowseFolder.Click += new System.EventHandler(this.btnBrowseFolder_Click);
			// 
			// btnBrowseFile
			// 
			this.btnBrowseFile.Arguments = null;
			this.btnBrowseFile.Location = new System.Drawing.Point(271, 45);
			this.btnBrowseFile.Name = "btnBrowseFile";
			this.btnBrowseFile.ResourceName = "BTN_BROWSE_FILE";
			this.btnBrowseFile.Size = new System.Drawing.Size(89, 23);
			this.btnBrowseFile.TabIndex = 1;
			this.btnBrowseFile.Text = "";
			this.btnBrowseFile.UseVisualStyleBackColor = true;
			this.btnBrowseFile.Click += new System.EventHandler(this.btnBrowseFile_Click);
			// 
			// txtFile
			// 
			this.txtFile.Location = new System.Drawing.Point(6, 19);
			this.txtFile.Name = "txtFile";
			this.txtFile.Size = new System.Drawing.Size(449, 20);
			this.txtFile.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.Arguments = null;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(311, 163);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ResourceName = "BTN_CANCEL";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.Arguments = null;
			this.btnOk.Location = new System.Drawing.Point(392, 163);
			this.btnOk.Name = "btnOk";
			this.btnOk.ResourceName = "BTN_OK";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// grpOtherOptions
			// 
			this.grpOtherOptions.Controls.Add(this.cmbEncoding);
			this.grpOtherOptions.Controls.Add(this.label8);
			this.grpOtherOptions.Controls.Add(this.nupBufferKB);
			this.grpOtherOptions.Controls.Add(this.label2);
			this.grpOtherOptions.Controls.Add(this.label1);
			this.grpOtherOptions.Location = new System.Drawing.Point(12, 93);
			this.grpOtherOptions.Name = "grpOtherOptions";
			this.grpOtherOptions.Size = new System.Drawing.Size(461, 61);
			this.grpOtherOptions.TabIndex = 4;
			this.grpOtherOptions.TabStop = false;
			this.grpOtherOptions.Text = "other options";
			// 
			// cmbEncoding
			// 
			this.cmbEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEncoding.FormattingEnabled = true;
			this.cmbEncoding.Location = new System.Drawing.Point(331, 26);
			this.cmbEncoding.Name = "cmbEncoding";
			this.cmbEncoding.Size = new System.Drawing.Size(103, 21);
			this.cmbEncoding.TabIndex = 18;
			// 
			// label8
			// 
			this.label8.Arguments = null;
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(240, 29);
			this.label8.Name = "label8";
			this.label8.ResourceName = "DATA_ENCODING";
			this.label8.Size = new System.Drawing.Size(105, 13);
			this.label8.TabIndex = 19;
			this.label8.Text = "";
			// 
			// nupBufferKB
			// 
			this.nupBufferKB.Location = new System.Drawing.Point(89, 27);
			this.nupBufferKB.Maximum = new decimal(new int[] {
            524288,
            0,
            0,
            0});
			this.nupBufferKB.Name = "nupBufferKB";
			this.nupBufferKB.Size = new System.Drawing.Size(59, 20);
			this.nupBufferKB.TabIndex = 1;
			this.nupBufferKB.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label2
			// 
			this.label2.Arguments = null;
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(147, 29);
			this.label2.Name = "label2";
			this.label2.ResourceName = null;
			this.label2.Size = new System.Drawing.Size(21, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "KB";
			// 
			// label1
			// 
			this.label1.Arguments = null;
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(5, 29);
			this.label1.Name = "label1";
			this.label1.ResourceName = "PRELOAD_BUFFER";
			this.label1.Size = new System.Drawing.Size(112, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "";
			// 
			// FileGrabberCfg
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(485, 195);
			this.ControlBox = false;
			this.Controls.Add(this.grpOtherOptions);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.grpSelectFileOrFolder);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FileGrabberCfg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "File grabber configuration";
			this.grpSelectFileOrFolder.ResumeLayout(false);
			this.grpSelectFileOrFolder.PerformLayout();
			this.grpOtherOptions.ResumeLayout(false);
			this.grpOtherOptions.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nupBufferKB)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
