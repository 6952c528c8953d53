using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Xml;
namespace LogAnalyzer
{
	public class DisplayFilter : FilterBase
	{
		
		public DisplayFilter() 
		{
			// The default query "*" becomes ".*", so a new filter matches every line.
			ReCreateRegEx();
		}

		void ReCreateRegEx() 
		{
			// The old Regex stays until the new one is built, so a rejected setting keeps the filter working.
			string pattern = _queryString;
			if (!_isRegularExpression) {
				// Wildcard mode escapes the query and then turns the escaped ? and * back into .
				// and .*, so "err*.log?" becomes "err.*\.log.". The pattern has no anchors, so it
				// matches anywhere in a line.
				pattern = Regex.Escape(pattern).Replace(@"\?",".").Replace(@"\*",".*");
			}
			RegexOptions ro = RegexOptions.None;
			if (!_isCaseSensitive) {
				ro |= RegexOptions.IgnoreCase;
			}
			_filterRegEx = new Regex(pattern, ro);
		}

		private bool _isCaseSensitive;
		private bool _isRegularExpression;
		private FontStyle _fontStyle;
		private Regex _filterRegEx;

		/// <summary>
		/// Set or get the query of the filter
		/// </summary>
		[DisplayName("Query string")]
		[Description("Set the query for the filter; it can be a regular expression a or simple string with wildcards (*,?)")]
		[Category("a.  Filter parameters")]
		public string QueryString 
		{
			get {
				return _queryString;
			}
			set 
			{
				string backup = _queryString;
				_queryString = value;
				// in order to test it
				try {
					ReCreateRegEx();
				} 
				catch{
					// Put the old query back and rethrow, so a bad pattern never stays stored and
					// the caller sees the error.
					_queryString = backup;
					throw;
				}
			}
		}
		
		string _queryString = "*";
		
		/// <summary>
		/// Set or get if query os case sensitive or not
		/// </summary>
		[DisplayName("Is case sensitive")]
		[Description("Set if query os case sensitive or not")]
		[Category("a.  Filter parameters")]
		public bool IsCaseSensitive 
		{
			get {
				return _isCaseSensitive;
			}
			set {
				bool backup = _isCaseSensitive;
				_isCaseSensitive = value;
				// in order to test it
				try {
					ReCreateRegEx();
				} 
				catch{
					_isCaseSensitive = backup;
					throw;
				}
			}
		}

		/// <summary>
		/// Set or get if query is a regular expression (true) or simple text with wildcards (false)
		/// </summary>
		[DisplayName("Is a regular expression")]
		[Description("Set if query is a regular expression (true) or a simple text with wildcards (false)")]
		[Category("a.  Filter parameters")]
		public bool IsRegularExpression 
		{
			get {
				return _isRegularExpression;
			}
			set {
				bool backup = _isRegularExpression;
				_isRegularExpression = value;
				// in order to test it
				try {
					ReCreateRegEx();
				} 
				catch{
					_isRegularExpression = backup;
					throw;
				}
			}
		}

		/// <summary>
		/// Set or get the font style to use for matching strings
		/// </summary>
		[Category("b.  Display style")]
		[DisplayName("Font style")]
		[Description("Set the font style for matching strings")]
		public FontStyle FontStyle 
		{
			get {
				return _fontStyle;
			}
			set 
			{
				_fontStyle = value;
			}
		}

		/// <summary>
		/// Set or get the fore color to use for matching strings
		/// </summary>
		[Description("Set the fore color for matching strings")]
		[Category("b.  Display style")]
		[DisplayName("Fore color")]
		public Color ForeColor 
		{
			get 
			{
				return _foreColor;
			}
			set 
			{
				_foreColor = value;
			}
		}

		/// <summary>
		/// Set or get the back color to use for matching strings
		/// </summary>
		[Description("Set the back color for matching strings")]
		[Category("b.  Display style")]
		[DisplayName("Back color")]
		public Color BackColor 
		{
			get 
			{
				return _backColor;
			}
			set 
			{
				_backColor = value;
			}
		}

		Color _foreColor = Color.OrangeRed;
		Color _backColor = Color.Black;

		internal Regex InnerRegex 
		{
			get {
				return _filterRegEx;
			}
		}

		/// <summary>
		/// Named colors are saved by name, and all others as #RRGGBB with alpha dropped, e.g.
		/// (255,128,0) gives "#FF8000".
		/// </summary>
		private string ColorToString(Color color) {
			if (color.IsNamedColor) 
			{
				return color.Name;
			}
			string strColor = "#";
			strColor += color.R.ToString("X").PadLeft(2,'0');
			strColor += color.G.ToString("X").PadLeft(2,'0');
			strColor += color.B.ToString("X").PadLeft(2,'0');
			return strColor;
		}

		private Color StringToColor(string color) {
			if (color == null || color.Length == 0) 
			{
				return Color.Empty;
			}
			if (color[0] == '#') 
			{
				// Only the exact "#RRGGBB" form is read. Any other length after '#' loads as
				// Color.Empty.
				if (color.Length != 7) 
				{
					return Color.Empty;
				}
				int r = Convert.ToInt32("0x" + color.Substring(1,2),16);
				int g = Convert.ToInt32("0x" + color.Substring(3,2),16);
				int b = Convert.ToInt32("0x" + color.Substring(5,2),16);
				return Color.FromArgb(r, g, b);
			}
			return Color.FromName(color);
		}

		public override void SaveConfig(XmlNode nodeFilter)
		{
			XmlDocument xmlDoc = nodeFilter.OwnerDocument;
			nodeFilter.Attributes.Append(xmlDoc.CreateAttribute("q")).Value = _queryString;
			nodeFilter.Attributes.Append(xmlDoc.CreateAttribute("cs")).Value = _isCaseSensitive.ToString();
			nodeFilter.Attributes.Append(xmlDoc.CreateAttribute("re")).Value = _isRegularExpression.ToString();
			nodeFilter.Attributes.Append(xmlDoc.CreateAttribute("fore")).Value = ColorToString(_foreColor);
			nodeFilter.Attributes.Append(xmlDoc.CreateAttribute("back")).Value = ColorToString(_backColor);
			// Stored as the integer flag value, e.g. Bold|Italic is saved as "3".
			nodeFilter.Attributes.Append(xmlDoc.CreateAttribute("style")).Value = ((int)_fontStyle).ToString();
		}

		public override void LoadConfig(XmlNode filterNode)
		{
			_queryString = filterNode.Attributes["q"].Value;
			_isCaseSensitive = bool.Parse(filterNode.Attributes["cs"].Value);
			_isRegularExpression = bool.Parse(filterNode.Attributes["re"].Value);
			_fontStyle = (FontStyle) int.Parse(filterNode.Attributes["style"].Value);
			_foreColor = StringToColor(filterNode.Attributes["fore"].Value);
			_backColor = StringToColor(filterNode.Attributes["back"].Value);
			// All fields are read first and the regex is built once at the end. A missing
			// attribute throws before this point, leaving earlier fields already changed.
			ReCreateRegEx();
		}

		public override string ToString()
		{
			return QueryString;
		}

		public override FilterBase Clone()
		{
			// The copy shares the same Regex object, and the setters replace it rather than change
			// it.
			return (FilterBase) this.MemberwiseClone();
		}
	}
}
