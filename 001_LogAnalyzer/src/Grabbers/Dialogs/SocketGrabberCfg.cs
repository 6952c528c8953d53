/*
 * Fills the protocol and encoding lists from enum names. It exposes protocol, local address, port
 * and encoding as typed properties that a caller sets before showing the dialog and reads after
 * OK. The OK handler, which Enter also reaches through AcceptButton, leaves the dialog open and
 * shows a localized warning while the address text does not parse. The enum getters need an item
 * selected first.
 */
using System;
using System.Net;
using System.Windows.Forms;
using LogAnalyzer.Controls;

namespace LogAnalyzer.Grabbers.Dialogs
{
	/// <summary>
	/// Modal dialog for a socket grabber's settings. OK closes it only when the typed local IP
	/// address parses.
	/// </summary>
	public class SocketGrabberCfg : Form
	{
		private System.ComponentModel.IContainer components = null;
		private LocalizedLabel lblProtocol;
		private ComboBox cmbProtocol;
		private LocalizedLabel lblIPAddress;
		private TextBox txtIPAddress;
		private LocalizedLabel lblPortNumber;
		private NumericUpDown nupPortNumber;
		private LocalizedLabel lblDataEncoding;
		private ComboBox cmbDataEncoding;
		private LocalizedButton btnCancel;
		private LocalizedButton btnOk;

		#region Constructors

		public SocketGrabberCfg()
		{
			InitializeComponent();
			// Items are added in Enum.GetNames order, so combo index i is enum name i.
			foreach (string s in Enum.GetNames(typeof(Protocol)))
			{
				cmbProtocol.Items.Add(s);
			}
			foreach (string s in Enum.GetNames(typeof(DataEncoding)))
			{
				cmbDataEncoding.Items.Add(s);
			}

			this.Text = Globalization.ResourceManager.Current.GetString("SOCKET_GRABBER_CONFIGURATION");
		}
		#endregion

		#region Properties

		public Protocol Protocol
		{
			get { return (Protocol)Enum.Parse(typeof(Protocol), cmbProtocol.SelectedItem.ToString()); }
			set { cmbProtocol.SelectedItem = value.ToString(); }
		}

		public IPAddress IPAddress
		{
			// Parse throws FormatException on bad text. After a close with OK the text has already
			// passed TryParse in the OK handler, so the getter succeeds.
			get { return IPAddress.Parse(txtIPAddress.Text); }
			set { txtIPAddress.Text = value.ToString(); }
		}

		public int PortNumber
		{
			get { return (int)nupPortNumber.Value; }
			// The range is 0 to 65535, with the default minimum of 0. A value outside it throws
			// ArgumentOutOfRangeException.
			set { nupPortNumber.Value = value; }
		}

		public DataEncoding DataEncoding
		{
			get { return (DataEncoding)Enum.Parse(typeof(DataEncoding), cmbDataEncoding.SelectedItem.ToString()); }
			set { cmbDataEncoding.SelectedItem = value.ToString(); }
		}
		#endregion

