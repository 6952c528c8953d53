using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using LogAnalyzer.Dialogs;
using LogAnalyzer.Grabbers;
using LogAnalyzer.Globalization;

namespace LogAnalyzer.Controls
{
    /// <summary>
    /// This class is a wrapper for a RichTextBox.
    /// It is designed to show all the log lines.
    /// </summary>
    public class Viewer : Control
    {
        private ViewerRichTextBox _rtb;
        private int _maxVisibleLinesNumber = 1000;
        private bool _follow = true;
        private bool _viewLastLine = true;
        /// <summary>
        /// stores the current unfinished text line
        /// </summary>
        private string _buffer = "";
        /// <summary>
        /// used by the viewer to filter shown log lines
        /// </summary>
        private List<DisplayFilter> _displayFilters;
        private object _syncAppendingText = new object();
        private ContextMenuStrip contextMenu = new ContextMenuStrip();
        private LocalizedToolStripMenuItem toolSaveCurrentLog = new LocalizedToolStripMenuItem();
        private LocalizedToolStripMenuItem toolCopyToClipboard = new LocalizedToolStripMenuItem();
        private LocalizedToolStripMenuItem toolClearAll = new LocalizedToolStripMenuItem();
        private LocalizedToolStripMenuItem toolClearBeforeLine = new LocalizedToolStripMenuItem();
        private LocalizedToolStripMenuItem toolViewLastLine = new LocalizedToolStripMenuItem();
        private LocalizedToolStripMenuItem toolGrabberFilters = new LocalizedToolStripMenuItem();
        private LocalizedToolStripMenuItem toolDisplayFilters = new LocalizedToolStripMenuItem();
        private LocalizedToolStripMenuItem toolFollow = new LocalizedToolStripMenuItem();
        private LocalizedToolStripMenuItem toolConfGrabber = new LocalizedToolStripMenuItem();
        /// <summary>
        /// This delegate is used by the thread that handles the UI.
        /// </summary>
        /// <param name="s">Text to append to the widget.</param>
        /// <param name="resetStyleBefore">Whether the style is reset before the filters apply.</param>
        public delegate void AppendTextHandler(string s, bool resetStyleBefore);
        private SingleViewer _viewerContainer;
        private bool _disposing;

        public Viewer()
        {
            _rtb = new ViewerRichTextBox();
            this.Controls.Add(_rtb);
            _displayFilters = new List<DisplayFilter>();
        }

        public void SetContainer(SingleViewer container)
        {
            _viewerContainer = container;
            InitializeContextMenu();
        }

        private void InitializeContextMenu()
        {
            contextMenu.Opening += new System.ComponentModel.CancelEventHandler(contextMenu_Opening);

            toolSaveCurrentLog.ResourceName = "MENU_SAVE_LOG";
            toolCopyToClipboard.ResourceName = "MENU_COPY_TO_CLIP";
            toolClearAll.ResourceName = "MENU_CLEAR_ALL";
            toolClearBeforeLine.ResourceName = "MENU_CLEAR_BEFORE_LINE";
            toolViewLastLine.ResourceName = "MENU_VIEW_LAST_LINE";
            toolGrabberFilters.ResourceName = "MENU_MANAGE_GRABBER_FILTERS";
            toolDisplayFilters.ResourceName = "MENU_MANAGE_DISPLAY_FILTERS";
            toolFollow.ResourceName = "MENU_FOLLOW";
            toolConfGrabber.ResourceName = "MENU_CONFIGURE_GRABBER";

            _rtb.ContextMenuStrip = contextMenu;

            contextMenu.Items.Add(toolSaveCurrentLog);
            contextMenu.Items.Add(toolCopyToClipboard);
            contextMenu.Items.Add("-");
            contextMenu.Items.Add(toolClearAll);
            contextMenu.Items.Add(toolClearBeforeLine);
            contextMenu.Items.Add("-");
            contextMenu.Items.Add(toolConfGrabber);
            contextMenu.Items.Add("-");
            contextMenu.Items.Add(toolGrabberFilters);
            contextMenu.Items.Add(toolDisplayFilters);
            contextMenu.Items.Add("-");
            contextMenu.Items.Add(toolViewLastLine);
            contextMenu.Items.Add(toolFollow);

            toolViewLastLine.CheckState = System.Windows.Forms.CheckState.Checked;
            toolFollow.CheckState = System.Windows.Forms.CheckState.Checked;

            toolSaveCurrentLog.Click += new System.EventHandler(toolSaveCurrentLog_Click);
            toolCopyToClipboard.Click += new System.EventHandler(toolCopyToClipboard_Click);
            toolClearAll.Click += new System.EventHandler(toolClear_Click);
            toolClearBeforeLine.Click += new System.EventHandler(toolClearToHere_Click);
            toolViewLastLine.Click += new System.EventHandler(toolViewLastLine_Click);
            toolGrabberFilters.Click += new System.EventHandler(toolGrabberFilters_Click);
            toolDisplayFilters.Click += new System.EventHandler(toolDisplayFilters_Click);
            toolFollow.Click += new System.EventHandler(toolFollow_Click);
            toolConfGrabber.Click += new System.EventHandler(toolConfGrabber_Click);
        }

