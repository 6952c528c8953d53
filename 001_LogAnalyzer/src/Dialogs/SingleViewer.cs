/*
 * An MDI child window that shows text pushed by a grabber. Filtered strings are appended to the
 * main viewer, and for each unfiltered string the bottom strip shows only its last line. Grabber
 * events may arrive off the UI thread, so each handler re-posts itself there. Window bounds are
 * tracked in _location/_size while the window is in Normal state, and they are written to and read
 * from XML. LoadConfig has to run before Load for the restored bounds to be applied, and Load is
 * where the grabber is started.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using LogAnalyzer.Controls;
using LogAnalyzer.Grabbers;

namespace LogAnalyzer.Dialogs
{
    public class SingleViewer : Form
    {
        private IContainer components;
        private Viewer viewerMain;
        private Panel panLastLine;
        private Viewer viewerLastLine;
        /// <summary>
        /// Owned by this form: it is disposed on closing, and LoadConfig disposes it when replacing
        /// it.
        /// </summary>
        private GrabberBase _grabber;
        private FormWindowState _windowState;
        /// <summary>
        /// Set at the end of Load. Until then Move and Resize leave _location and _size alone, so
        /// intermediate events cannot overwrite the bounds that Load is applying.
        /// </summary>
        private bool _loadCompleted;
        /// <summary>
        /// Set only by LoadConfig. It tells Load to apply _location, _size and _windowState instead
        /// of adopting the form's default bounds.
        /// </summary>
        private bool _initPositionSpecified;

        #region class-specific

        /// <summary>
        /// Last bounds seen in Normal state. SaveConfig writes these rather than the current
        /// bounds, so a maximized or minimized window still saves a restorable position.
        /// </summary>
        private Point _location = Point.Empty;
        private Size _size = Size.Empty;

        public SingleViewer(GrabberBase grabber, Form mdiParent)
        {
            InitializeComponent();
            viewerMain.SetContainer(this);
            MdiParent = mdiParent;
            _grabber = grabber;
            // Only subscribes the handlers here; the grabber itself is started in Load.
            this.InitGrabber();
        }

        private void InitGrabber()
        {
            if (_grabber != null)
            {
                _grabber.NewStringIncoming += new NewStringIncomingHandler(_grabber_NewStringIncoming);
                _grabber.NewStringIncomingUnfiltered += new NewStringIncomingHandler(_grabber_NewStringIncomingUnfiltered);
                _grabber.ClearViewer += new ClearViewerHandler(_grabber_ClearViewer);
            }
        }

        public void UpdateTitle()
        {
            if (_grabber == null)
            {
                this.Text = "No grabber bound";
                return;
            }
            this.Text = _grabber.TextForViewer;
        }

        void _grabber_NewStringIncoming(object sender, NewStringIncomingEventArgs e)
        {
            if (this.InvokeRequired)
            {
                // Re-posts the same call to the UI thread without waiting, since the viewer may
                // only be touched there.
                BeginInvoke(new NewStringIncomingHandler(_grabber_NewStringIncoming), new object[] { sender, e });
                return;
            }

            viewerMain.AppendText(e.IncomingString);
        }

        void _grabber_NewStringIncomingUnfiltered(object sender, NewStringIncomingEventArgs e)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new NewStringIncomingHandler(_grabber_NewStringIncomingUnfiltered), new object[] { sender, e });
                return;
            }
            this.SetNewLastLine(e.IncomingString);
        }

        void _grabber_ClearViewer()
        {
            if (this.InvokeRequired)
            {
                // Unlike the other handlers this uses Invoke, so the raising thread waits until
                // the viewer has been cleared.
                this.Invoke(new ClearViewerHandler(_grabber_ClearViewer));
                return;
            }
            this.viewerMain.Clear();
        }

        private delegate void SetNewLastLineHandler(string s);
        private void SetNewLastLine(string s)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new SetNewLastLineHandler(SetNewLastLine), new object[] { s });
                return;
            }

            // Converts \r\n to \n and strips leading and trailing newlines, then prefixes one \n
            // so LastIndexOf always finds one. Example: "a\r\nb\r\n" becomes "\na\nb"; the last \n
            // is at index 2, so "b" is shown. Empty or newline-only input leaves just "\n" (length
            // 1), and the strip keeps its previous text.
            string incomingStringMod = "\n" + s.Replace("\r\n", "\n").Trim('\n');

            if (incomingStringMod.Length > 1)
            {
                this.viewerLastLine.Text = incomingStringMod.Substring(incomingStringMod.LastIndexOf('\n') + 1);
            }
        }

        private void SingleViewer_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the form disposes the grabber it was given, if any.
            if (_grabber != null)
                _grabber.Dispose();
        }

        public GrabberBase InnerGrabber
        {
            get { return _grabber; }
        }

        public ContextMenuStrip DropDownMenu
        {
            get { return viewerMain.DropDownMenu; }
        }

        public bool LastLineVisible
        {
            get { return panLastLine.Visible; }
            set { panLastLine.Visible = value; }
        }

        #endregion

        #region serialization

        /// <summary>
        /// Writes the bounds as attributes t, l, w, h and the window state as ws. It then nests
        /// grabber and viewer elements, each filled in by its owner; LoadConfig reads back the same
        /// names. Relies on a bound grabber.
        /// </summary>
        public void SaveConfig(XmlNode nodeSingleViewer)
        {
            XmlDocument doc = nodeSingleViewer.OwnerDocument;
            string top = _location.Y.ToString();
            string left = _location.X.ToString();
            string width = _size.Width.ToString();
            string height = _size.Height.ToString();

            nodeSingleViewer.Attributes.Append(doc.CreateAttribute("t")).Value = top;
            nodeSingleViewer.Attributes.Append(doc.CreateAttribute("l")).Value = left;
            nodeSingleViewer.Attributes.Append(doc.CreateAttribute("w")).Value = width;
            nodeSingleViewer.Attributes.Append(doc.CreateAttribute("h")).Value = height;
            nodeSingleViewer.Attributes.Append(doc.CreateAttribute("ws")).Value = this.WindowState.ToString();
            XmlNode nodeGrabber = doc.CreateElement("grabber");
            nodeSingleViewer.AppendChild(nodeGrabber);
            _grabber.SaveConfig(nodeGrabber);
            
            XmlNode nodeViewer = doc.CreateElement("viewer");
            nodeSingleViewer.AppendChild(nodeViewer);
            viewerMain.SaveConfig(nodeViewer);
        }

        public void LoadConfig(XmlNode nodeSingleViewer)
        {
            string top = nodeSingleViewer.Attributes["t"].Value;
            string left = nodeSingleViewer.Attributes["l"].Value;
            string width = nodeSingleViewer.Attributes["w"].Value;
            string height = nodeSingleViewer.Attributes["h"].Value;
            string windowState = nodeSingleViewer.Attributes["ws"].Value;
            this._location = new Point(int.Parse(left), int.Parse(top));
            this._size = new Size(int.Parse(width), int.Parse(height));
            this._windowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), windowState);
            this._initPositionSpecified = true;

            XmlNode nodeGrabber = nodeSingleViewer.SelectSingleNode("grabber");
            XmlNode nodeViewer = nodeSingleViewer.SelectSingleNode("viewer");
            viewerMain.LoadConfig(nodeViewer);
            // The grabber class is rebuilt by reflection from the name in the type attribute, so
            // it needs a public parameterless constructor. The previous grabber is disposed before
            // the new one is created.
            Type grabberType = Type.GetType(nodeGrabber.Attributes["type"].Value);
            if (_grabber != null)
            {
                _grabber.Dispose();
                _grabber = null;
            }
            _grabber = (GrabberBase)Activator.CreateInstance(grabberType);
            _grabber.LoadConfig(nodeGrabber);

            // Hooks the new grabber's events; Load starts it later.
            this.InitGrabber();
        }
        #endregion

        private void SingleViewer_Load(object sender, EventArgs e)
        {
            if (_initPositionSpecified)
            {
                // Location is set before Size, and each raises Move or Resize, which
                // _loadCompleted still ignores at this point.
                Location = _location;
                Size = _size;
                WindowState = _windowState;
            }
            else
            {
                _location = Location;
                _size = Size;
            }
            if (_grabber != null)
            {
                try
                {
                    // A failing start is reported in a message box and the form stays open, with
                    // its title not updated.
                    _grabber.StartGrab();

                    UpdateTitle();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception starting grabber for viewer!\r\n\r\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            _loadCompleted = true;
        }

        private void SingleViewer_Resize(object sender, EventArgs e)
        {
            if (!_loadCompleted)
            {
                return;
            }
            // Only Normal-state bounds are kept, so maximizing does not replace the restorable
            // size.
            if (this.WindowState == FormWindowState.Normal)
            {
                _location = Location;
                _size = Size;
            }
        }

        private void SingleViewer_Move(object sender, EventArgs e)
        {
            if (!_loadCompleted)
            {
                return;
            }
            if (this.WindowState == FormWindowState.Normal)
            {
                _location = Location;
                _size = Size;
            }
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SingleViewer));
            this.panLastLine = new System.Windows.Forms.Panel();
            this.viewerMain = new LogAnalyzer.Controls.Viewer();
            this.viewerLastLine = new LogAnalyzer.Controls.Viewer();
            this.panLastLine.SuspendLayout();
            this.SuspendLayout();
            // 
            // panLastLine
            // 
            this.panLastLine.BackColor = System.Drawing.Color.Black;
            this.panLastLine.Controls.Add(this.viewerLastLine);
            this.panLastLine.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panLastLine.Location = new System.Drawing.Point(0, 218);
            this.panLastLine.Name = "panLastLine";
            this.panLastLine.Size = new System.Drawing.Size(720, 22);
            this.panLastLine.TabIndex = 1;
            // 
            // viewerMain
            // 
            this.viewerMain.DefaultBackColor = System.Drawing.Color.Black;
            this.viewerMain.DefaultFontStyle = System.Drawing.FontStyle.Regular;
            this.viewerMain.DefaultForeColor = System.Drawing.Color.LightGray;
            this.viewerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.viewerMain.Follow = true;
            this.viewerMain.Location = new System.Drawing.Point(0, 0);
            this.viewerMain.MaxVisibleLinesNumber = 1000;
            this.viewerMain.Name = "viewerMain";
            this.viewerMain.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Both;
            this.viewerMain.Size = new System.Drawing.Size(720, 218);
            this.viewerMain.TabIndex = 0;
            // 
            // viewerLastLine
            // 
            this.viewerLastLine.DefaultBackColor = System.Drawing.Color.Black;
            this.viewerLastLine.DefaultFontStyle = System.Drawing.FontStyle.Regular;
            this.viewerLastLine.DefaultForeColor = System.Drawing.Color.LightGray;
            this.viewerLastLine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.viewerLastLine.Follow = true;
            this.viewerLastLine.Location = new System.Drawing.Point(0, 0);
            this.viewerLastLine.MaxVisibleLinesNumber = 1000;
            this.viewerLastLine.Name = "viewerLastLine";
            this.viewerLastLine.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.viewerLastLine.Size = new System.Drawing.Size(720, 22);
            this.viewerLastLine.TabIndex = 0;
            // 
            // SingleViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(720, 240);
            this.Controls.Add(this.viewerMain);
            this.Controls.Add(this.panLastLine);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SingleViewer";
            this.ShowInTaskbar = false;
            this.Text = "Viewer";
            this.Load += new System.EventHandler(this.SingleViewer_Load);
            this.Move += new System.EventHandler(this.SingleViewer_Move);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SingleViewer_FormClosing);
            this.Resize += new System.EventHandler(this.SingleViewer_Resize);
            this.panLastLine.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
