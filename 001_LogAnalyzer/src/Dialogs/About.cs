/*
 * Builds a fixed-size About dialog whose title and version line are filled in after the designer
 * layout exists. Its one button is both the accept and the cancel button, so Enter, Escape and a
 * click all close the dialog with OK.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using LogAnalyzer.Controls;

namespace LogAnalyzer.Dialogs
{
	/// <summary>
	/// Modal dialog showing the program's name and the assembly's version.
	/// </summary>
	public class About : Form
	{
		private System.ComponentModel.IContainer components = null;
		private LocalizedLabel lblProduct;
		private LocalizedLabel lblVersion;
		private LocalizedLabel lblVersionValue;
		private LocalizedButton btnOk;

		#region Constructors

		public About()
		{
			InitializeComponent();

			// The title is set after InitializeComponent, which assigns the placeholder "About";
			// in the other order the placeholder would win.
			this.Text = Globalization.ResourceManager.Current.GetString("ABOUT");
			// The running assembly's version goes to the label as Arguments for its VERSION_VALUE
			// resource text, not as Text.
			lblVersionValue.Arguments = new object[] { Assembly.GetExecutingAssembly().GetName().Version };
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
			this.lblProduct = new LogAnalyzer.Controls.LocalizedLabel();
			this.lblVersion = new LogAnalyzer.Controls.LocalizedLabel();
			this.lblVersionValue = new LogAnalyzer.Controls.LocalizedLabel();
			this.btnOk = new LogAnalyzer.Controls.LocalizedButton();
			this.SuspendLayout();
			// 
			// lblProduct
			// 
			this.lblProduct.Arguments = null;
			this.lblProduct.AutoSize = true;
			this.lblProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
			this.lblProduct.Location = new System.Drawing.Point(12, 12);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.ResourceName = null;
			this.lblProduct.Size = new System.Drawing.Size(110, 20);
			this.lblProduct.TabIndex = 0;
			this.lblProduct.Text = "Log Analyzer";
			// 
			// lblVersion
			// 
			this.lblVersion.Arguments = null;
			this.lblVersion.AutoSize = true;
			this.lblVersion.Location = new System.Drawing.Point(13, 44);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.ResourceName = "VERSION";
			this.lblVersion.Size = new System.Drawing.Size(42, 13);
			this.lblVersion.TabIndex = 1;
			this.lblVersion.Text = "";
			// 
			// lblVersionValue
			// 
			this.lblVersionValue.Arguments = null;
			this.lblVersionValue.AutoSize = true;
			this.lblVersionValue.Location = new System.Drawing.Point(100, 44);
			this.lblVersionValue.Name = "lblVersionValue";
			this.lblVersionValue.ResourceName = "VERSION_VALUE";
			this.lblVersionValue.Size = new System.Drawing.Size(40, 13);
			this.lblVersionValue.TabIndex = 2;
			this.lblVersionValue.Text = "";
			// 
			// btnOk
			// 
			this.btnOk.Arguments = null;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(137, 72);
			this.btnOk.Name = "btnOk";
			this.btnOk.ResourceName = "BTN_OK";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// About
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(224, 107);
			this.Controls.Add(this.lblProduct);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblVersionValue);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
