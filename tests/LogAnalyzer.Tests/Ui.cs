/*
 * Scripts a running instance of the program for tests. Steps are queued with On, OnMessage,
 * OnFileDialog, Wait and Until, and then Run starts the program while a timer tries the head step
 * every 100 ms. A step is a named predicate: it returns false to be retried and true to be
 * dequeued. A step that throws, or a posted action that throws on a window's thread, records the
 * failure and closes all windows so that the program's message loop ends; Run then rethrows it.
 * Steps have to be queued before Run, which stops pumping once the queue is empty. The static
 * helpers find controls, menus and viewers, create temporary files and ports, and collect grabber
 * output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LogAnalyzer.Controls;
using LogAnalyzer.Dialogs;
using LogAnalyzer.Grabbers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogAnalyzer.Tests
{
    /// <summary>
    /// Drives the program's windows the way a user does. A WinForms timer on the test thread takes
    /// the steps in order: each waits until it can act, then posts its action to the window's own
    /// thread, so an action may open a modal dialog. Run fails when a step is not reached in time.
    /// </summary>
    internal sealed class Ui
    {
        /// <summary>
        /// Pending steps in the order they were queued, each paired with the name that a timeout
        /// reports.
        /// </summary>
        private readonly Queue<KeyValuePair<string, Func<bool>>> _steps = new Queue<KeyValuePair<string, Func<bool>>>();
        private readonly int _seconds;
        /// <summary>
        /// Holds the first failure, whether from a timer tick or a posted action; once it is set,
        /// ticks stop trying steps.
        /// </summary>
        private Exception _failure;

        /// <summary>
        /// seconds bounds the whole run, not each step separately.
        /// </summary>
        public Ui(int seconds = 30)
        {
            _seconds = seconds;
        }

        /// <summary>Acts once on the newest visible form of type T.</summary>
        public Ui On<T>(Action<T> action) where T : Form
        {
            return Step(typeof(T).Name, () =>
            {
                // Hidden forms are skipped, and the last visible form of that type to be opened
                // wins.
                T form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
                if (form == null)
                    return false;
                // Posted rather than called, so this tick returns at once even when the action
                // opens a modal dialog. The dialog's own message loop keeps pumping, so later
                // ticks still fire and can drive it.
                Post(form, () => action(form));
                return true;
            });
        }

        /// <summary>Waits for a message box whose text holds expected, then presses button.</summary>
        public Ui OnMessage(string expected, string button = "OK")
        {
            return Step("message " + expected, () =>
            {
                // The message box is found by its runtime type name, so the step keeps returning
                // false until one is on screen.
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return false;
                // Reads the shown text from the form's non-public msgbox_text field by reflection.
                string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                // A mismatch throws inside the tick, which fails the run at once instead of
                // waiting for the deadline.
                Assert.Contains(expected, text);
                Post(box, () => box.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick());
                return true;
            });
        }

        /// <summary>Types path into the open file dialog and presses its accept button.</summary>
        public Ui OnFileDialog(string path)
        {
            return Step("file dialog", () =>
            {
                Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().Name == "DialogForm");
                if (dlg == null)
                    return false;
                Post(dlg, () =>
                {
                    // The path goes into the only combo box that is not a drop-down list, since
                    // Single rejects zero or several such boxes.
                    dlg.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
                    // Accepts either caption, so the same step serves both save and open dialogs.
                    dlg.Controls.OfType<Button>().Single(b => b.Text == "Save" || b.Text == "Open").PerformClick();
                });
                return true;
            });
        }

        /// <summary>Gives a grabber that a viewer just started time to reach its source.</summary>
        public Ui Wait(int milliseconds)
        {
            // The end time is set on the first evaluation, so the delay counts from when this step
            // reaches the head of the queue, not from when it was queued.
            DateTime? end = null;
            return Step("wait", () =>
            {
                if (end == null)
                    end = DateTime.Now.AddMilliseconds(milliseconds);
                return DateTime.Now >= end;
            });
        }

        public Ui Until(string what, Func<bool> condition)
        {
            return Step(what, condition);
        }

        /// <summary>Runs the program, then pumps messages until every step is done.</summary>
        public void Run(Action program)
        {
            // One deadline covers all steps: with the default 30 seconds, steps that together take
            // longer fail with the name of the step still pending.
            DateTime deadline = DateTime.Now.AddSeconds(_seconds);
            // A WinForms timer raises Tick on this thread through its message loop, so ticks run
            // both inside the program's own loop and in the DoEvents loop below.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Does nothing after a failure or once all steps are done; the timer keeps ticking
                // until it is disposed.
                if (_failure != null || _steps.Count == 0)
                    return;
                try
                {
                    if (DateTime.Now > deadline)
                        throw new TimeoutException("step not reached: " + _steps.Peek().Key);
                    // A step that returns false stays at the head of the queue and is tried again
                    // on the next tick.
                    if (_steps.Peek().Value())
                        _steps.Dequeue();
                }
                catch (Exception ex)
                {
                    Fail(ex);
                }
            };
            timer.Start();
            try
            {
                // Ui.Start blocks here until the program's run ends; any steps still queued after
                // that are driven by pumping messages by hand.
                program();
                while (_steps.Count > 0 && _failure == null)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
            finally
            {
                timer.Dispose();
            }
            // Rethrown with its original stack trace, so the test reports the assertion or timeout
            // where it actually happened.
            if (_failure != null)
                ExceptionDispatchInfo.Capture(_failure).Throw();
        }

        private Ui Step(string name, Func<bool> step)
        {
            _steps.Enqueue(new KeyValuePair<string, Func<bool>>(name, step));
            return this;
        }

        /// <summary>
        /// BeginInvoke queues the action on the thread that owns target. Exceptions raised there
        /// cannot reach the tick's catch, so they are sent to Fail directly.
        /// </summary>
        private void Post(Control target, Action action)
        {
            target.BeginInvoke(new MethodInvoker(delegate
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Fail(ex);
                }
            }));
        }

        /// <summary>Keeps the first failure and closes every window so the program returns.</summary>
        private void Fail(Exception ex)
        {
            if (_failure == null)
                _failure = ex;
            // ToArray takes a copy because closing forms changes OpenForms. Each close is posted,
            // so it runs on the form's own thread.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                f.BeginInvoke(new MethodInvoker(f.Close));
        }

        #region Helpers

        public static void Start(params string[] args)
        {
            // Runs the program with the given command-line arguments and disposes it once Run
            // returns.
            using (AnalyzerApplication application = new AnalyzerApplication())
                application.Run(args);
        }

        public static T Get<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; Single throws when the name is missing or appears more
            // than once.
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void Click(Control parent, string name)
        {
            Get<Button>(parent, name).PerformClick();
        }

        public static ToolStripMenuItem Menu(Form main, string name)
        {
            // Uses Single over the whole menu tree, so the name must be unique across all levels.
            return MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == name);
        }

        /// <summary>
        /// Walks depth-first, yielding each item before its submenu items. Entries that are not
        /// ToolStripMenuItem, such as separators, are skipped.
        /// </summary>
        public static IEnumerable<ToolStripMenuItem> MenuItems(ToolStripItemCollection items)
        {
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                yield return item;
                foreach (ToolStripMenuItem child in MenuItems(item.DropDownItems))
                    yield return child;
            }
        }

        public static SingleViewer[] Viewers(Form main)
        {
            return main.MdiChildren.OfType<SingleViewer>().ToArray();
        }

        public static Viewer MainViewer(Form main)
        {
            // Requires exactly one open viewer and returns its Viewer control named viewerMain.
            return Get<Viewer>(Viewers(main).Single(), "viewerMain");
        }

        public static ToolStripMenuItem ContextItem(Viewer viewer, string text)
        {
            // Matches the caption as written, mnemonic ampersands included, as in "Clear &All".
            return viewer.DropDownMenu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        public static string TempDir()
        {
            // A new GUID in N format gives a fresh folder name on each call.
            string dir = Path.Combine(Path.GetTempPath(), "la-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string LogFile(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so that
            // another listener can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Sends text to a TCP listener; false while it does not listen yet.</summary>
        public static bool SendTcp(int port, string text)
        {
            try
            {
                // Connecting throws SocketException while nothing listens on the port; this
                // becomes false so an Until step can retry.
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    client.GetStream().Write(data, 0, data.Length);
                    // Keeps the connection open briefly after writing, giving the listener time to
                    // read before the socket closes.
                    Thread.Sleep(200);
                }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>Collects what a grabber raises, from whatever thread raises it.</summary>
        public sealed class Received
        {
            private readonly StringBuilder _filtered = new StringBuilder();
            private readonly StringBuilder _unfiltered = new StringBuilder();
            /// <summary>
            /// Counts filtered events, not characters, and is incremented under the same lock as
            /// the text.
            /// </summary>
            public int Blocks;

            public Received(GrabberBase grabber)
            {
                // Events may be raised on grabber threads, so each handler appends under a lock on
                // this instance, and the getters below take the same lock.
                grabber.NewStringIncoming += delegate(object s, NewStringIncomingEventArgs e)
                {
                    lock (this) { _filtered.Append(e.IncomingString); Blocks++; }
                };
                grabber.NewStringIncomingUnfiltered += delegate(object s, NewStringIncomingEventArgs e)
                {
                    lock (this) _unfiltered.Append(e.IncomingString);
                };
            }

            public string Filtered { get { lock (this) return _filtered.ToString(); } }

            public string Unfiltered { get { lock (this) return _unfiltered.ToString(); } }

            public void WaitFor(string text)
            {
                // Polls every 50 ms up to 200 times, about 10 seconds, then asserts so that a
                // timeout reports the missing text.
                for (int i = 0; i < 200 && !Filtered.Contains(text); i++)
                    Thread.Sleep(50);
                Assert.Contains(text, Filtered);
            }
        }

        #endregion
    }
}
