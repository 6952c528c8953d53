using System.Xml;

namespace LogAnalyzer
{
    /// <summary>
    /// Base of the grab and display filters that ManageFilters edits, and that grabbers and
    /// viewers save to and load from a workspace.
    /// </summary>
    public abstract class FilterBase
    {
        /// <summary>
        /// Writes the filter's settings as attributes of nodeFilter.
        /// </summary>
        public abstract void SaveConfig(XmlNode nodeFilter);

        /// <summary>
        /// Reads the settings that SaveConfig wrote.
        /// </summary>
        public abstract void LoadConfig(XmlNode filterNode);

        /// <summary>
        /// Returns a copy that can be edited without changing this filter.
        /// </summary>
        public abstract FilterBase Clone();
    }
}
