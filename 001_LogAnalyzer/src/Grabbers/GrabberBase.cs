using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.Threading;

namespace LogAnalyzer.Grabbers
{

    /// <summary>
    /// Base (abstract) class for ALL Grabbers
    /// </summary>
    public abstract class GrabberBase : IDisposable
    {

        #region Private fields

        /// <summary>
        /// A single HandleNewString call raises its events once per 500 complete lines, and again
        /// after the last line, so large bursts reach viewers in bounded blocks.
        /// </summary>
        private const int FIRE_NEW_STRING_EVENT_MAX_ROWS_BLOCK_SIZE = 500; // number of rows incoming message to be filled with until the event is risen

        private String grabberType = null;

        /// <summary>
        /// Must be read through GrabFilters so an empty list is replaced by the default pass-all
        /// filter.
        /// </summary>
        private List<GrabFilter> grabFilters = null;             // list of incoming filters - READ THROUGH GrabFilters PROPERTY !!! NEVER USE THIS DIRECTLY
        private String buffer = "";                             // incoming stream buffer
        private Dictionary<String, String> config = null;        // config dictionary - READ THROUGH Config PROPERTY !!! NEVER USE THIS DIRECTLY

        #endregion Private fields


        #region Events

        /// <summary>
        /// Occurs when new string is incoming
        /// </summary>
        public event NewStringIncomingHandler NewStringIncoming;

        /// <summary>
        /// Occurs when new unfiltered (all) string is incoming
        /// </summary>
        public event NewStringIncomingHandler NewStringIncomingUnfiltered;

        /// <summary>
        /// Occurs when Grabber wants clear the Viewer's screen
        /// </summary>
        public event ClearViewerHandler ClearViewer;

        #endregion Events


        #region Public properties

        /// <summary>
        /// Returns list of available Filters
        /// </summary>
        public List<GrabFilter> GrabFilters
        {
            get
            {
                // Lazily created, so a grabber that never loaded config still has a list.
                if (grabFilters == null)
                    grabFilters = new List<GrabFilter>();

                // An empty filter list is never returned: a "*" accept filter with GoOn is added,
                // so every row passes until real filters exist.
                if (grabFilters.Count == 0)
                {
                    GrabFilter passAllGrabFilter = new GrabFilter();
                    passAllGrabFilter.QueryString = "*";
                    passAllGrabFilter.MatchAction = GrabAction.Accept;
                    passAllGrabFilter.AfterMatchAction = GrabAfterMatchAction.GoOn;
                    grabFilters.Add(passAllGrabFilter);
                }

                return (grabFilters);
            }
        }

        /// <summary>
        /// Returns text for Viewer's row
        /// </summary>
        public abstract string TextForViewer
        {
            get;
        }

        /// <summary>
        /// Gets the Config dictionary
        /// </summary>
        public Dictionary<String, String> Config
        {
            get
            {
                if (config == null)
                    config = new Dictionary<String, String>();
                
                return (config);
            }
        }

        private String GrabberType
        {
            get
            {
                if (grabberType == null)
                    grabberType = this.GetType().ToString();

                return (grabberType);
            }
        }

        #endregion Public properties


        #region Public methods

        /// <summary>
        /// Returns resulting dialog (OK/Cancel) after showing configuration GUI
        /// </summary>
        /// <returns>Resulting dialog</returns>
        public abstract DialogResult ShowConfigDialog();

        /// <summary>
        /// Load config data from nodeGrabber node
        /// </summary>
        public void LoadConfig(XmlNode nodeGrabber)
        {
            
            // CFG
            XmlNodeList nodesCfgItem = nodeGrabber.SelectNodes("cfg/item");
            // Dictionary.Add throws on a duplicate key, so calling LoadConfig twice or saving
            // duplicate items makes loading fail.
            foreach (XmlNode nodeCfgItem in nodesCfgItem)
                this.Config.Add(nodeCfgItem.Attributes["key"].Value, nodeCfgItem.Attributes["value"].Value);

            // GRAB FILTERS
            grabFilters = new List<GrabFilter>();
            // Replaces any existing filters rather than merging; if the XML has no filters, the
            // next GrabFilters read inserts the pass-all filter.
            XmlNodeList nodesGrabFilter = nodeGrabber.SelectNodes("filters/filter");
            GrabFilter newGrabFilter;
            foreach (XmlNode nodeGrabFilter in nodesGrabFilter)
            {
                newGrabFilter = new GrabFilter();
                newGrabFilter.LoadConfig(nodeGrabFilter);
                grabFilters.Add(newGrabFilter);
            }
        }