        void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // "Clear before line" is only enabled when the right-clicked line is not the first
            // line, because there is nothing above the first line to remove.
            toolClearBeforeLine.Enabled = _rtb.LastRightClickedLineFirstCharIndex > 0;
        }

        #region Properties

        /// <summary>
        /// Gets and sets the font to use by the viewer.
        /// </summary>
        public new Font Font
        {
            get { return _rtb.Font; }
            set { _rtb.Font = value; }
        }

        /// <summary>
        /// Gets and shets the default font style to use in the viewer.
        /// </summary>
        public FontStyle DefaultFontStyle
        {
            get { return _rtb.Font.Style; }
            set { _rtb.Font = new Font(_rtb.Font, value); }
        }

        /// <summary>
        /// Gets and sets the default foreground color to use in the viewer.
        /// </summary>
        public Color DefaultForeColor
        {
            get { return _rtb.ForeColor; }
            set { _rtb.ForeColor = value; }
        }

        /// <summary>
        /// Gets and sets the default background color to use in the viewer.
        /// </summary>
        public Color DefaultBackColor
        {
            get { return _rtb.BackColor; }
            set { _rtb.BackColor = value; }
        }

        /// <summary>
        /// Gets and sets the content of the viewer.
        /// </summary>
        public new string Text
        {
            get { return _rtb.Text; }
            set { _rtb.Text = value; }
        }

        /// <summary>
        /// Gets and sets the scrollbars to use with the viewer.
        /// </summary>
        public RichTextBoxScrollBars ScrollBars
        {
            get { return _rtb.ScrollBars; }
            set { _rtb.ScrollBars = value; }
        }

        /// <summary>
        /// Gets and sets wether the viewer should autoscroll or not.
        /// </summary>
        public bool Follow
        {
            get { return _follow; }
            set { 
                _follow = value;
                _rtb.FollowMode = _follow;
                if (_follow)
                {
                    toolFollow.CheckState = System.Windows.Forms.CheckState.Checked;
                    // Turning follow on moves the caret to the end straight away instead of
                    // waiting for the next append.
                    _rtb.Select(this._rtb.Text.Length, 0);
                    _rtb.ScrollToCaret();
                }
                else
                    toolFollow.CheckState = System.Windows.Forms.CheckState.Unchecked;
            }
        }

        /// <summary>
        /// gets the list of display filters used by the viewer.
        /// </summary>
        public List<DisplayFilter> DisplayFilters
        {
            get { return _displayFilters; }
        }

        /// <summary>
        /// gets the viewer's drop down menu.
        /// </summary>
        public ContextMenuStrip DropDownMenu
        {
            get { return contextMenu; }
        }

        /// <summary>
        /// gets and sets the max number of lines visible as a time.
        /// </summary>
        public int MaxVisibleLinesNumber
        {
            get { return _maxVisibleLinesNumber; }
            set { _maxVisibleLinesNumber = value; }
        }
        #endregion

        /// <summary>
        /// Clears the whole viewer's content.
        /// </summary>
        public void Clear()
        {
            _rtb.Text = "";
        }

        /// <summary>
        /// Adds text to the end of the viewer's content.
        /// </summary>
        /// <param name="s">Text to append to the viewer's content.</param>
        public void AppendText(string s)
        {
            AppendText(s, false);
        }