		#region Button press handlers

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			IPAddress address;
			// The parsed address is discarded here, and the IPAddress getter parses the text
			// again. TryParse also accepts short forms, e.g. "1" reads as 0.0.0.1.
			if (IPAddress.TryParse(txtIPAddress.Text, out address))
			{
				this.DialogResult = DialogResult.OK;
				return;
			}
			MessageBox.Show(Globalization.ResourceManager.Current.GetString("INVALID_IP_ADDRESS"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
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
			this.lblProtocol = new LogAnalyzer.Controls.LocalizedLabel();
			this.cmbProtocol = new System.Windows.Forms.ComboBox();
			this.lblIPAddress = new LogAnalyzer.Controls.LocalizedLabel();
			this.txtIPAddress = new System.Windows.Forms.TextBox();
			this.lblPortNumber = new LogAnalyzer.Controls.LocalizedLabel();
			this.nupPortNumber = new System.Windows.Forms.NumericUpDown();
			this.lblDataEncoding = new LogAnalyzer.Controls.LocalizedLabel();
			this.cmbDataEncoding = new System.Windows.Forms.ComboBox();
			this.btnCancel = new LogAnalyzer.Controls.LocalizedButton();
			this.btnOk = new LogAnalyzer.Controls.LocalizedButton();
			((System.ComponentModel.ISupportInitialize)(this.nupPortNumber)).BeginInit();
			this.SuspendLayout();
			// 
			// lblProtocol
			// 
			this.lblProtocol.Arguments = null;
			this.lblProtocol.AutoSize = true;
			this.lblProtocol.Location = new System.Drawing.Point(12, 15);
			this.lblProtocol.Name = "lblProtocol";
			this.lblProtocol.ResourceName = "PROTOCOL";
			this.lblProtocol.Size = new System.Drawing.Size(46, 13);
			this.lblProtocol.TabIndex = 0;
			this.lblProtocol.Text = "";
			// 
			// cmbProtocol
			// 
			this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProtocol.FormattingEnabled = true;
			this.cmbProtocol.Location = new System.Drawing.Point(120, 12);
			this.cmbProtocol.Name = "cmbProtocol";
			this.cmbProtocol.Size = new System.Drawing.Size(120, 21);
			this.cmbProtocol.TabIndex = 1;
			// 
			// lblIPAddress
			// 
			this.lblIPAddress.Arguments = null;
			this.lblIPAddress.AutoSize = true;
			this.lblIPAddress.Location = new System.Drawing.Point(12, 42);
			this.lblIPAddress.Name = "lblIPAddress";
			this.lblIPAddress.ResourceName = "LOCAL_IP";
			this.lblIPAddress.Size = new System.Drawing.Size(46, 13);
			this.lblIPAddress.TabIndex = 2;
			this.lblIPAddress.Text = "";
			// 
			// txtIPAddress
			// 
			this.txtIPAddress.Location = new System.Drawing.Point(120, 39);
			this.txtIPAddress.Name = "txtIPAddress";
			this.txtIPAddress.Size = new System.Drawing.Size(120, 20);
			this.txtIPAddress.TabIndex = 3;
			// 
			// lblPortNumber
			// 
			this.lblPortNumber.Arguments = null;
			this.lblPortNumber.AutoSize = true;
			this.lblPortNumber.Location = new System.Drawing.Point(12, 68);
			this.lblPortNumber.Name = "lblPortNumber";
			this.lblPortNumber.ResourceName = "LOCAL_PORT";
			this.lblPortNumber.Size = new System.Drawing.Size(55, 13);
			this.lblPortNumber.TabIndex = 4;
			this.lblPortNumber.Text = "";
			// 
			// nupPortNumber
			// 
			this.nupPortNumber.Location = new System.Drawing.Point(120, 65);
			this.nupPortNumber.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this.nupPortNumber.Name = "nupPortNumber";
			this.nupPortNumber.Size = new System.Drawing.Size(120, 20);
			this.nupPortNumber.TabIndex = 5;
			this.nupPortNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// lblDataEncoding
			// 
			this.lblDataEncoding.Arguments = null;
			this.lblDataEncoding.AutoSize = true;
			this.lblDataEncoding.Location = new System.Drawing.Point(12, 94);
			this.lblDataEncoding.Name = "lblDataEncoding";
			this.lblDataEncoding.ResourceName = "DATA_ENCODING";
			this.lblDataEncoding.Size = new System.Drawing.Size(77, 13);
			this.lblDataEncoding.TabIndex = 6;
			this.lblDataEncoding.Text = "";
			// 
			// cmbDataEncoding
			// 
			this.cmbDataEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDataEncoding.FormattingEnabled = true;
			this.cmbDataEncoding.Location = new System.Drawing.Point(120, 91);
			this.cmbDataEncoding.Name = "cmbDataEncoding";
			this.cmbDataEncoding.Size = new System.Drawing.Size(120, 21);
			this.cmbDataEncoding.TabIndex = 7;
			// 
			// btnCancel
			// 
			this.btnCancel.Arguments = null;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(84, 127);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ResourceName = "BTN_CANCEL";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.Arguments = null;
			this.btnOk.Location = new System.Drawing.Point(165, 127);
			this.btnOk.Name = "btnOk";
			this.btnOk.ResourceName = "BTN_OK";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 9;
			this.btnOk.Text = "";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// SocketGrabberCfg
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(252, 162);
			this.ControlBox = false;
			this.Controls.Add(this.lblProtocol);
			this.Controls.Add(this.cmbProtocol);
			this.Controls.Add(this.lblIPAddress);
			this.Controls.Add(this.txtIPAddress);
			this.Controls.Add(this.lblPortNumber);
			this.Controls.Add(this.nupPortNumber);
			this.Controls.Add(this.lblDataEncoding);
			this.Controls.Add(this.cmbDataEncoding);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SocketGrabberCfg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Socket grabber configuration";
			((System.ComponentModel.ISupportInitialize)(this.nupPortNumber)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