        /// <summary>
        /// Save config data into nodeGrabber node
        /// </summary>
        public void SaveConfig(XmlNode nodeGrabber)
        {

            // All new nodes must come from the owner document, or AppendChild throws.
            XmlDocument xmldoc = nodeGrabber.OwnerDocument;

            // TYPE OF GRABBER

            nodeGrabber.Attributes.Append(xmldoc.CreateAttribute("type"));
            nodeGrabber.Attributes["type"].Value = this.GrabberType;


            // CFG

            XmlNode nodeCfg = xmldoc.CreateElement("cfg");
            nodeGrabber.AppendChild(nodeCfg);

            XmlNode nodeCfgItem;
            foreach (String key in this.Config.Keys)
            {
                nodeCfgItem = xmldoc.CreateElement("item");
                nodeCfgItem.Attributes.Append(xmldoc.CreateAttribute("key"));
                nodeCfgItem.Attributes.Append(xmldoc.CreateAttribute("value"));
                nodeCfgItem.Attributes["key"].Value = key;
                nodeCfgItem.Attributes["value"].Value = this.Config[key];
                nodeCfg.AppendChild(nodeCfgItem);
            }


            // GRAB FILTERS
            XmlNode nodeGrabberFilters = xmldoc.CreateElement("filters");
            nodeGrabber.AppendChild(nodeGrabberFilters);

            XmlNode nodeGrabFilter;
            // Goes through the property, so a grabber with no filters saves the default pass-all
            // filter.
            foreach (GrabFilter grabFilter in this.GrabFilters)
            {
                nodeGrabFilter = xmldoc.CreateElement("filter");
                grabFilter.SaveConfig(nodeGrabFilter);
                nodeGrabberFilters.AppendChild(nodeGrabFilter);
            }
        }

        /// <summary>
        /// Starts grabbing process from the configured source
        /// </summary>
        public void StartGrab()
        {
            // StartGrab(false) runs on its own thread so the caller, usually the UI thread,
            // returns at once.
            Thread grabThread = new Thread(delegate()
            {
                StartGrab(false);
            });
            grabThread.Start();
        }

        /// <summary>
        /// Restart grabbing process with new settings
        /// </summary>
        public void RestartGrab()
        {
            // StopGrab joins the listener thread before the buffer is cleared, so no partial line
            // left over from the old session is glued to new input.
            StopGrab();
            buffer = "";
            Thread grabThread = new Thread(delegate()
            {
                StartGrab(true);
            });
            grabThread.Start();
        }

        /// <summary>
        /// Abstract method - StartGrab should be overridden for custom Grabber
        /// </summary>
        protected abstract void StartGrab(bool isRestart);

        /// <summary>
        /// Abstract method - StopGrab should be overridden for custom Grabber
        /// </summary>
        public abstract void StopGrab();

        /// <summary>
        /// Abstract method - Dispose should be overridden for custom Grabber
        /// </summary>
        public abstract void Dispose();


        #endregion Public methods


        #region Protected / Internal methods


