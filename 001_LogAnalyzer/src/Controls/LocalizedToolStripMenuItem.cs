/*
 * A menu item that mirrors the localized button's logic. Its caption is an explicit text when one
 * is set, otherwise the current resource string for its key, otherwise its own name in brackets.
 * Setting Text, ResourceName or Arguments refreshes the caption, and so does any CultureChanged
 * notification. The handler subscribed in the constructor is kept in a field so that Dispose can
 * unsubscribe that same instance.
 */
using System.Text;
using System.Windows.Forms;
using System.Globalization;

namespace LogAnalyzer.Controls
{
    class LocalizedToolStripMenuItem : ToolStripMenuItem
    {
        private object[] _args;
        private string _resourceName;
        private string _text;
        private Globalization.ResourceManager.CultureChangedHandler _cultureChanged;

        public LocalizedToolStripMenuItem()
        {
            _cultureChanged = delegate(CultureInfo newCulture)
            {
                SetBaseText();
            };
            Globalization.ResourceManager.CultureChanged += _cultureChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // A disposed menu item no longer follows culture changes, and the static event no longer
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
        /// Hiding Control.Text means assignments made through this class become the top-priority
        /// caption. The getter returns that stored value and not whatever is currently displayed.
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
        /// An empty string counts as unset for both the text and the key. Clearing Text therefore
        /// falls back to the resource string, and clearing both shows "[Name]".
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
        /// A null lookup result and a thrown exception both end in the same bracketed key, e.g.
        /// "[Exit]". A failed lookup is visible in the menu instead of leaving the caption blank.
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
