/*
 * Holds one filter's settings (a query string, case sensitivity, whether the query is a regular
 * expression or wildcard text, a match action and an after-match action) and keeps a compiled
 * Regex in step with them. Each of the three query settings rebuilds the Regex through
 * ReCreateRegEx and restores its old value if that throws, so a rejected value leaves both the
 * setting and the Regex as they were. The settings round-trip through XML attributes, and
 * InnerRegEx hands the compiled pattern to other code in the assembly.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml;
using System.Text.RegularExpressions;

namespace LogAnalyzer
{
    public class GrabFilter : FilterBase
    {
        #region Private attributes and methods
        bool _isRegularExpression = false;
        bool _isCaseSensitive = false;
        /// <summary>
        /// Built from the three fields above by ReCreateRegEx, which runs in the constructor, in
        /// each query setter and in LoadConfig; the two action properties do not touch it.
        /// </summary>
        Regex _filterRegEx = null;

        GrabAction _matchAction = GrabAction.Accept;
        GrabAfterMatchAction _afterMatchAction = GrabAfterMatchAction.GoOn;

        /// <summary>
        /// In wildcard mode the default "*" becomes ".*", which matches any text, including empty
        /// text.
        /// </summary>
        string _queryString = "*";
        #endregion

        public GrabFilter() : base()
        {
            // Builds the Regex for the defaults, so InnerRegEx has a pattern before any setting is
            // changed.
            ReCreateRegEx();

        }
        #region public attribute

        [Description("Set the query for the filter; it can be a regular expression a or simple string with wildcards (*,?)"), DisplayName("Query string"), Category("a.  Filter parameters")]
        public string QueryString
        {
            get { return _queryString; }
            set
            {
                string oldValue = _queryString;
                _queryString = value;
                // If the new text is not a valid pattern, for example "(" with IsRegularExpression
                // true, the Regex constructor throws ArgumentException; the old query is put back
                // and the exception still reaches the caller.
                try
                {
                    ReCreateRegEx();
                }
                catch
                {
                    _queryString = oldValue;
                    throw;
                }
            }
        }

        [Description("Set if query os case sensitive or not"), DisplayName("Is case sensitive"), Category("a.  Filter parameters")]
        public bool IsCaseSensitive
        {
            get { return _isCaseSensitive; }
            set
            {
                bool oldValue = _isCaseSensitive;
                _isCaseSensitive = value;
                try
                {
                    ReCreateRegEx();
                }
                catch
                {
                    _isCaseSensitive = oldValue;
                    throw;
                }

            }
        }

        [DisplayName("Is a regular expression"), Description("Set if query is a regular expression (true) or a simple text with wildcards (false)"), Category("a.  Filter parameters")]
        public bool IsRegularExpression
        {
            get { return _isRegularExpression; }
            set
            {
                bool oldValue = _isRegularExpression;
                _isRegularExpression = value;
                // Turning regex mode on while the query is the default "*" throws, because a lone
                // quantifier is not a valid pattern, so the flag stays false.
                try
                {
                    ReCreateRegEx();
                }
                catch
                {
                    _isRegularExpression = oldValue;
                    throw;
                }

            }
        }

        [DisplayName("If match"), Category("b.  Behaviour"), Description("Specify filter action if line matches filter")]
        public GrabAction MatchAction
        {
            get { return _matchAction; }
            set { _matchAction = value; }
        }


        [DisplayName("If match then"), Category("b.  Behaviour"), Description("Specify the action after this filter if line matches")]
        public GrabAfterMatchAction AfterMatchAction
        {
            get { return _afterMatchAction; }
            set { _afterMatchAction = value; }
        }



        #endregion

        private void ReCreateRegEx()
        {
            // The compiled Regex is replaced only once the new one is built, so a throwing
            // constructor leaves the previous one in place.
            string pattern = _queryString;
            if (!_isRegularExpression)
            {
                // Escape makes every character literal, then the escaped ? and * become . and .*;
                // for example "err*.log?" becomes "err.*\.log.". The result has no anchors, so it
                // can match inside a longer text.
                pattern = Regex.Escape(pattern).Replace(@"\?", ".").Replace(@"\*", ".*");
            }
            RegexOptions opt = RegexOptions.None;
            if (!_isCaseSensitive)
            {
                opt |= RegexOptions.IgnoreCase;
            }

            _filterRegEx = new Regex(pattern, opt);
        }


        /// <summary>
        /// Each settings change assigns a new Regex instance, so a reference taken earlier keeps
        /// the old pattern.
        /// </summary>
        internal Regex InnerRegEx
        {
            get { return _filterRegEx; }
        }

        #region Configuration

        public override void SaveConfig(XmlNode nodeFilter)
        {
            XmlDocument doc = nodeFilter.OwnerDocument;
            // Booleans are written as "True" or "False" and the enums by member name, the forms
            // bool.Parse and Enum.Parse read back in LoadConfig.
            nodeFilter.Attributes.Append(doc.CreateAttribute("q")).Value = _queryString;
            nodeFilter.Attributes.Append(doc.CreateAttribute("cs")).Value = _isCaseSensitive.ToString();
            nodeFilter.Attributes.Append(doc.CreateAttribute("re")).Value = _isRegularExpression.ToString();
            nodeFilter.Attributes.Append(doc.CreateAttribute("act")).Value = _matchAction.ToString();
            nodeFilter.Attributes.Append(doc.CreateAttribute("then")).Value = _afterMatchAction.ToString();
        }

        public override void LoadConfig(XmlNode filterNode)
        {
            // Fields are assigned directly, without the setters' rollback, and the Regex is
            // rebuilt once after all five are read.
            _queryString = filterNode.Attributes["q"].Value;
            _isCaseSensitive = bool.Parse(filterNode.Attributes["cs"].Value);
            _isRegularExpression = bool.Parse(filterNode.Attributes["re"].Value);
            _matchAction = (GrabAction)Enum.Parse(typeof(GrabAction), filterNode.Attributes["act"].Value);
            _afterMatchAction = (GrabAfterMatchAction)Enum.Parse(typeof(GrabAfterMatchAction), filterNode.Attributes["then"].Value);

            ReCreateRegEx();
        }
        #endregion


        /// <summary>
        /// Example: Accept, GoOn and query "error*" give "Acc&amp;GoOn:error*".
        /// </summary>
        public override string ToString()
        {
            string finalString = "";
            switch (_matchAction)
            {
                case GrabAction.Accept:
                    finalString += "Acc&";
                    break;
                case GrabAction.Discard:
                    finalString += "Dis&";
                    break;
            }
            switch (_afterMatchAction)
            {
                case GrabAfterMatchAction.GoOn:
                    finalString += "GoOn:";
                    break;
                case GrabAfterMatchAction.StopHere:
                    finalString += "Stop:";
                    break;
            }

            return finalString + this.QueryString;
        }



        #region ICloneable Members

        /// <summary>
        /// A shallow copy: the clone shares the current Regex instance until one of its own query
        /// setters or LoadConfig builds it a new one.
        /// </summary>
        public override FilterBase Clone()
        {
            return (FilterBase)this.MemberwiseClone();
        }

        #endregion



    }


}
