/*
 * Checks filter and viewer rules without running the program. It covers filter settings surviving
 * a save and load through an XML node, pattern checks on filters, and clones that change apart
 * from their source. It also covers the viewer's handling of partial and excess lines and whether
 * the Italian resources are complete. Each test builds its own objects and asserts on their
 * properties or their ToString form, so no test depends on another.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml;
using LogAnalyzer.Controls;
using LogAnalyzer.Dialogs;
using LogAnalyzer.Grabbers;
using Xunit;

namespace LogAnalyzer.Tests
{
    /// <summary>
    /// Rules the jobs rest on: filter settings, the viewer's line handling and the resources.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Gives each save a fresh, empty filter element, so attributes from an earlier save cannot
        /// leak into the next load.
        /// </summary>
        private static XmlNode NewNode()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<filter/>");
            return doc.DocumentElement;
        }

        [Fact]
        public void Filters_SaveAndLoadTheirSettings()
        {
            DisplayFilter display = new DisplayFilter
            {
                QueryString = "a.b",
                IsRegularExpression = true,
                IsCaseSensitive = true,
                ForeColor = Color.FromArgb(255, 128, 0),
                BackColor = Color.Navy,
                FontStyle = FontStyle.Bold | FontStyle.Italic
            };
            XmlNode node = NewNode();
            display.SaveConfig(node);
            // The fore colour is written as #RRGGBB hex: the channels 255, 128 and 0 become FF, 80
            // and 00.
            Assert.Equal("#FF8000", node.Attributes["fore"].Value);
            DisplayFilter loaded = new DisplayFilter();
            loaded.LoadConfig(node);
            // Compared by ARGB value only, so any Color with the same channels passes.
            Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), loaded.ForeColor.ToArgb());
            Assert.Equal(Color.Navy, loaded.BackColor);
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, loaded.FontStyle);
            Assert.True(loaded.IsRegularExpression && loaded.IsCaseSensitive);
            Assert.Equal("a.b", loaded.QueryString);

            GrabFilter grab = new GrabFilter { QueryString = "x?y", MatchAction = GrabAction.Discard, AfterMatchAction = GrabAfterMatchAction.StopHere };
            node = NewNode();
            grab.SaveConfig(node);
            GrabFilter loadedGrab = new GrabFilter();
            loadedGrab.LoadConfig(node);
            // ToString gives the match action, then the after-match action, then the query:
            // Discard and StopHere read as Dis&Stop.
            Assert.Equal("Dis&Stop:x?y", loadedGrab.ToString());
        }

        [Fact]
        public void Filters_RejectABadPatternAndKeepTheOldSettings()
        {
            GrabFilter grab = new GrabFilter();
            // The default pattern, shown as * in ViewerTests, is not a valid regular expression.
            // Turning regex mode on must therefore throw and leave the flag off.
            Assert.Throws<ArgumentException>(() => grab.IsRegularExpression = true);
            Assert.False(grab.IsRegularExpression);

            DisplayFilter display = new DisplayFilter { QueryString = "ok", IsRegularExpression = true };
            // With regex mode on, an unbalanced "(" fails to parse, so the setter must throw and
            // keep "ok".
            Assert.Throws<ArgumentException>(() => display.QueryString = "(");
            Assert.Equal("ok", display.QueryString);
        }

        [Fact]
        public void Filters_CloneIsEditedApart()
        {
            GrabFilter grab = new GrabFilter { QueryString = "one" };
            GrabFilter copy = (GrabFilter)grab.Clone();
            copy.QueryString = "two";
            copy.MatchAction = GrabAction.Discard;

            // Acc&GoOn are the defaults, and the original must keep them and its query after the
            // copy is changed.
            Assert.Equal("Acc&GoOn:one", grab.ToString());
        }

        [Fact]
        public void Viewer_ShowsOnlyCompleteLinesAndDropsTheOldest()
        {
            using (Viewer viewer = new Viewer())
            {
                viewer.CreateControl();
                // With a limit of 3 lines, the first append shows l1 and l2 and holds back "half"
                // until its newline arrives. The second append completes "half done" and adds l4
                // and l5, so five lines trim to the last three: half done, l4, l5.
                viewer.MaxVisibleLinesNumber = 3;
                // Mixes \r\n and \n to show that either one ends a line.
                viewer.AppendText("l1\r\nl2\nhalf");
                Assert.Contains("l2", viewer.Text);
                Assert.DoesNotContain("half", viewer.Text);
                viewer.AppendText(" done\nl4\nl5\n");

                Assert.DoesNotContain("l1", viewer.Text);
                Assert.DoesNotContain("l2", viewer.Text);
                Assert.Contains("half done", viewer.Text);
                Assert.Contains("l5", viewer.Text);
            }
        }

        [Fact]
        public void ItalianResources_HaveEveryKeyWithTheSamePlaceholders()
        {
            ResourceManager resources = new ResourceManager("LogAnalyzer.Globalization.Resources", typeof(Main).Assembly);
            // tryParents is false, so each set holds only its own culture's entries, and a missing
            // Italian file gives null rather than the English fallback.
            ResourceSet english = resources.GetResourceSet(CultureInfo.InvariantCulture, true, false);
            ResourceSet italian = resources.GetResourceSet(new CultureInfo("it"), true, false);
            Assert.NotNull(italian);
            Hashtable translated = new Hashtable();
            foreach (DictionaryEntry e in italian)
                translated[e.Key] = e.Value;

            foreach (DictionaryEntry e in english)
            {
                Assert.True(translated.ContainsKey(e.Key), "no Italian " + e.Key);
                // Placeholders such as {0} are counted, so "{0} of {1}" must translate to a string
                // that also holds two of them.
                Assert.Equal(Regex.Matches((string)e.Value, @"\{\d+\}").Count, Regex.Matches((string)translated[e.Key], @"\{\d+\}").Count);
            }
            // Every English key was found in the Italian set, so equal counts also rule out
            // Italian keys with no English source.
            Assert.Equal(translated.Count, english.Cast<object>().Count());
        }
    }
}