        /// <summary>
        /// Adds text to the end of the viewer's content.
        /// </summary>
        /// <param name="s">Text to append to the viewer's content.</param>
        /// <param name="resetStyleBefore">indicates wether the viewer should reset its content's style before applying filters or not.</param>
        public void AppendText(string s, bool resetStyleBefore)
        {
            if (_disposing)
                return;
            if (String.IsNullOrEmpty(s))
                return;
            if (this.InvokeRequired)
            {
                // Text from a grabber thread is marshalled to the UI thread with both arguments.
                this.BeginInvoke(new AppendTextHandler(AppendText), new object[] { s, resetStyleBefore });
                return;
            }

            lock (_syncAppendingText)
            {
                // Incoming text may end mid-line, so it is kept in the buffer and only complete
                // lines are shown. Mixed endings are normalised to "\n" before searching for the
                // last line break.
                _buffer += s;
                _buffer = _buffer.Replace("\r\n", "\n");
                int lastIndex = _buffer.LastIndexOf('\n');
                // No line break yet means nothing is complete; the text stays buffered until a
                // later call brings the newline.
                if (lastIndex < 0)
                    return;
                // Everything before the last "\n" is complete. For example a buffer of "a\nb\nc"
                // gives "a\nb" here and keeps "c" for later.
                string completeText = _buffer.Substring(0, lastIndex);
                string[] rows = completeText.Split('\n');
                string newText = "";
                for (int i = 0; i < rows.Length; i++)
                {
                    // Each complete row is written back with "\r\n" so every appended line ends
                    // with a line break.
                    newText = newText + rows[i] + "\r\n";
                }
                // The selection is read before appending because RemoveOldLines may cut text from
                // the front, which shifts every index down.
                int oldStart = _rtb.SelectionStart;
                int oldLength = _rtb.SelectionLength;

                this.AppendTextAndStylize(newText, resetStyleBefore);
                // Only the text after the last line break stays buffered; when the break is the
                // final character the buffer is emptied.
                if (lastIndex < _buffer.Length - 1)
                    _buffer = _buffer.Substring(lastIndex+1);
                else
                    _buffer = "";

                int removedText = RemoveOldLines();

                if (_follow)
                {
                    _rtb.Select(this._rtb.Text.Length, 0);
                    _rtb.ScrollToCaret();
                }
                else
                {
                    // Without follow mode the user's selection is moved back by the number of
                    // removed characters. For example a selection at 500 with 120 characters
                    // removed moves to 380. If its start was inside the removed text, the
                    // selection is dropped.
                    int newStart = oldStart - removedText;
                    if (newStart < 0)
                        _rtb.DeselectAll();
                    else
                        _rtb.Select(oldStart - removedText, oldLength);
                }
            }
        }

        #region Config

        /// <summary>
        /// Saves the viewer configuration to the XmlNode in parameter.
        /// </summary>
        /// <param name="nodeViewer">The node to fill with new children to save data.</param>
        public void SaveConfig(XmlNode nodeViewer)
        {
            XmlDocument doc = nodeViewer.OwnerDocument;
            //attributes
            nodeViewer.Attributes.Append(doc.CreateAttribute("follow"));
            nodeViewer.Attributes["follow"].Value = this._follow.ToString();
            nodeViewer.Attributes.Append(doc.CreateAttribute("viewLastLine"));
            nodeViewer.Attributes["viewLastLine"].Value = this._viewLastLine.ToString();
            //filters
            XmlNode nodeFilters = doc.CreateElement("filters");
            nodeViewer.AppendChild(nodeFilters);
            XmlNode nodeFilter;
            foreach (DisplayFilter displayFilter in _displayFilters)
            {
                nodeFilter = doc.CreateElement("filter");
                displayFilter.SaveConfig(nodeFilter);
                nodeFilters.AppendChild(nodeFilter);
            }
        }

