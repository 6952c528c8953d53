/*
 * A read-only RichTextBox set up as a log viewer: black background, fixed-pitch font, no wrapping.
 * It records the first character index of the line under the latest mouse press. In follow mode it
 * hands focus to its parent whenever it is entered.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace LogAnalyzer.Controls
{
    public class ViewerRichTextBox : RichTextBox
    {
        private bool _followMode;
        private EventHandler _hndEnter;
        /// <summary>
        /// Stays -1 until the first mouse press.
        /// </summary>
        private int _lastRightClickedLineFirstCharIndex = -1;

        public ViewerRichTextBox()
        {
            this.Font = new Font("Courier New", 8.0f, FontStyle.Regular);
            this.ForeColor = Color.LightGray;
            this.BackColor = Color.Black;
            this.Dock = DockStyle.Fill;
            this.ReadOnly = true;
            this.WordWrap = false;
            this.ScrollBars = RichTextBoxScrollBars.Both;
            this.TabStop = false;
            this.DetectUrls = true;

            _hndEnter = new EventHandler(ViewerRichTextBox_Enter);            
        }

        /// <summary>
        /// Runs for every mouse button, not only right clicks. The index is computed before the
        /// base call, so MouseDown handlers already see the line that was pressed.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            int index = GetCharIndexFromPosition(e.Location);
            _lastRightClickedLineFirstCharIndex = GetFirstCharIndexFromLine(GetLineFromCharIndex(index));

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Passing focus to the parent keeps the box from holding keyboard focus; without a parent
        /// it does nothing.
        /// </summary>
        private void ViewerRichTextBox_Enter(object sender, EventArgs e)
        {
            if (this.Parent != null)
            {
                this.Parent.Focus();
            }
        }

        #region Properties

        public bool FollowMode
        {
            get { return _followMode; }
            set
            {
                // The previous mode prevents subscribing the Enter handler twice when true is
                // assigned repeatedly. Turning follow mode on also moves focus away immediately
                // rather than waiting for the next Enter.
                bool prevMode = _followMode;
                _followMode = value;

                if (_followMode)
                {
                    if (!prevMode)
                    {
                        this.Enter += _hndEnter;
                    }
                    ViewerRichTextBox_Enter(this, null);
                }
                else
                {
                    this.Enter -= _hndEnter;
                }
            }
        }

        public int LastRightClickedLineFirstCharIndex
        {
            get { return _lastRightClickedLineFirstCharIndex; }
        }

        #endregion
    }
}
