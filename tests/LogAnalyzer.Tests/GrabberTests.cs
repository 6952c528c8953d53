/*
 * Exercises the file, socket and serial-port grabbers from configuration to delivered text. Each
 * test fills a grabber's Config dictionary directly or through its configuration dialog, starts
 * it, then writes to a file or socket. It then asserts on the text the grabber raised, both
 * filtered and unfiltered, and on how that text was split into blocks. File tests cover preloading
 * a tail, following appends, truncation in a non-default encoding, picking a file from a folder,
 * grab filters, and holding back an unfinished line. Grabbers live in using blocks, so checks
 * placed after a block see the state left once the grabber is disposed.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using LogAnalyzer.Dialogs;
using LogAnalyzer.Grabbers;
using LogAnalyzer.Grabbers.Dialogs;
using Xunit;

namespace LogAnalyzer.Tests
{
    /// <summary>
    /// Grabbers configured as their dialogs and workspaces configure them, read by what they
    /// raise to a viewer.
    /// </summary>
    public class GrabberTests
    {
        /// <summary>
        /// Sets only the path, under fileGrabber.fileName; tests that need more keys add them
        /// afterwards, as the encoding test does with fileGrabber.encoding.
        /// </summary>
        private static FileGrabber FileGrabberOn(string path)
        {
            FileGrabber grabber = new FileGrabber();
            grabber.Config["fileGrabber.fileName"] = path;
            return grabber;
        }

        [Fact]
        public void FileGrabber_PreloadsTheLastKilobytesThenFollowsAppends()
        {
            // The file is 3022 bytes: "first line\n" (11), then 3000 'x', then "\nlast line\n"
            // (11). A 1 KB tail therefore holds 'last line' and some of the x run, but cannot
            // reach back to 'first line'.
            string path = Ui.LogFile(Ui.TempDir(), "big.log", "first line\n" + new string('x', 3000) + "\nlast line\n");
            FileGrabber grabber = FileGrabberOn(path);
            DialogResult result = DialogResult.None;
            new Ui()
                .On<FileGrabberCfg>(d =>
                {
                    // The DoesNotContain check on 'first line' further down depends on this 1 KB
                    // buffer size.
                    Ui.Get<NumericUpDown>(d, "nupBufferKB").Value = 1;
                    Ui.Click(d, "btnOk");
                })
                .Run(() => result = grabber.ShowConfigDialog());
            Assert.Equal(DialogResult.OK, result);

            Ui.Received received = new Ui.Received(grabber);
            using (grabber)
            {
                grabber.StartGrab();
                received.WaitFor("last line");
                // Appends come in bursts of three, with a 50 ms pause after i = 2, 5, 8 and so on.
                // Some writes are then picked up together and others apart, and every one of the
                // 60 lines must still arrive exactly once.
                for (int i = 0; i < 60; i++)
                {
                    File.AppendAllText(path, "appended " + i + "\n");
                    if (i % 3 == 2)
                        Thread.Sleep(50);
                }
                // Lines are written ending in \n but are expected to arrive ending in \r\n, so the
                // wait targets the converted ending of the last append.
                received.WaitFor("appended 59\r\n");
            }
            Assert.DoesNotContain("first line", received.Filtered);
            // The trailing \r\n in the pattern keeps "appended 1" from also matching inside
            // "appended 11". Single then fails both on a lost append and on one delivered twice.
            for (int i = 0; i < 60; i++)
                Assert.Single(Regex.Matches(received.Filtered, "appended " + i + "\r\n"));
        }

        [Fact]
        public void FileGrabber_ReadsATruncatedFileFromStartInItsEncoding()
        {
            string path = Path.Combine(Ui.TempDir(), "utf16.log");
            // The file starts empty, so the grabber is already running on it when the first UTF-16
            // text is appended.
            File.WriteAllText(path, "", Encoding.Unicode);
            FileGrabber grabber = FileGrabberOn(path);
            // The accented 'à' only comes through intact if the appended bytes are decoded as
            // UTF-16, so the first wait checks that this key is honoured.
            grabber.Config["fileGrabber.encoding"] = "Unicode";
            Ui.Received received = new Ui.Received(grabber);
            using (grabber)
            {
                grabber.StartGrab();
                // The pause gives the started grabber time to open the file, so the append arrives
                // as new content.
                Thread.Sleep(1000);
                File.AppendAllText(path, "città lunga riga\n", Encoding.Unicode);
                received.WaitFor("città lunga riga");
                // The file now shrinks from 34 bytes ("città lunga riga\n" is 17 UTF-16 chars) to
                // the 6 bytes of "ok\n". The grabber has to notice the shrink and read again from
                // the start. GetBytes adds no byte order mark, so only the configured encoding can
                // decode "ok".
                File.WriteAllBytes(path, Encoding.Unicode.GetBytes("ok\n"));
                received.WaitFor("ok");
            }
        }

        [Fact]
        public void FileGrabberCfg_RefusesAPathThatDoesNotExist()
        {
            FileGrabber grabber = new FileGrabber();
            DialogResult result = DialogResult.None;
            new Ui()
                .On<FileGrabberCfg>(d =>
                {
                    // This path exists neither as a file nor as a folder. OK then brings up the
                    // message, and the dialog stays open afterwards, which is why a second handler
                    // cancels it.
                    Ui.Get<TextBox>(d, "txtFile").Text = "/no/such/file.log";
                    Ui.Click(d, "btnOk");
                })
                .OnMessage("File or Folder does not exist.")
                .On<FileGrabberCfg>(d => Ui.Click(d, "btnCancel"))
                .Run(() => result = grabber.ShowConfigDialog());

            Assert.Equal(DialogResult.Cancel, result);
            // Cancelling after a refused OK must leave no fileGrabber.fileName key at all, rather
            // than one holding the rejected text.
            Assert.False(grabber.Config.ContainsKey("fileGrabber.fileName"));
        }

        [Fact]
        public void FolderMode_ListsTheFilesAndFollowsTheChosenOne()
        {
            string dir = Ui.TempDir();
            Ui.LogFile(dir, "a.log", "a");
            // b.log holds five bytes, which is the "5" expected in the size column below.
            string b = Ui.LogFile(dir, "b.log", "bbbbb");
            SingleViewer viewer = null;
            new Ui()
                .On<FileGrabberCfg>(d => Ui.Click(d, "btnOk"))
                .On<ChooseFileInFolder>(d =>
                {
                    ListView list = Ui.Get<ListView>(d, "lstFiles");
                    Assert.Equal(new[] { "File name", "Date modified", "Actual File Size" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                    ListViewItem item = list.Items.Cast<ListViewItem>().Single(i => i.Text == "b.log");
                    Assert.Equal("5", item.SubItems[2].Text);
                    // The date column is compared with the file's write time in the default
                    // DateTime.ToString format of the current culture.
                    Assert.Equal(File.GetLastWriteTime(b).ToString(), item.SubItems[1].Text);
                    // Exactly two rows means the chooser lists the folder's files and nothing
                    // else.
                    Assert.Equal(2, list.Items.Count);
                    item.Selected = true;
                    Ui.Click(d, "btnOk");
                })
                .On<Main>(m => viewer = Ui.Viewers(m).Single())
                .Until("file chosen", () => viewer.InnerGrabber.TextForViewer == b)
                .Wait(1000)
                .On<Main>(m => File.AppendAllText(b, "\nnew in b\n"))
                .Until("chosen file followed", () => Ui.MainViewer(viewer.MdiParent).Text.Contains("new in b"))
                .On<Main>(m => m.Close())
                .Run(() => Ui.Start(dir));
        }

        [Fact]
        public void FolderMode_CancelReportsThatNoFileIsSelected()
        {
            // No dialog runs first: the folder path comes straight from Config, so it is StartGrab
            // itself that brings up the chooser.
            FileGrabber grabber = FileGrabberOn(Ui.TempDir());
            Ui.Received received = new Ui.Received(grabber);
            new Ui()
                .On<ChooseFileInFolder>(d => Ui.Click(d, "btnCancel"))
                .Run(() => grabber.StartGrab());

            // Cancelling the chooser does not end StartGrab with an exception; the outcome reaches
            // the viewer as a line of text.
            received.WaitFor(">>> No file selected");
        }

        [Fact]
        public void SocketGrabber_ReceivesUdpInDefaultEncoding()
        {
            int port = Ui.FreePort();
            SocketGrabber grabber = new SocketGrabber();
            grabber.Config["socketGrabber.protocol"] = "UDP";
            grabber.Config["socketGrabber.ipAddress"] = "127.0.0.1";
            grabber.Config["socketGrabber.portNumber"] = port.ToString();
            grabber.Config["socketGrabber.encoding"] = "Default";
            Ui.Received received = new Ui.Received(grabber);
            using (grabber)
            using (UdpClient client = new UdpClient())
            {
                grabber.StartGrab();
                // The pause lets the listener bind before the empty datagram described below is
                // sent.
                Thread.Sleep(500);
                // An empty datagram restarts the listener, which must bind the port again.
                client.Send(new byte[0], 0, "127.0.0.1", port);
                byte[] datagram = Encoding.Default.GetBytes("udp line\n");
                // Datagrams are re-sent every 100 ms for up to 5 seconds (50 × 100 ms). UDP drops
                // those that arrive while no socket is bound, and the loop stops as soon as one
                // gets through.
                for (int i = 0; i < 50 && !received.Filtered.Contains("udp line"); i++)
                {
                    client.Send(datagram, datagram.Length, "127.0.0.1", port);
                    Thread.Sleep(100);
                }
                received.WaitFor("udp line");
                // The viewer caption is the protocol followed by address:port.
                Assert.Equal("UDP 127.0.0.1:" + port, grabber.TextForViewer);
            }
            // The empty datagram left no socket behind once the grabber is disposed.
            Assert.DoesNotContain(System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners(), e => e.Port == port);
        }

        [Fact]
        public void SocketGrabber_ReportsAPortInUse()
        {
            // Port 0 lets the system choose a free port, and the started TcpListener then keeps it
            // occupied for the grabber to collide with.
            TcpListener busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            SocketGrabber grabber = new SocketGrabber();
            grabber.Config["socketGrabber.ipAddress"] = "127.0.0.1";
            // No protocol key is set, so the grabber tries its default protocol on the occupied
            // port.
            grabber.Config["socketGrabber.portNumber"] = ((IPEndPoint)busy.LocalEndpoint).Port.ToString();
            Ui.Received received = new Ui.Received(grabber);
            try
            {
                using (grabber)
                {
                    grabber.StartGrab();
                    // The failed bind is reported as text raised to the viewer, not as an
                    // exception from StartGrab.
                    received.WaitFor("grabber didn't start!");
                }
            }
            finally
            {
                // In finally, the port is freed even when the wait above fails.
                busy.Stop();
            }
        }

        [Fact]
        public void SerialPortGrabberCfg_ShowsAndReturnsTheSettings()
        {
            SerialPortGrabber grabber = new SerialPortGrabber();
            // All settings are stored as strings: enum members by name, numbers and booleans in
            // their ToString form.
            grabber.Config["serialPortGrabber.portName"] = "/dev/ttyS1";
            grabber.Config["serialPortGrabber.portBaudRate"] = "19200";
            grabber.Config["serialPortGrabber.portParity"] = "Even";
            grabber.Config["serialPortGrabber.portStopBits"] = "Two";
            grabber.Config["serialPortGrabber.portDataBits"] = "7";
            grabber.Config["serialPortGrabber.portDtrEnabled"] = "True";
            grabber.Config["serialPortGrabber.encoding"] = "ASCII";
            new Ui()
                .On<SerialPortGrabberCfg>(d =>
                {
                    // The dialog shows the stored values before anything is edited; RTS is
                    // unchecked because its key was never set.
                    Assert.Equal("/dev/ttyS1", d.PortName);
                    Assert.Equal("Even", Ui.Get<ComboBox>(d, "cmbParity").Text);
                    Assert.Equal("Two", Ui.Get<ComboBox>(d, "cmbStopBits").Text);
                    Assert.Equal(7, Ui.Get<NumericUpDown>(d, "nupDataBits").Value);
                    Assert.True(Ui.Get<CheckBox>(d, "chkDTREnabled").Checked);
                    Assert.False(Ui.Get<CheckBox>(d, "chkRTSEnabled").Checked);
                    Ui.Get<ComboBox>(d, "cmbPortName").Text = "/dev/ttyS0";
                    Ui.Get<ComboBox>(d, "cmbPortBaudRate").Text = "9600";
                    Ui.Get<CheckBox>(d, "chkRTSEnabled").Checked = true;
                    Ui.Click(d, "btnOk");
                })
                .Run(() => grabber.ShowConfigDialog());

            // The caption is built from the edited port name and baud rate as "name @ baud".
            Assert.Equal("/dev/ttyS0 @ 9600", grabber.TextForViewer);
            // The settings left untouched in the dialog must come back unchanged. RTS, newly
            // checked, is stored as "True".
            Assert.Equal("Even", grabber.Config["serialPortGrabber.portParity"]);
            Assert.Equal("Two", grabber.Config["serialPortGrabber.portStopBits"]);
            Assert.Equal("7", grabber.Config["serialPortGrabber.portDataBits"]);
            Assert.Equal("True", grabber.Config["serialPortGrabber.portRtsEnabled"]);
            Assert.Equal("ASCII", grabber.Config["serialPortGrabber.encoding"]);
        }

        [Fact]
        public void GrabFilters_LastMatchDecidesUnlessStopHere()
        {
            string path = Ui.LogFile(Ui.TempDir(), "filters.log", "");
            FileGrabber grabber = FileGrabberOn(path);
            // Filters are tried in list order. Trace of the five lines: "plain" matches none and
            // is kept, while "noise" is discarded by the first filter. "noise keep drop" matches
            // noise, then keep, whose StopHere skips the drop filter, so keep's default action
            // decides and the line survives. "plain drop" is discarded by the drop filter, and
            // "end" is kept.
            grabber.GrabFilters.Add(new GrabFilter { QueryString = "*noise*", MatchAction = GrabAction.Discard });
            GrabFilter keep = new GrabFilter { QueryString = "*keep*", AfterMatchAction = GrabAfterMatchAction.StopHere };
            // "*keep*" is no regular expression: the change is refused and the filter keeps working.
            Assert.Throws<ArgumentException>(() => keep.IsRegularExpression = true);
            grabber.GrabFilters.Add(keep);
            grabber.GrabFilters.Add(new GrabFilter { QueryString = "*drop*", MatchAction = GrabAction.Discard });
            Ui.Received received = new Ui.Received(grabber);
            using (grabber)
            {
                grabber.StartGrab();
                // The pause lets the grabber start on the empty file before the whole batch is
                // appended in one write.
                Thread.Sleep(1000);
                File.AppendAllText(path, "plain\r\nnoise\r\nnoise keep drop\r\nplain drop\r\nend\r\n");
                received.WaitFor("end");
            }

            Assert.Equal("plain\r\nnoise keep drop\r\nend\r\n", received.Filtered);
            // Unfiltered still carries every line, including the ones the filters dropped.
            Assert.Equal("plain\r\nnoise\r\nnoise keep drop\r\nplain drop\r\nend\r\n", received.Unfiltered);
        }

        [Fact]
        public void Grabber_HoldsAnUnfinishedLineAndRaisesBlocksOf500Rows()
        {
            string path = Ui.LogFile(Ui.TempDir(), "blocks.log", "");
            FileGrabber grabber = FileGrabberOn(path);
            // A viewer slow to take the first block still gets the blocks in order.
            grabber.NewStringIncoming += delegate(object s, NewStringIncomingEventArgs e)
            {
                // Only the first block starts with "row 0", so only the first delivery is slowed.
                if (e.IncomingString.StartsWith("row 0\r\n"))
                    Thread.Sleep(500);
            };
            Ui.Received received = new Ui.Received(grabber);
            using (grabber)
            {
                grabber.StartGrab();
                Thread.Sleep(1000);
                // One write, so the grabber finds all 1200 rows in one read.
                byte[] rows = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Range(0, 1200).Select(i => "row " + i + "\n")) + "half");
                using (FileStream stream = new FileStream(path, FileMode.Append))
                    stream.Write(rows, 0, rows.Length);
                received.WaitFor("row 1199\r\n");
                // The extra pause gives time for any further block to arrive before the count is
                // checked.
                Thread.Sleep(300);
                // 1200 rows at 500 per block give 500 + 500 + 200, which is three blocks.
                Assert.Equal(3, received.Blocks);
                Assert.Equal(string.Concat(Enumerable.Range(0, 1200).Select(i => "row " + i + "\r\n")), received.Filtered);
                Assert.DoesNotContain("half", received.Filtered);
                // Completing the line releases the held "half" joined with " done" as a single
                // line.
                File.AppendAllText(path, " done\n");
                received.WaitFor("half done\r\n");
            }
        }
    }
}
