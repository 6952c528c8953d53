/*
 * Runs the uninstaller as a separate Mono process in a temporary folder and checks what it leaves
 * behind. Each test gets its own folder holding a copy of the executable. The process's PATH
 * starts with a stubs folder found above the test binaries, so programs it launches, such as
 * msiexec, are taken from there. The tests check the product-code file, the log the msiexec
 * program writes, and, through xdotool, the window shown on error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace LogAnalyzer.Tests
{
    /// <summary>
    /// Runs Uninstaller.exe under Mono from a folder of its own, as a user runs it.
    /// </summary>
    public class UninstallerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test has its own folder and copy.
        /// </summary>
        private readonly string _dir = Ui.TempDir();

        public UninstallerTests()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uninstaller.exe"), Path.Combine(_dir, "Uninstaller.exe"));
        }

        private string CodeFile
        {
            get { return Path.Combine(_dir, "product-code.txt"); }
        }

        private Process Start(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "Uninstaller.exe " + arguments);
            info.UseShellExecute = false;
            info.WorkingDirectory = _dir;
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the first ancestor that has a stubs
            // subfolder.
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
                stubs = Path.GetDirectoryName(stubs);
            // Colon-separated, as on Unix, and placed first so that the stubs win over programs of
            // the same name further along PATH.
            info.EnvironmentVariables["PATH"] = Path.Combine(stubs, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            return Process.Start(info);
        }

        private void Run(string arguments)
        {
            // Fails if the process has not exited within 30 seconds.
            using (Process p = Start(arguments))
                Assert.True(p.WaitForExit(30000));
        }

        [Fact]
        public void Prepare_WritesCodeBesideTheExe()
        {
            Run("prepare {11111111-2222-3333-4444-555555555555}");

            Assert.Equal("{11111111-2222-3333-4444-555555555555}", File.ReadAllText(CodeFile).Trim());
        }

        [Fact]
        public void Unprepare_DeletesTheCodeFile()
        {
            Run("prepare {CODE}");
            Run("unprepare");

            Assert.False(File.Exists(CodeFile));
        }

        [Fact]
        public void Remove_StartsMsiexecWithThePreparedCode()
        {
            // The quotes are removed by argument parsing, so the code the test expects later is
            // {A-B}.
            Run("prepare \"{A-B}\"");
            Run("");

            string log = Path.Combine(_dir, "msiexec.log");
            // Polls up to 100 times at 100 ms, because the log may appear after the uninstaller
            // itself has exited.
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Assert.Equal("/x {A-B}", File.ReadAllText(log).Trim());
        }

        [Fact]
        public void Remove_WithoutPreparedCodeShowsError()
        {
            using (Process p = Start(""))
            {
                string found = "";
                // Polls up to 100 times, 200 ms apart, for a window with that title; empty output
                // from xdotool means none has appeared yet.
                for (int i = 0; i < 100 && found.Length == 0; i++)
                {
                    Thread.Sleep(200);
                    Process search = Process.Start(new ProcessStartInfo("xdotool", "search --name \"Log Analyzer Uninstall\"") { UseShellExecute = false, RedirectStandardOutput = true });
                    found = search.StandardOutput.ReadToEnd().Trim();
                    search.WaitForExit();
                }
                // A process still running here shows the uninstaller stayed open on its error
                // window.
                bool stillOpen = !p.HasExited;
                p.Kill();

                Assert.NotEqual("", found);
                Assert.True(stillOpen);
                Assert.False(File.Exists(Path.Combine(_dir, "msiexec.log")));
            }
        }
    }
}
