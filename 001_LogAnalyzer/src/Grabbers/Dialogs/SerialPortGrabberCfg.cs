/*
 * Fills the port list from the ports the system reports, and the parity, stop-bit and encoding
 * lists from enum names. It then exposes each control as a typed property. A caller sets the
 * properties before showing the dialog and reads them back after OK. The enum getters convert the
 * selected item's name, so they need an item selected first: before any setter runs, SelectedItem
 * is null and the getter throws. OK and Cancel only set DialogResult; no value is checked, so an
 * empty port name or a baud rate of 0 reaches the caller.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using LogAnalyzer.Controls;

namespace LogAnalyzer.Grabbers.Dialogs
{
	/// <summary>
	/// Modal dialog for a serial port grabber's settings. The port can be picked from the ports
	/// the system reports or typed.
	/// </summary>
	public class SerialPortGrabberCfg : Form
	{
		private System.ComponentModel.IContainer components = null;
		private LocalizedLabel lblPortName;
		private ComboBox cmbPortName;
		private LocalizedLabel lblPortBaudRate;
		private ComboBox cmbPortBaudRate;
		private LocalizedLabel lblParity;
		private ComboBox cmbParity;
		private LocalizedLabel lblStopBits;
		private ComboBox cmbStopBits;
		private LocalizedLabel lblDataBits;
		private NumericUpDown nupDataBits;
		private LocalizedLabel lblEncoding;
		private ComboBox cmbEncoding;
		private CheckBox chkDTREnabled;
		private CheckBox chkRTSEnabled;
		private LocalizedButton btnCancel;
		private LocalizedButton btnOk;

		#region Constructors

		public SerialPortGrabberCfg()
		{
			InitializeComponent();
			// The list is read once, at construction. A port that appears later can still be used,
			// because this combo box is DropDown and accepts typed text.
			cmbPortName.Items.AddRange(SerialPort.GetPortNames());
			// Items are added in Enum.GetNames order, so the setters can select a value by its
			// name.
			foreach (string s in Enum.GetNames(typeof(Parity)))
			{
				cmbParity.Items.Add(s);
			}
			foreach (string s in Enum.GetNames(typeof(StopBits)))
			{
				cmbStopBits.Items.Add(s);
			}
			foreach (string s in Enum.GetNames(typeof(DataEncoding)))
			{
				cmbEncoding.Items.Add(s);
			}

			this.Text = Globalization.ResourceManager.Current.GetString("SERIAL_PORT_GRABBER_CONFIGURATION");
			chkDTREnabled.Text = Globalization.ResourceManager.Current.GetString("DTR_ENABLED");
			chkRTSEnabled.Text = Globalization.ResourceManager.Current.GetString("RTS_ENABLED");
		}
		#endregion

		#region Properties

		public string PortName
		{
			get { return cmbPortName.Text; }
			set { cmbPortName.Text = value; }
		}

		public int PortBaudRate
		{
			// Text that is not a number gives 0.
			get
			{
				int baudRate;
				// For example "19200" gives 19200. The combo box also accepts free text, so any
				// typed number passes through, not only the listed rates.
				int.TryParse(cmbPortBaudRate.Text, out baudRate);
				return baudRate;
			}
			// A grabber with no rate yet (0) keeps the 9600 shown at first.
			set
			{
				if (value > 0)
					cmbPortBaudRate.Text = value.ToString();
			}
		}

		public Parity Parity
		{
			get { return (Parity)Enum.Parse(typeof(Parity), cmbParity.SelectedItem.ToString()); }
			// value.ToString gives the enum name, e.g. Parity.Even gives "Even", which matches the
			// item the constructor added.
			set { cmbParity.SelectedItem = value.ToString(); }
		}

		public StopBits StopBits
		{
			get { return (StopBits)Enum.Parse(typeof(StopBits), cmbStopBits.SelectedItem.ToString()); }
			set { cmbStopBits.SelectedItem = value.ToString(); }
		}

		public int DataBits
		{
			get { return (int)nupDataBits.Value; }
			// The control's range is 5 to 8. Setting a value outside it, such as 0 from a grabber
			// with no setting yet, throws ArgumentOutOfRangeException instead of clamping.
			set { nupDataBits.Value = value; }
		}

		public bool DTREnabled
		{
			get { return chkDTREnabled.Checked; }
			set { chkDTREnabled.Checked = value; }
		}

		public bool RTSEnabled
		{
			get { return chkRTSEnabled.Checked; }
			set { chkRTSEnabled.Checked = value; }
		}

		public DataEncoding Encoding
		{
			get { return (DataEncoding)Enum.Parse(typeof(DataEncoding), cmbEncoding.SelectedItem.ToString()); }
			set { cmbEncoding.SelectedItem = value.ToString(); }
		}
		#endregion

		#region Button press handlers

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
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
			this.lblPortName = new LogAnalyzer.Controls.LocalizedLabel();
			this.cmbPortName = new System.Windows.Forms.ComboBox();
			this.lblPortBaudRate = new LogAnalyzer.Controls.LocalizedLabel();
			this.cmbPortBaudRate = new System.Windows.Forms.ComboBox();
			this.lblParity = new LogAnalyzer.Controls.LocalizedLabel();
			this.cmbParity = new System.Windows.Forms.ComboBox();
			this.lblStopBits = new LogAnalyzer.Controls.LocalizedLabel();
			this.cmbStopBits = new System.Windows.Forms.ComboBox();
			this.lblDataBits = new LogAnalyzer.Controls.LocalizedLabel();
			this.nupDataBits = new System.Windows.Forms.NumericUpDown();
			this.lblEncoding = new LogAnalyzer.Controls.LocalizedLabel();
			this.cmbEncoding = new System.Windows.Forms.ComboBox();
			this.chkDTREnabled = new System.Windows.Forms.CheckBox();
			this.chkRTSEnabled = new System.Windows.Forms.CheckBox();
			this.btnCancel = new LogAnalyzer.Controls.LocalizedButton();
			this.btnOk = new LogAnalyzer.Controls.LocalizedButton();
			((System.ComponentModel.ISupportInitialize)(this.nupDataBits)).BeginInit();
			this.SuspendLayout();
			// 
			// lblPortName
			// 
			this.lblPortName.Arguments = null;
			this.lblPortName.AutoSize = true;
			this.lblPortName.Location = new System.Drawing.Point(12, 15);
			this.lblPortName.Name = "lblPortName";
			this.lblPortName.ResourceName = "SERIAL_PORT";
			this.lblPortName.Size = new System.Drawing.Size(60, 13);
			this.lblPortName.TabIndex = 0;
			this.lblPortName.Text = "";
			// 
			// cmbPortName
			// 
			this.cmbPortName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.cmbPortName.FormattingEnabled = true;
			this.cmbPortName.Location = new System.Drawing.Point(120, 12);
			this.cmbPortName.Name = "cmbPortName";
			this.cmbPortName.Size = new System.Drawing.Size(120, 21);
			this.cmbPortName.TabIndex = 1;
			// 
			// lblPortBaudRate
			// 
			this.lblPortBaudRate.Arguments = null;
			this.lblPortBaudRate.AutoSize = true;
			this.lblPortBaudRate.Location = new System.Drawing.Point(12, 42);
			this.lblPortBaudRate.Name = "lblPortBaudRate";
			this.lblPortBaudRate.ResourceName = "BAUD_RATE";
			this.lblPortBaudRate.Size = new System.Drawing.Size(60, 13);
			this.lblPortBaudRate.TabIndex = 2;
			this.lblPortBaudRate.Text = "";
			// 
			// cmbPortBaudRate
			// 
			this.cmbPortBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.cmbPortBaudRate.FormattingEnabled = true;
			this.cmbPortBaudRate.Items.AddRange(new object[] {
            "300",
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
			this.cmbPortBaudRate.Text = "9600";
			this.cmbPortBaudRate.Location = new System.Drawing.Point(120, 39);
			this.cmbPortBaudRate.Name = "cmbPortBaudRate";
			this.cmbPortBaudRate.Size = new System.Drawing.Size(120, 21);
			this.cmbPortBaudRate.TabIndex = 3;
			// 
			// lblParity
			// 
			this.lblParity.Arguments = null;
			this.lblParity.AutoSize = true;
			this.lblParity.Location = new System.Drawing.Point(12, 69);
			this.lblParity.Name = "lblParity";
			this.lblParity.ResourceName = "PARITY";
			this.lblParity.Size = new System.Drawing.Size(60, 13);
			this.lblParity.TabIndex = 4;
			this.lblParity.Text = "";
			// 
			// cmbParity
			// 
			this.cmbParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbParity.FormattingEnabled = true;
			this.cmbParity.Location = new System.Drawing.Point(120, 66);
			this.cmbParity.Name = "cmbParity";
			this.cmbParity.Size = new System.Drawing.Size(120, 21);
			this.cmbParity.TabIndex = 5;
			// 
			// lblStopBits
			// 
			this.lblStopBits.Arguments = null;
			this.lblStopBits.AutoSize = true;
			this.lblStopBits.Location = new System.Drawing.Point(12, 96);
			this.lblStopBits.Name = "lblStopBits";
			this.lblStopBits.ResourceName = "STOP_BITS";
			this.lblStopBits.Size = new System.Drawing.Size(60, 13);
			this.lblStopBits.TabIndex = 6;
			this.lblStopBits.Text = "";
			// 
			// cmbStopBits
			// 
			this.cmbStopBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbStopBits.FormattingEnabled = true;
			this.cmbStopBits.Location = new System.Drawing.Point(120, 93);
			this.cmbStopBits.Name = "cmbStopBits";
			this.cmbStopBits.Size = new System.Drawing.Size(120, 21);
			this.cmbStopBits.TabIndex = 7;
			// 
			// lblDataBits
			// 
			this.lblDataBits.Arguments = null;
			this.lblDataBits.AutoSize = true;
			this.lblDataBits.Location = new System.Drawing.Point(12, 123);
			this.lblDataBits.Name = "lblDataBits";
			this.lblDataBits.ResourceName = "DATA_BITS";
			this.lblDataBits.Size = new System.Drawing.Size(60, 13);
			this.lblDataBits.TabIndex = 8;
			this.lblDataBits.Text = "";
			// 
			// nupDataBits
			// 
			this.nupDataBits.Location = new System.Drawing.Point(120, 120);
			this.nupDataBits.Maximum = new decimal(new int[] {
            8,
            0,
            0,
            0});
			this.nupDataBits.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.nupDataBits.Name = "nupDataBits";
			this.nupDataBits.Size = new System.Drawing.Size(120, 20);
			this.nupDataBits.TabIndex = 9;
			this.nupDataBits.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// lblEncoding
			// 
			this.lblEncoding.Arguments = null;
			this.lblEncoding.AutoSize = true;
			this.lblEncoding.Location = new System.Drawing.Point(12, 150);
			this.lblEncoding.Name = "lblEncoding";
			this.lblEncoding.ResourceName = "DATA_ENCODING";
			this.lblEncoding.Size = new System.Drawing.Size(60, 13);
			this.lblEncoding.TabIndex = 10;
			this.lblEncoding.Text = "";
			// 
			// cmbEncoding
			// 
			this.cmbEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEncoding.FormattingEnabled = true;
			this.cmbEncoding.Location = new System.Drawing.Point(120, 147);
			this.cmbEncoding.Name = "cmbEncoding";
			this.cmbEncoding.Size = new System.Drawing.Size(120, 21);
			this.cmbEncoding.TabIndex = 11;
			// 
			// chkDTREnabled
			// 
			this.chkDTREnabled.AutoSize = true;
			this.chkDTREnabled.Location = new System.Drawing.Point(12, 177);
			this.chkDTREnabled.Name = "chkDTREnabled";
			this.chkDTREnabled.Size = new System.Drawing.Size(90, 17);
			this.chkDTREnabled.TabIndex = 12;
			this.chkDTREnabled.Text = "DTR Enabled";
			this.chkDTREnabled.UseVisualStyleBackColor = true;
			// 
			// chkRTSEnabled
			// 
			this.chkRTSEnabled.AutoSize = true;
			this.chkRTSEnabled.Location = new System.Drawing.Point(120, 177);
			this.chkRTSEnabled.Name = "chkRTSEnabled";
			this.chkRTSEnabled.Size = new System.Drawing.Size(90, 17);
			this.chkRTSEnabled.TabIndex = 13;
			this.chkRTSEnabled.Text = "RTS Enabled";
			this.chkRTSEnabled.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.Arguments = null;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(84, 207);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ResourceName = "BTN_CANCEL";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 14;
			this.btnCancel.Text = "";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.Arguments = null;
			this.btnOk.Location = new System.Drawing.Point(165, 207);
			this.btnOk.Name = "btnOk";
			this.btnOk.ResourceName = "BTN_OK";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 15;
			this.btnOk.Text = "";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// SerialPortGrabberCfg
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(252, 242);
			this.ControlBox = false;
			this.Controls.Add(this.lblPortName);
			this.Controls.Add(this.cmbPortName);
			this.Controls.Add(this.lblPortBaudRate);
			this.Controls.Add(this.cmbPortBaudRate);
			this.Controls.Add(this.lblParity);
			this.Controls.Add(this.cmbParity);
			this.Controls.Add(this.lblStopBits);
			this.Controls.Add(this.cmbStopBits);
			this.Controls.Add(this.lblDataBits);
			this.Controls.Add(this.nupDataBits);
			this.Controls.Add(this.lblEncoding);
			this.Controls.Add(this.cmbEncoding);
			this.Controls.Add(this.chkDTREnabled);
			this.Controls.Add(this.chkRTSEnabled);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SerialPortGrabberCfg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Serial port grabber configuration";
			((System.ComponentModel.ISupportInitialize)(this.nupDataBits)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