        /// <summary>
        /// Loads the configuration from an XmlNode.
        /// </summary>
        /// <param name="nodeViewer">The node containig the config to set.</param>
        public void LoadConfig(XmlNode nodeViewer)
        {
            // The setter is used so the menu check mark and the follow mode of the box are updated
            // too. A missing attribute or a value that is not a valid boolean throws.
            this.Follow = bool.Parse(nodeViewer.Attributes["follow"].Value);
            this._viewLastLine = bool.Parse(nodeViewer.Attributes["viewLastLine"].Value);
            // Passing false leaves the loaded value as it is; only the menu item and the container
            // are updated.
            ToggleViewLastLine(false);

            XmlNode nodeFilters = nodeViewer.SelectSingleNode("filters");
            // The filter list is replaced by a new instance, so references taken earlier from
            // DisplayFilters no longer see changes.
            _displayFilters = new List<DisplayFilter>();
            foreach (XmlNode nodeDisplayFilter in nodeFilters.SelectNodes("filter"))
            {
                DisplayFilter df = new DisplayFilter();
                df.LoadConfig(nodeDisplayFilter);
                _displayFilters.Add(df);
            }
        }

        public bool ToggleViewLastLine(bool swap)
        {
            // With swap the setting is flipped; without it the current value is pushed to the menu
            // and the container.
            if (swap)
                _viewLastLine = !_viewLastLine;
            toolViewLastLine.Checked = _viewLastLine;
            if (_viewerContainer != null)
                _viewerContainer.LastLineVisible = _viewLastLine;
            return _viewLastLine;
        }
        #endregion

        #region menu item events
        private void toolSaveCurrentLog_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.CheckPathExists = true;
                dlg.DefaultExt = ".log";
                dlg.Filter = ResourceManager.Current.GetString("DLG_LOG_FILE_DESC") + " (*.log)|*.log";
                dlg.OverwritePrompt = true;
                dlg.Title = ResourceManager.Current.GetString("DLG_LOG_FILE_SAVE");
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The existing file is deleted first because FileMode.CreateNew fails when the
                    // file is already there.
                    if (File.Exists(dlg.FileName))
                        File.Delete(dlg.FileName);
                    using (StreamWriter writer = new StreamWriter(new FileStream(dlg.FileName, FileMode.CreateNew)))
                    {
                        // Line endings are turned into "\r\n" on save, whether the box holds "\n"
                        // or "\r\n".
                        writer.Write(this._rtb.Text.Replace("\r\n", "\n").Replace("\n", "\r\n"));
                        writer.Flush();
                        writer.Close();
                    }
                }
            }
        }

        private void toolCopyToClipboard_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Clipboard.SetDataObject(this._rtb.Text);
        }

        private void toolGrabberFilters_Click(object sender, EventArgs e)
        {
            GrabberBase grabber = _viewerContainer.InnerGrabber;
            if (grabber == null)
                return;
            using (ManageFilters filterManager = new ManageFilters(grabber.GrabFilters.ToArray()))
            {
                if (filterManager.ShowDialog() == DialogResult.OK)
                {
                    List<GrabFilter> grabFilters = grabber.GrabFilters;
                    // The grabber's own list is cleared and filled again, so the grabber keeps
                    // using the same list instance.
                    grabFilters.Clear();
                    foreach (FilterBase filter in filterManager.ModifiedFilters)
                        grabFilters.Add((GrabFilter)filter);
                }
            }
        }

        private void toolDisplayFilters_Click(object sender, EventArgs e)
        {
            using (ManageFilters filterManager = new ManageFilters(this.DisplayFilters.ToArray()))
            {
                if (filterManager.ShowDialog() == DialogResult.OK)
                {
                    _displayFilters.Clear();
                    foreach (FilterBase filter in filterManager.ModifiedFilters)
                        _displayFilters.Add((DisplayFilter)filter);
                    // Appending null adds no text but restyles the whole content with the new
                    // filters.
                    AppendTextAndStylize(null, true);
                }
            }
        }

        private void toolFollow_Click(object sender, EventArgs e)
        {
            this.Follow = !this.Follow;
        }

        private void toolClear_Click(object sender, EventArgs e)
        {
            _rtb.Clear();
        }

        private void toolClearToHere_Click(object sender, EventArgs e)
        {
            // Text from the start up to the first character of the right-clicked line is replaced
            // with a single "\0".
            _rtb.Select(0, _rtb.LastRightClickedLineFirstCharIndex);
            _rtb.SelectedText = "\0";
        }

        private void toolViewLastLine_Click(object sender, EventArgs e)
        {
            ToggleViewLastLine(true);
        }

        private void toolConfGrabber_Click(object sender, EventArgs e)
        {
            GrabberBase grabber = _viewerContainer.InnerGrabber;
            if (grabber == null)
                return;
            if (grabber.ShowConfigDialog() == DialogResult.OK)
            {
                grabber.RestartGrab();
                _viewerContainer.UpdateTitle();
            }
        }
