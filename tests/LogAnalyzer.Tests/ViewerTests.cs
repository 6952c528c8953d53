/*
 * Drives the program, started with a temporary log file as its argument, through the viewer's
 * context menu. Open scripts the shared start-up: accept the grabber dialog, capture the main
 * window, give the grabber a second, then append lines and wait for them. Each test then queues
 * its own menu clicks and checks on the viewer's text, styles or settings. It closes the main
 * window and hands the program to Run. xUnit builds a new instance per test, so every test gets a
 * new folder and an empty log.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LogAnalyzer.Controls;
using LogAnalyzer.Dialogs;
using LogAnalyzer.Grabbers.Dialogs;
using Xunit;

namespace LogAnalyzer.Tests
{
    /// <summary>
    /// The viewer's context menu, on a viewer that follows a log file opened from the command line.
    /// </summary>
    public class ViewerTests
    {
        private readonly string _dir = Ui.TempDir();
        private readonly string _log;
        /// <summary>
        /// Set by the first step that sees the main window; Until conditions take no form argument,
        /// so they read it from here.
        /// </summary>
        private Main _main;

        public ViewerTests()
        {
            // The log starts empty, and all lines arrive by appending once the viewer follows it.
            _log = Ui.LogFile(_dir, "viewer.log", "");
        }

        private Viewer Viewer
        {
            get { return Ui.MainViewer(_main); }
        }

        private RichTextBox Box
        {
            // The single rich text box inside the viewer, read for its text positions, colours and
            // fonts.
            get { return Viewer.Controls.OfType<RichTextBox>().Single(); }
        }

        /// <summary>Opens the log as Main.LoadFiles does and waits until its lines are shown.</summary>
        private Ui Open(string lines)
        {
            // Started with a file path, the program first shows the file grabber settings dialog,
            // and OK accepts them.
            return new Ui()
                .On<FileGrabberCfg>(d => Ui.Click(d, "btnOk"))
                .On<Main>(m => _main = m)
                .Wait(1000)
                .On<Main>(m => File.AppendAllText(_log, lines))
                .Until("lines shown", () => Viewer.Text.Contains(lines.Trim().Split('\n').Last()));
        }

        private void Menu(string text)
        {
            Ui.ContextItem(Viewer, text).PerformClick();
        }

        [Fact]
        public void GrabberFilters_AreAddedMovedRemovedAndEdited()
        {
            Open("one\n")
                .On<Main>(m => Menu("Manage &Grabber Filters..."))
                .On<ManageFilters>(d =>
                {
                    Assert.Equal("Manage Grabber Filters", d.Text);
                    ListBox list = Ui.Get<ListBox>(d, "lstFilters");
                    // Move up then gives index 1, so the edited filter was third: the list held
                    // one filter before the two adds, and the second new one is selected.
                    Ui.Click(d, "btnAdd");
                    Ui.Click(d, "btnAdd");
                    GrabFilter edited = (GrabFilter)Ui.Get<PropertyGrid>(d, "propFilter").SelectedObject;
                    edited.QueryString = "*secret*";
                    edited.MatchAction = GrabAction.Discard;
                    Ui.Click(d, "btnMoveUp");
                    Assert.Equal(1, list.SelectedIndex);
                    Ui.Click(d, "btnMoveDown");
                    Assert.Equal(2, list.SelectedIndex);
                    list.SelectedIndex = 1;
                    Ui.Click(d, "btnRemove");
                    // Removing index 1 leaves the first filter and the edited one. Entries are
                    // numbered from 1 and show each filter's ToString form.
                    Assert.Equal(new[] { "1: Acc&GoOn:*", "2: Dis&GoOn:*secret*" }, list.Items.Cast<string>());
                    Ui.Click(d, "btnOk");
                })
                .Until("filters applied", () => Ui.Viewers(_main).Single().InnerGrabber.GrabFilters.Count == 2)
                .On<Main>(m => File.AppendAllText(_log, "a secret\nvisible\n"))
                .Until("next line shown", () => Viewer.Text.Contains("visible"))
                .On<Main>(m =>
                {
                    // "a secret" matched *secret* and was discarded before the viewer, while
                    // "visible" passed both filters.
                    Assert.DoesNotContain("secret", Viewer.Text);
                    // viewerLastLine holds only the most recent line.
                    Assert.Equal("visible", Ui.Get<Viewer>(Ui.Viewers(m).Single(), "viewerLastLine").Text);
                    m.Close();
                })
                .Run(() => Ui.Start(_log));
        }

        [Fact]
        public void DisplayFilters_StyleExistingAndNewText()
        {
            Open("an ERROR here\n")
                .On<Main>(m => Menu("Manage Display &Filters..."))
                .On<ManageFilters>(d =>
                {
                    Assert.Equal("Manage Display Filters", d.Text);
                    Ui.Click(d, "btnAdd");
                    DisplayFilter filter = (DisplayFilter)Ui.Get<PropertyGrid>(d, "propFilter").SelectedObject;
                    filter.QueryString = "ERROR";
                    filter.IsCaseSensitive = true;
                    filter.ForeColor = Color.Red;
                    filter.FontStyle = FontStyle.Bold;
                    Ui.Click(d, "btnOk");
                })
                .Until("filters applied", () => Viewer.DisplayFilters.Count == 1)
                .On<Main>(m =>
                {
                    // Only the matched word turns red and bold; the rest of the line keeps the
                    // default light grey without bold.
                    AssertStyled(Viewer.Text.IndexOf("ERROR"), Color.Red, true);
                    AssertStyled(Viewer.Text.IndexOf("here"), Color.LightGray, false);
                    File.AppendAllText(_log, "error and ERROR again\n");
                })
                .Until("new line shown", () => Viewer.Text.Contains("again"))
                .On<Main>(m =>
                {
                    // The filter is case-sensitive, so lowercase "error" on the new line stays
                    // plain while the later ERROR is styled as it arrives.
                    AssertStyled(Viewer.Text.IndexOf("error and"), Color.LightGray, false);
                    AssertStyled(Viewer.Text.LastIndexOf("ERROR"), Color.Red, true);
                    m.Close();
                })
                .Run(() => Ui.Start(_log));
        }

        private void AssertStyled(int index, Color color, bool bold)
        {
            // Selects three characters from index and checks the colour and bold state of that
            // selection.
            Box.Select(index, 3);
            Assert.Equal(color.ToArgb(), Box.SelectionColor.ToArgb());
            Assert.Equal(bold, Box.SelectionFont.Bold);
        }

        [Fact]
        public void Menu_ClearsTogglesLastLineAndFollow()
        {
            Open("line 1\nline 2\nline 3\n")
                .On<Main>(m =>
                {
                    // Takes the first character of the second line and turns its index into a
                    // client point.
                    int line2 = Box.GetFirstCharIndexFromLine(1);
                    Point at = Box.GetPositionFromCharIndex(line2);
                    typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(Box, new object[] { new MouseEventArgs(MouseButtons.Right, 1, at.X + 1, at.Y + 1, 0) });
                    // Removes everything above the clicked line.
                    Menu("Clear &Before This Line");
                    Assert.DoesNotContain("line 1", Viewer.Text);
                    Assert.Contains("line 2", Viewer.Text);

                    SingleViewer v = Ui.Viewers(m).Single();
                    // Each click toggles the setting; after the first, both the setting and the
                    // menu check mark must be off, and after the second the setting must be back
                    // on.
                    Menu("Last Visible &Line");
                    Assert.False(v.LastLineVisible);
                    Assert.False(Ui.ContextItem(Viewer, "Last Visible &Line").Checked);
                    Menu("Last Visible &Line");
                    Assert.True(v.LastLineVisible);

                    Menu("&Follow &Mode");
                    Assert.False(Viewer.Follow);
                    Assert.False(Ui.ContextItem(Viewer, "&Follow &Mode").Checked);

                    Menu("Clear &All");
                    Assert.Equal("", Viewer.Text);
                    m.Close();
                })
                .Run(() => Ui.Start(_log));
        }

        [Fact]
        public void Menu_SavesLogToFileAndCopiesToClipboard()
        {
            string saved = Path.Combine(_dir, "saved.log");
            Open("alpha\nbeta\n")
                .On<Main>(m =>
                {
                    Menu("&Copy to Clipboard");
                    // Copy puts the viewer's whole text on the clipboard.
                    Assert.Equal(Viewer.Text, Clipboard.GetText());
                    Menu("Save Log &to File...");
                })
                .OnFileDialog(saved)
                .Until("log saved", () => File.Exists(saved) && new FileInfo(saved).Length > 0)
                .On<Main>(m => m.Close())
                .Run(() => Ui.Start(_log));

            // The log used \n, but the saved file must have \r\n after each line.
            Assert.Equal("alpha\r\nbeta\r\n", File.ReadAllText(saved));
        }

        [Fact]
        public void Menu_ConfigureGrabberRestartsWithTheNewSettings()
        {
            string other = Ui.LogFile(_dir, "other.log", "");
            Open("old file\n")
                .On<Main>(m => Menu("&Configure Grabber..."))
                .On<FileGrabberCfg>(d =>
                {
                    // The dialog opens showing the file being followed.
                    Assert.Equal(_log, Ui.Get<TextBox>(d, "txtFile").Text);
                    Ui.Get<TextBox>(d, "txtFile").Text = other;
                    Ui.Click(d, "btnOk");
                })
                .Until("title updated", () => Ui.Viewers(_main).Single().Text == other)
                .Until("new file shown", () =>
                {
                    // Appends on every try, because the restarted grabber may not yet read the new
                    // file when a line is written; the pause gives a line time to be shown.
                    File.AppendAllText(other, "new file\n");
                    System.Threading.Thread.Sleep(300);
                    return Viewer.Text.Contains("new file");
                })
                .On<Main>(m =>
                {
                    // Text from the old file must no longer be in the viewer after the restart.
                    Assert.DoesNotContain("old file", Viewer.Text);
                    m.Close();
                })
                .Run(() => Ui.Start(_log));
        }
    }
}
