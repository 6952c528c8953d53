/*
 * A button whose caption comes from one of three sources: an explicit text, a localized resource
 * string, or a placeholder in brackets. The caption is worked out again whenever Text,
 * ResourceName or Arguments is set. It is also worked out again whenever the static CultureChanged
 * event fires. The constructor subscribes to that event and Dispose removes the same handler.
 */
using System.Text;
using System.Windows.Forms;
using System.Globalization;

namespace LogAnalyzer.Controls
{
    class LocalizedButton : Button
    {
        private object[] _args;
        private string _resourceName;
        private string _text;
        /// <summary>
        /// Kept in a field so Dispose can remove the exact delegate instance the constructor added.
        /// </summary>
        private Globalization.ResourceManager.CultureChangedHandler _cultureChanged;

        public LocalizedButton()
        {
            _cultureChanged = delegate(CultureInfo newCulture)
            {
                SetBaseText();
            };
            Globalization.ResourceManager.CultureChanged += _cultureChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // A disposed button no longer follows culture changes, and the static event no longer
            // keeps it alive.
            if (disposing)
                Globalization.ResourceManager.CultureChanged -= _cultureChanged;
            base.Dispose(disposing);
        }

        #region IResourceHelper Members

        public object[] Arguments
        {
            get { return _args; }
            set 
            {
                _args = value; 
                SetBaseText();
            }
        }

        public string ResourceName
        {
            get { return _resourceName; }
            set 
            {
                _resourceName = value;
                SetBaseText();
            }
        }        

        /// <summary>
        /// Hides Control.Text, so the getter returns only the explicit caption and never the
        /// displayed one, which lives in base.Text.
        /// </summary>
        public new string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                SetBaseText();
            }
        }

        #endregion

        /// <summary>
        /// Picks the caption by priority: a non-empty explicit text first, then a non-empty
        /// resource name, else the control name in brackets. For example, with neither set and Name
        /// "btnOpen", the button shows "[btnOpen]".
        /// </summary>
        private void SetBaseText()
        {            
            if (!string.IsNullOrEmpty(_text))
            {
                base.Text = _text;
            }
            else if (!string.IsNullOrEmpty(_resourceName))
            {
                base.Text = GetLocalizedString();                
            }
            else
            {
                base.Text = "[" + this.Name + "]";
            }
        }

        /// <summary>
        /// Lookup never throws to the caller. Both a null result and any exception fall back to the
        /// key in brackets, so a missing key "Open" shows "[Open]". Arguments is passed along with
        /// the key on every lookup.
        /// </summary>
        private string GetLocalizedString()
        {
            if (_resourceName != null)
            {
                try
                {
                    string currValue = Globalization.ResourceManager.Current.GetString(_resourceName, _args);
                    if (currValue == null) currValue = "[" + _resourceName + "]";

                    return currValue;
                }
                catch
                {
                    return "[" + _resourceName + "]";
                }
            }
            else
            {
                return null;
            }
        }
    }
}
