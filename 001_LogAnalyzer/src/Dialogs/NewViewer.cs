/*
 * Shows one radio button per grabber kind and maps the checked one to a type name that the caller
 * reads after the dialog closes. The constructor replaces the designer's placeholder captions with
 * localized strings, so it has to run after InitializeComponent. OK and Cancel only set
 * DialogResult, which closes the modal dialog. The OK handler does not check that a button is
 * checked, so a caller can get OK together with a null type and has to test for it.
 */
using System;
using System.Windows.Forms;
using LogAnalyzer.Controls;

namespace LogAnalyzer.Dialogs
{
	/// <summary>
	/// Modal dialog that asks which grabber a new viewer follows. SelectedGrabberType stays null
	/// while no grabber is chosen.
	/// </summary>
	public class NewViewer : Form
	{
		private System.ComponentModel.IContainer components = null;
		private LocalizedLabel lblChooseGrabber;
		private RadioButton rdbFileSystem;
		private RadioButton rdbSerialPort;
		private RadioButton rdbSocket;
		private LocalizedButton btnOk;
		private LocalizedButton btnCancel;

		#region Constructors

		public NewViewer()
		{
			InitializeComponent();

			this.Text = Globalization.ResourceManager.Current.GetString("NEW_VIEWER");
			rdbFileSystem.Text = Globalization.ResourceManager.Current.GetString("FILE_SYSTEM");
			rdbSerialPort.Text = Globalization.ResourceManager.Current.GetString("SERIAL_PORT");
			rdbSocket.Text = Globalization.ResourceManager.Current.GetString("SOCKET");
		}
		#endregion

		#region Properties

		/// <summary>
		/// Type name of the chosen grabber, as Main.CreateNewViewer hands it to Type.GetType.
		/// </summary>
		public string SelectedGrabberType
		{
			get
			{
				// Each string must be the full name of a grabber class. Moving or renaming one of
				// those classes needs the matching string changed here, or the name will no longer
				// resolve.
				if (rdbFileSystem.Checked)
					return "LogAnalyzer.Grabbers.FileGrabber";
				if (rdbSerialPort.Checked)
					return "LogAnalyzer.Grabbers.SerialPortGrabber";
				if (rdbSocket.Checked)
					return "LogAnalyzer.Grabbers.SocketGrabber";
				return null;
			}
		}
		#endregion

		#region Button press handlers

		private void btnOk_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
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
			this.lblChooseGrabber = new LogAnalyzer.Controls.LocalizedLabel();
			this.rdbFileSystem = new System.Windows.Forms.RadioButton();
			this.rdbSerialPort = new System.Windows.Forms.RadioButton();
			this.rdbSocket = new System.Windows.Forms.RadioButton();
			this.btnOk = new LogAnalyzer.Controls.LocalizedButton();
			this.btnCancel = new LogAnalyzer.Controls.LocalizedButton();
			this.SuspendLayout();
			// 
			// lblChooseGrabber
			// 
			this.lblChooseGrabber.Arguments = null;
			this.lblChooseGrabber.AutoSize = true;
			this.lblChooseGrabber.Location = new System.Drawing.Point(12, 12);
			this.lblChooseGrabber.Name = "lblChooseGrabber";
			this.lblChooseGrabber.ResourceName = "CHOOSE_GRABBER";
			this.lblChooseGrabber.Size = new System.Drawing.Size(85, 13);
			this.lblChooseGrabber.TabIndex = 0;
			this.lblChooseGrabber.Text = "";
			// 
			// rdbFileSystem
			// 
			this.rdbFileSystem.AutoSize = true;
			this.rdbFileSystem.Location = new System.Drawing.Point(24, 36);
			this.rdbFileSystem.Name = "rdbFileSystem";
			this.rdbFileSystem.Size = new System.Drawing.Size(150, 17);
			this.rdbFileSystem.TabIndex = 1;
			this.rdbFileSystem.Text = "File System";
			this.rdbFileSystem.UseVisualStyleBackColor = true;
			// 
			// rdbSerialPort
			// 
			this.rdbSerialPort.AutoSize = true;
			this.rdbSerialPort.Location = new System.Drawing.Point(24, 59);
			this.rdbSerialPort.Name = "rdbSerialPort";
			this.rdbSerialPort.Size = new System.Drawing.Size(150, 17);
			this.rdbSerialPort.TabIndex = 2;
			this.rdbSerialPort.Text = "Serial Port";
			this.rdbSerialPort.UseVisualStyleBackColor = true;
			// 
			// rdbSocket
			// 
			this.rdbSocket.AutoSize = true;
			this.rdbSocket.Location = new System.Drawing.Point(24, 82);
			this.rdbSocket.Name = "rdbSocket";
			this.rdbSocket.Size = new System.Drawing.Size(150, 17);
			this.rdbSocket.TabIndex = 3;
			this.rdbSocket.Text = "Socket";
			this.rdbSocket.UseVisualStyleBackColor = true;
			// 
			// btnOk
			// 
			this.btnOk.Arguments = null;
			this.btnOk.Location = new System.Drawing.Point(56, 114);
			this.btnOk.Name = "btnOk";
			this.btnOk.ResourceName = "BTN_OK";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 4;
			this.btnOk.Text = "";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Arguments = null;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(137, 114);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ResourceName = "BTN_CANCEL";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// NewViewer
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(224, 149);
			this.ControlBox = false;
			this.Controls.Add(this.lblChooseGrabber);
			this.Controls.Add(this.rdbFileSystem);
			this.Controls.Add(this.rdbSerialPort);
			this.Controls.Add(this.rdbSocket);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewViewer";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "New Viewer";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
