using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace LogAnalyzer.Controls
{
    class LocalizedLabel : Label
    {
        private object[] _args;
        private String _resourceName;
        private String _text;
        private Globalization.ResourceManager.CultureChangedHandler _cultureChanged;

        /// <summary>
        /// Erstellt ein neues LocalizedLabel.
        /// </summary>
        public LocalizedLabel()
        {
            // Re-renders the label whenever the culture changes, so text from a resource follows
            // the new language.
            _cultureChanged = new Globalization.ResourceManager.CultureChangedHandler(delegate(System.Globalization.CultureInfo newCulture)
            {
                this.SetBaseText();
            });
            Globalization.ResourceManager.CultureChanged += _cultureChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // A disposed label no longer follows culture changes, and the static event no longer
            // keeps it alive.
            if (disposing)
                Globalization.ResourceManager.CultureChanged -= _cultureChanged;
            base.Dispose(disposing);
        }


        /// <summary>
        /// Holt oder legt die Parameter für den String fest.
        /// </summary>
        /// <value>Parameter</value>
        public object[] Arguments
        {
            get { return _args; }
            // Setting Arguments, ResourceName or Text re-renders at once, so the order in which
            // they are set does not matter.
            set { _args = value; this.SetBaseText(); }
        }


        /// <summary>
        /// Holt oder legt den Namen der Ressource fest.
        /// </summary>
        /// <value>Name der Ressource</value>
        public String ResourceName
        {
            get { return _resourceName; }
            set { _resourceName = value; this.SetBaseText(); }
        }


        /// <summary>
        /// Holt oder legt den anzuzeigenden Text fest.
        /// </summary>
        /// <value>Der anzuzeigende Text.</value>
        public new String Text
        {
            // Returns only the explicitly set text. The text shown on screen may differ.
            get { return _text; }
            set { _text = value; this.SetBaseText(); }
        }


        /// <summary>
        /// Setzt den Text über die Basis.
        /// </summary>
        private void SetBaseText()
        {
            // Precedence: explicitly set Text wins, then the resource name, then the control name
            // in brackets. An empty string counts as unset.
            if (!String.IsNullOrEmpty(_text))
                base.Text = _text;
            else if (!String.IsNullOrEmpty(_resourceName))
                base.Text = this.GetLocalizedString();
            else
                base.Text = @"[" + this.Name + @"]";
        }


        /// <summary>
        /// Holt die lokalisierte Zeichenkette.
        /// </summary>
        private String GetLocalizedString()
        {
            if (_resourceName == null)
                return null;

            try
            {
                // A missing resource, or any exception during lookup or formatting, shows
                // "[resourceName]" instead of failing.
                String txt = Globalization.ResourceManager.Current.GetString(_resourceName, _args);
                if (txt == null)
                    txt = "[" + _resourceName + "]";
                return txt;
            }
            catch
            {
                return "[" + _resourceName + "]";
            }
        }
    }
}