        /// <summary>
        /// Method for String filtering and firing slections to event
        /// </summary>
        protected internal void HandleNewString(String s)
        {
            // With no subscribers the input is dropped, not buffered, so text that arrives before
            // a viewer attaches is lost.
            if (NewStringIncoming == null && NewStringIncomingUnfiltered == null)
                return;

            if (s == null)
                s = "";


            String filteredBuffer = "";
            // Collects the unfiltered block, while this.buffer holds the unfinished tail.
            String unfilteredBuffer = "";
            this.buffer += s;
            int rowsBlockCounter = 0;


            // Only text up to the last newline is processed; a line without a terminator waits for
            // the next call.
            int lastNewLinePosition = this.buffer.LastIndexOf('\n');
            if (lastNewLinePosition == -1)
                return;

            // When the newline is the last character, nothing is left over and the buffer can be
            // emptied.
            Boolean isLastStringReady = (lastNewLinePosition == this.buffer.Length - 1);
            // Cuts before the last '\n'. For "a\nb\nc", completeRows is "a\nb" and "c" stays
            // buffered.
            String completeRows = this.buffer.Substring(0, lastNewLinePosition);

            String[] rows = completeRows.Split(new char[] { '\n' });
            if (isLastStringReady)
                this.buffer = "";
            else
                this.buffer = this.buffer.Substring(lastNewLinePosition + 1);


            Boolean thisRowMatchAccept;
            int currentRowIndex = -1;
            foreach (String currentRowRaw in rows)
            {
                // Strips the '\r' of CRLF input so filters see the bare line; rows are
                // re-terminated with CRLF below.
                string currentRow = currentRowRaw.TrimEnd(new char[] { '\r' });
                currentRowIndex += 1;
                thisRowMatchAccept = false;
                foreach (GrabFilter grabFilter in GrabFilters)
                {
                    // Filters run in list order and the last matching Accept or Discard wins,
                    // unless a StopHere match ends the scan first.
                    if (grabFilter.InnerRegEx.IsMatch(currentRow))
                    {
                        
                        switch (grabFilter.MatchAction)
                        {
                            case GrabAction.Accept:
                                thisRowMatchAccept = true;
                                break;
                            case GrabAction.Discard:
                                thisRowMatchAccept = false;
                                break;
                            default:
                                break;
                        }

                        // StopHere only applies when the filter matched; unmatched filters never
                        // stop the scan.
                        if (grabFilter.AfterMatchAction == GrabAfterMatchAction.StopHere)
                            break;
                    }
                }

                currentRow += "\r\n";
                rowsBlockCounter += 1;
                unfilteredBuffer += currentRow;
                if (thisRowMatchAccept)
                    filteredBuffer += currentRow;

                // Flushes every 500 rows and at the last row. Example: 1200 rows give blocks of
                // 500, 500 and 200.
                if (rowsBlockCounter % FIRE_NEW_STRING_EVENT_MAX_ROWS_BLOCK_SIZE == 0 || currentRowIndex == rows.Length - 1)
                {
                    FireNewStringIncomingUnfiltered(unfilteredBuffer);
                    unfilteredBuffer = "";
                    // The filtered event is skipped when no row in the block was accepted, while
                    // the unfiltered event fires for every block.
                    if (filteredBuffer.Length > 0)
                    {
                        FireNewStringIncoming(filteredBuffer);
                        filteredBuffer = "";
                    }
                }
            }
        }

        private void FireNewStringIncoming(string row)
        {
            // Each block is raised on the grabber's own thread, one after the other, so viewers
            // get the blocks in order; the handlers are read once, so a viewer that unsubscribes
            // meanwhile leaves no null to call.
            NewStringIncomingHandler handlers = NewStringIncoming;
            if (handlers != null)
                handlers(this, new NewStringIncomingEventArgs(row));
        }

        private void FireNewStringIncomingUnfiltered(string row)
        {
            NewStringIncomingHandler handlers = NewStringIncomingUnfiltered;
            if (handlers != null)
                handlers(this, new NewStringIncomingEventArgs(row));
        }

        /// <summary>
        /// Call this method when Viewer needs to clear its display
        /// </summary>
        protected internal void FireClearViewerEvent()
        {
            if (ClearViewer != null)
            {
                new Thread(delegate()
                {
                    ClearViewer();
                }).Start();
            }
        }

        #endregion Protected / Internal methods

    }
}
