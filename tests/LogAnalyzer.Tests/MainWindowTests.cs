/*
 * Drives the whole application through its windows. Each test launches it with no argument, a log
 * file, a folder or a workspace file. It then answers the dialogs and message boxes in the order
 * the application should show them, and checks viewers, menus, captions and language switching.
 * Until steps name a condition that changes asynchronously, such as text reaching a viewer or a
 * port starting to listen, before the chain goes on. Each run ends by closing the main window, and
 * the last test checks that no form and no listening socket remains.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using LogAnalyzer.Dialogs;
using LogAnalyzer.Grabbers;
using LogAnalyzer.Grabbers.Dialogs;
using Xunit;

namespace LogAnalyzer.Tests
{
    /// <summary>
    /// Jobs of the main window, each started as Program.Main starts the program.
    /// </summary>
    public class MainWindowTests
    {
        [Fact]
        public void Start_OpensMainWindowWithMenusInEnglish()
        {
            string[] top = null;
            string[] all = null;
            new Ui()
                .On<Main>(m =>
                {
                    // top takes only the first row of menu items, while all takes the item texts
                    // returned for every entry of the menu strip.
                    top = m.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray();
                    all = Ui.MenuItems(m.MainMenuStrip.Items).Select(i => i.Text).ToArray();
                    m.Close();
                })
                .Run(() => Ui.Start());

            // Ampersands mark access keys and are part of Text, so '&?' is the help menu's text as
            // stored.
            Assert.Equal(new[] { "&File", "&Window", "&?" }, top);
            Assert.Contains("&New Viewer", all);
            // Every menu item must have text, and none may contain '['.
            Assert.DoesNotContain(all, t => string.IsNullOrEmpty(t) || t.Contains("["));
        }

        [Fact]
        public void CommandLine_LogFileOpensViewerFollowingIt()
        {
            string log = Ui.LogFile(Ui.TempDir(), "app.log", "before\n");
            Main main = null;
            new Ui()
                .On<FileGrabberCfg>(d =>
                {
                    // The log file given at launch arrives prefilled in the file dialog, and OK
                    // accepts it unchanged.
                    Assert.Equal(log, Ui.Get<TextBox>(d, "txtFile").Text);
                    Ui.Click(d, "btnOk");
                })
                .On<Main>(m => main = m)
                .Wait(1000)
                .On<Main>(m => File.AppendAllText(log, "appended line\n"))
                .Until("appended text shown", () => Ui.MainViewer(main).Text.Contains("appended line"))
                .On<Main>(m =>
                {
                    // The viewer caption is the full path of the followed file.
                    Assert.Equal(log, Ui.Viewers(m).Single().Text);
                    m.Close();
                })
                .Run(() => Ui.Start(log));
        }

        [Fact]
        public void CommandLine_UnknownExtensionWarns()
        {
            string other = Ui.LogFile(Ui.TempDir(), "data.csv", "x");
            new Ui()
                .OnMessage("Don't know how to view files of this type (.csv)")
                .On<Main>(m =>
                {
                    // After the warning no viewer is opened, so the unknown file is not followed
                    // in any way.
                    Assert.Empty(Ui.Viewers(m));
                    m.Close();
                })
                .Run(() => Ui.Start(other));
        }

        [Fact]
        public void DragDrop_FilesFollowCommandLineRules()
        {
            string log = Ui.LogFile(Ui.TempDir(), "dropped.txt", "");
            // OnDragEnter and OnDragDrop are protected members of Control. Calling them through
            // reflection raises Main's drag handlers without a real drag operation.
            MethodInfo onDragEnter = typeof(Control).GetMethod("OnDragEnter", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo onDragDrop = typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance);
            new Ui()
                .On<Main>(m =>
                {
                    DataObject files = new DataObject(DataFormats.FileDrop, new[] { log });
                    DragEventArgs enterFiles = new DragEventArgs(files, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                    DragEventArgs enterText = new DragEventArgs(new DataObject(DataFormats.Text, "x"), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                    onDragEnter.Invoke(m, new object[] { enterFiles });
                    onDragEnter.Invoke(m, new object[] { enterText });
                    // Copy is granted to file drops only; a text drop gets None even though All
                    // was allowed.
                    Assert.Equal(DragDropEffects.Copy, enterFiles.Effect);
                    Assert.Equal(DragDropEffects.None, enterText.Effect);
                    // The drop offers Move, yet the file still goes through the same prefilled
                    // file dialog as one given at launch.
                    onDragDrop.Invoke(m, new object[] { new DragEventArgs(files, 0, 0, 0, DragDropEffects.All, DragDropEffects.Move) });
                })
                .On<FileGrabberCfg>(d =>
                {
                    Assert.Equal(log, Ui.Get<TextBox>(d, "txtFile").Text);
                    Ui.Click(d, "btnOk");
                })
                .Until("viewer opened", () => Application.OpenForms.OfType<SingleViewer>().Any(v => v.Text == log))
                .On<Main>(m => m.Close())
                .Run(() => Ui.Start());
        }

        [Fact]
        public void NewViewer_PromptsUntilChosen_ThenSocketViewerShowsTcpLines()
        {
            int port = Ui.FreePort();
            Main main = null;
            new Ui()
                .On<Main>(m => { main = m; Ui.Menu(m, "newViewerToolStripMenuItem").PerformClick(); })
                .On<NewViewer>(d => Ui.Click(d, "btnOk"))
                .OnMessage("Select grabber:")
                .On<NewViewer>(d =>
                {
                    Ui.Get<RadioButton>(d, "rdbSocket").Checked = true;
                    Ui.Click(d, "btnOk");
                })
                .On<SocketGrabberCfg>(d =>
                {
                    // 300 is outside the 0 to 255 range of an IPv4 octet, so the address is
                    // refused and the dialog stays open.
                    Ui.Get<TextBox>(d, "txtIPAddress").Text = "127.0.0.300";
                    Ui.Click(d, "btnOk");
                })
                .OnMessage("The local IP address is not valid.")
                .On<SocketGrabberCfg>(d =>
                {
                    Ui.Get<TextBox>(d, "txtIPAddress").Text = "127.0.0.1";
                    Ui.Get<NumericUpDown>(d, "nupPortNumber").Value = port;
                    Ui.Click(d, "btnOk");
                })
                .Until("first client sent", () => Ui.SendTcp(port, "first line\nsecond line\n"))
                .Until("second client sent", () => Ui.SendTcp(port, "next client\n"))
                .Until("both clients shown", () => Ui.MainViewer(main).Text.Contains("next client"))
                .On<Main>(m =>
                {
                    // The caption for a TCP viewer follows the same "protocol address:port" shape
                    // as the UDP one.
                    Assert.Equal("TCP 127.0.0.1:" + port, Ui.Viewers(m).Single().Text);
                    Assert.Contains("second line", Ui.MainViewer(m).Text);
                    m.Close();
                })
                .Run(() => Ui.Start());
        }

        [Fact]
        public void NewViewer_FileSystemOpensFileDialog_AndCancelCreatesNoViewer()
        {
            new Ui()
                .On<Main>(m => Ui.Menu(m, "newViewerToolStripMenuItem").PerformClick())
                .On<NewViewer>(d =>
                {
                    // Choosing the file system grabber leads to the file dialog. Cancelling it
                    // must leave no viewer, and a second round then cancels the chooser itself.
                    Ui.Get<RadioButton>(d, "rdbFileSystem").Checked = true;
                    Ui.Click(d, "btnOk");
                })
                .On<FileGrabberCfg>(d => Ui.Click(d, "btnCancel"))
                .Until("file dialog closed", () => !Application.OpenForms.OfType<FileGrabberCfg>().Any(f => f.Visible))
                .On<Main>(m => Ui.Menu(m, "newViewerToolStripMenuItem").PerformClick())
                .On<NewViewer>(d => Ui.Click(d, "btnCancel"))
                .Until("dialog closed", () => !Application.OpenForms.OfType<NewViewer>().Any(f => f.Visible))
                .On<Main>(m =>
                {
                    Assert.Empty(Ui.Viewers(m));
                    // The cancelled file dialog must also be gone from Application.OpenForms, not
                    // merely hidden.
                    Assert.Empty(Application.OpenForms.OfType<FileGrabberCfg>());
                    m.Close();
                })
                .Run(() => Ui.Start());
        }

        [Fact]
        public void Workspace_SaveThenOpenRestoresViewers()
        {
            string dir = Ui.TempDir();
            string log = Ui.LogFile(dir, "ws.log", "");
            string law = Path.Combine(dir, "saved.law");
            SingleViewer first = null;
            Main main = null;
            new Ui()
                .On<FileGrabberCfg>(d => Ui.Click(d, "btnOk"))
                .On<Main>(m =>
                {
                    main = m;
                    first = Ui.Viewers(m).Single();
                    // A display filter on the viewer and an edited grab filter give the restored
                    // workspace something to tell it apart from a fresh viewer.
                    Ui.MainViewer(m).DisplayFilters.Add(new DisplayFilter { QueryString = "ERR" });
                    // A new file viewer already has a grab filter at index 0; only its query is
                    // changed.
                    first.InnerGrabber.GrabFilters[0].QueryString = "keep*";
                    Ui.Menu(m, "saveWorkspaceToolStripMenuItem").PerformClick();
                })
                .OnFileDialog(law)
                .Until("workspace written", () => File.Exists(law))
                .On<Main>(m => Ui.Menu(m, "loadWorkspaceToolStripMenuItem").PerformClick())
                .OnFileDialog(law)
                .OnMessage("Are you sure that you want to close all the opened viewers?", "Yes")
                .Until("viewer restored", () => Ui.Viewers(main).Length == 1 && Ui.Viewers(main)[0] != first && Ui.Viewers(main)[0].Text == log)
                .On<Main>(m =>
                {
                    SingleViewer restored = Ui.Viewers(m).Single();
                    // Single checks that exactly one grab filter was saved and read back, carrying
                    // the edited query.
                    Assert.Equal("keep*", restored.InnerGrabber.GrabFilters.Single().QueryString);
                    Assert.Equal("ERR", Ui.MainViewer(m).DisplayFilters.Single().QueryString);
                    m.Close();
                })
                .Run(() => Ui.Start(log));
        }

        [Fact]
        public void Workspace_CommandLineLawRestoresBoundsAndUnreadableFileIsRefused()
        {
            string dir = Ui.TempDir();
            string log = Ui.LogFile(dir, "restored.log", "");
            // In the workspace, t/l/w/h are top, left, width and height, so t=30 and l=40 become
            // Rectangle(40, 30, 500, 200), in x, y, width, height order. follow and viewLastLine
            // set to False become Follow and LastLineVisible false.
            string law = Ui.LogFile(dir, "ws.law",
                "<?xml version=\"1.0\"?><logAnalyzer><singleViewer t=\"30\" l=\"40\" w=\"500\" h=\"200\" ws=\"Normal\">" +
                "<grabber type=\"LogAnalyzer.Grabbers.FileGrabber\"><cfg><item key=\"fileGrabber.fileName\" value=\"" + log + "\" /></cfg><filters /></grabber>" +
                "<viewer follow=\"False\" viewLastLine=\"False\"><filters /></viewer></singleViewer></logAnalyzer>");
            // The second run starts on a file that is not XML, and the only expected outcome is
            // the message followed by an empty main window.
            string bad = Ui.LogFile(dir, "bad.law", "not a workspace");
            new Ui()
                .On<Main>(m =>
                {
                    SingleViewer v = Ui.Viewers(m).Single();
                    Assert.Equal(log, v.Text);
                    Assert.Equal(new System.Drawing.Rectangle(40, 30, 500, 200), v.Bounds);
                    Assert.False(v.LastLineVisible);
                    Assert.False(Ui.MainViewer(m).Follow);
                    m.Close();
                })
                .Run(() => Ui.Start(law));
            new Ui()
                .OnMessage("Cannot load workspace file!")
                .On<Main>(m => m.Close())
                .Run(() => Ui.Start(bad));
        }

        [Fact]
        public void WindowMenu_LayoutItemsFollowOpenViewers()
        {
            string log = Ui.LogFile(Ui.TempDir(), "win.log", "");
            Main main = null;
            new Ui()
                .On<FileGrabberCfg>(d => Ui.Click(d, "btnOk"))
                .On<Main>(m =>
                {
                    main = m;
                    // With one viewer open the layout items are enabled, and the Window menu lists
                    // the viewer by its path.
                    Assert.True(Ui.Menu(m, "tileverticallyToolStripMenuItem").Enabled);
                    Assert.True(Ui.Menu(m, "arrangeIconsToolStripMenuItem").Enabled);
                    Assert.Contains(Ui.Menu(m, "windowToolStripMenuItem").DropDownItems.Cast<ToolStripItem>(), i => i.Text.EndsWith(log));
                    Ui.Menu(m, "tilehorizontallyToolStripMenuItem").PerformClick();
                    // After tiling horizontally, the single viewer spans the client width,
                    // allowing up to 20 pixels for borders.
                    Assert.InRange(Ui.Viewers(m).Single().Width, m.ClientRectangle.Width - 20, m.ClientRectangle.Width);
                    Ui.Viewers(m).Single().Close();
                })
                .Until("viewer closed", () => Ui.Viewers(main).Length == 0)
                .On<Main>(m =>
                {
                    // Once no viewer is open, both the layout items and saving a workspace are
                    // disabled.
                    Assert.False(Ui.Menu(m, "cascadeToolStripMenuItem").Enabled);
                    Assert.False(Ui.Menu(m, "saveWorkspaceToolStripMenuItem").Enabled);
                    m.Close();
                })
                .Run(() => Ui.Start(log));
        }

        [Fact]
        public void Language_ItalianRelocalizesAndEnglishTurnsBack()
        {
            string log = Ui.LogFile(Ui.TempDir(), "lang.log", "");
            new Ui()
                .On<FileGrabberCfg>(d => Ui.Click(d, "btnOk"))
                .On<Main>(m =>
                {
                    // Switching to Italian relabels the menus already on screen and moves the
                    // check mark between the two language items.
                    Ui.Menu(m, "italianoToolStripMenuItem").PerformClick();
                    Assert.Equal("F&inestra", Ui.Menu(m, "windowToolStripMenuItem").Text);
                    Assert.Equal("E&sci", Ui.Menu(m, "exitToolStripMenuItem").Text);
                    Assert.True(Ui.Menu(m, "italianoToolStripMenuItem").Checked);
                    Assert.False(Ui.Menu(m, "englishToolStripMenuItem").Checked);
                    // The viewer's context menu is expected to carry the Italian label too, not
                    // only the main menu.
                    Ui.ContextItem(Ui.MainViewer(m), "Cancella &tutto");
                    Ui.Menu(m, "aboutToolStripMenuItem").PerformClick();
                })
                .On<About>(d =>
                {
                    // A dialog opened after the switch is created in Italian as well.
                    Assert.Equal("Informazioni su", d.Text);
                    Assert.Equal("Versione", Ui.Get<Label>(d, "lblVersion").Text);
                    Ui.Click(d, "btnOk");
                })
                .Until("about closed", () => !Application.OpenForms.OfType<About>().Any(f => f.Visible))
                .On<Main>(m =>
                {
                    // Switching back to English restores the labels of the menus already open.
                    Ui.Menu(m, "englishToolStripMenuItem").PerformClick();
                    Assert.Equal("&Window", Ui.Menu(m, "windowToolStripMenuItem").Text);
                    Assert.True(Ui.Menu(m, "englishToolStripMenuItem").Checked);
                    Assert.False(Ui.Menu(m, "italianoToolStripMenuItem").Checked);
                    Ui.ContextItem(Ui.MainViewer(m), "Clear &All");
                    m.Close();
                })
                .Run(() => Ui.Start(log));
        }

        [Fact]
        public void About_ShowsVersionAndClosesWithOk()
        {
            new Ui()
                .On<Main>(m => Ui.Menu(m, "aboutToolStripMenuItem").PerformClick())
                .On<About>(d =>
                {
                    Assert.Equal("About", d.Text);
                    // The version label shows the main assembly's version in Version.ToString
                    // form.
                    Assert.Equal(typeof(Main).Assembly.GetName().Version.ToString(), Ui.Get<Label>(d, "lblVersionValue").Text);
                    Ui.Click(d, "btnOk");
                })
                .Until("about closed", () => !Application.OpenForms.OfType<About>().Any(f => f.Visible))
                .On<Main>(m => m.Close())
                .Run(() => Ui.Start());
        }

        [Fact]
        public void Exit_ClosesViewersAndDisposesTheirGrabbers()
        {
            string dir = Ui.TempDir();
            int port = Ui.FreePort();
            string law = Ui.LogFile(dir, "socket.law",
                "<?xml version=\"1.0\"?><logAnalyzer><singleViewer t=\"0\" l=\"0\" w=\"500\" h=\"200\" ws=\"Normal\">" +
                "<grabber type=\"LogAnalyzer.Grabbers.SocketGrabber\"><cfg><item key=\"socketGrabber.ipAddress\" value=\"127.0.0.1\" />" +
                "<item key=\"socketGrabber.portNumber\" value=\"" + port + "\" /></cfg><filters /></grabber>" +
                "<viewer follow=\"True\" viewLastLine=\"True\"><filters /></viewer></singleViewer></logAnalyzer>");
            new Ui()
                .Until("listening", () => IPGlobalPropertiesListens(port))
                .On<Main>(m =>
                {
                    // A viewer built with a null grabber is shown and closed before exit, so the
                    // exit path runs after such a viewer has been through its close.
                    SingleViewer unbound = new SingleViewer(null, m);
                    unbound.Show();
                    unbound.Close();
                    Ui.Menu(m, "exitToolStripMenuItem").PerformClick();
                })
                .Run(() => Ui.Start(law));

            // Once Run returns, the port must no longer be listening, which checks that exiting
            // disposed the socket grabber.
            Assert.False(IPGlobalPropertiesListens(port));
            Assert.Empty(Application.OpenForms.OfType<Form>());
        }

        /// <summary>
        /// Looks for an active TCP listener on the port at any local address.
        /// </summary>
        private static bool IPGlobalPropertiesListens(int port)
        {
            return System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties()
                .GetActiveTcpListeners().Any(e => e.Port == port);
        }
    }
}