#endregion

        #region Core
        private void AppendTextAndStylize(string text, bool resetStyleBefore)
        {
            if (text == null)
                text = String.Empty;

            //push the old selection, cursor must be set to the end of what's being inserted
            int oldStart = _rtb.SelectionStart;
            int oldLength = _rtb.SelectionLength;
            bool focused = _rtb.Focused;
            // While the box has focus, follow mode is switched on during the update and then
            // switched off again, and focus is given back.
            if (focused)
                _rtb.FollowMode = true;
            int oldEndOfText = _rtb.Text.Length;

            _rtb.AppendText(text);
            // Normally only the appended part is styled, starting at the old end of the text. A
            // reset clears all styling and styles the whole content again, for example after the
            // display filters change.
            if (!resetStyleBefore)
            {
                ApplyDisplayFilters(oldEndOfText);
            }
            else
            {
                ResetView();
                ApplyDisplayFilters(0);
            }

            _rtb.SelectionStart = oldStart;
            _rtb.SelectionLength = oldLength;
            if (focused)
            {
                _rtb.FollowMode = false;
                _rtb.Focus();
            }
        }

        /// <summary>
        /// This method removes the oldest lines when the viewer's content exceeds its max 
        /// number of rows.
        /// </summary>
        /// <returns>The number of characters removed from the viewer's content.</returns>
        private int RemoveOldLines()
        {
            // The line index of the last character counts complete lines, because the text always
            // ends with a line break.
            int lineCount = _rtb.GetLineFromCharIndex(_rtb.Text.Length);
            int excess = lineCount - _maxVisibleLinesNumber;
            if (excess <= 0)
                return 0;
            // The first character of line "excess" marks where the kept text begins. For example
            // with 1003 lines and a maximum of 1000, lines 0 to 2 are removed.
            int startremove = _rtb.GetFirstCharIndexFromLine(excess);
            _rtb.Select(0, startremove);
            // The whole prefix is replaced with one "\0" character, so the returned count is one
            // more than the number of characters the text actually lost.
            _rtb.SelectedText = "\0";
            return startremove;
        }

        /// <summary>
        /// This method applies the display filters attached to the viewer to the specified part of the viewer content.
        /// </summary>
        /// <param name="start">The starting index of the viewer's content to stylize.</param>
        private void ApplyDisplayFilters(int start)
        {
            // There is nothing new to style when the start is at or past the end of the text.
            if (start >= _rtb.Text.Length)
                return;
            foreach (DisplayFilter displayFilter in _displayFilters)
            {
                if (displayFilter.InnerRegex == null) continue;
                // Matching starts at "start" but runs over the full text, so a pattern anchored to
                // the start of the string does not match at the start of the appended part.
                foreach (Match match in displayFilter.InnerRegex.Matches(_rtb.Text, start))
                {
                    _rtb.Select(match.Index, match.Length);
                    _rtb.SelectionColor = displayFilter.ForeColor;
                    _rtb.SelectionBackColor = displayFilter.BackColor;
                    // Each filter is applied in list order, so a later filter overrides an earlier
                    // one where their matches overlap.
                    _rtb.SelectionFont = new Font(_rtb.Font, displayFilter.FontStyle);
                }
            }
        }

        private void ResetView()
        {
            // All text is returned to the box's default font and colours, so styling from filters
            // that were removed does not remain.
            _rtb.SelectAll();
            _rtb.SelectionFont = _rtb.Font;
            _rtb.SelectionColor = _rtb.ForeColor;
            _rtb.SelectionBackColor = _rtb.BackColor;
            _rtb.DeselectAll();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // The flag is set before the base disposal so later appends return early and stop
            // touching the disposed box.
            _disposing = true;
            base.Dispose(disposing);
        }

        #region Internal class

        private class LogLine
        {
            private int _length;
            private int _startIndex = -1;

            public LogLine(int startIndex, int length)
            {
                _startIndex = startIndex;
                _length = length;
            }
            public int StartIndex
            {
                get
                {
                    return _startIndex;
                }
            }
            public int Length
            {
                get { return _length; }
            }
        }
        #endregion
    }
}
