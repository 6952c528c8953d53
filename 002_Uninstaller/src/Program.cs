/*
 * Uninstaller that records an installer product code and later hands it to Windows Installer for
 * removal. Run with "prepare <code>", it writes the code to a text file beside the executable;
 * "unprepare" deletes that file. Run with no arguments, it reads the code back and starts msiexec
 * to uninstall. The calls must happen in that order, because removal depends on the file that
 * prepare writes. Failures appear in error message boxes rather than as exit codes.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace Uninstaller {
    static class Program {
        /// <summary>
        /// The file sits in Application.StartupPath, and its first line holds the product code.
        /// </summary>
        const String PRODUCT_CODE_FILE = "product-code.txt";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main (String[] args) {
            // No arguments selects the removal path, which skips the prepare/unprepare switch.
            if (args.Length == 0) {
                RemoveApp();
                return;
            }

            try {
                // A first argument other than these two matches no case and exits silently.
                switch (args[0]) {
                    case "prepare":
                        // With no second argument this throws, and the outer catch shows it.
                        PrepareUninstall(args[1]);
                        break;

                    case "unprepare":
                        UnprepareUninstall();
                        break;
                }
            } catch (Exception ex) {
                MessageBox.Show(String.Format("Exception preparing uninstall:\r\n\r\n[{0}]\r\n{1}", ex.GetType(), ex.Message), "Log Analyzer Install", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            Application.Exit();
        }

        private static void PrepareUninstall (string productCode) {
            try {
                var productCodeFile = Path.Combine(Application.StartupPath, PRODUCT_CODE_FILE);
                // StreamWriter overwrites any existing file, so a repeated prepare keeps only the
                // latest code.
                using (var writer = new StreamWriter(productCodeFile)) {
                    writer.WriteLine(productCode);
                    writer.Flush();
                }
            } catch (Exception ex) {
                MessageBox.Show(String.Format("Exception preparing uninstall:\r\n\r\n[{0}]\r\n{1}", ex.GetType(), ex.Message), "Log Analyzer Install", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void UnprepareUninstall () {
            try {
                var productCodeFile = Path.Combine(Application.StartupPath, PRODUCT_CODE_FILE);
                // File.Delete does not throw when the file is already absent.
                File.Delete(productCodeFile);
            } catch (Exception ex) {
                MessageBox.Show(String.Format("Exception unpreparing uninstall:\r\n\r\n[{0}]\r\n{1}", ex.GetType(), ex.Message), "Log Analyzer Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void RemoveApp () {
            try {
                var productCodeFile = Path.Combine(Application.StartupPath, PRODUCT_CODE_FILE);
                String productCode = null;
                // A missing file throws here and is reported below; an empty file yields a null
                // code.
                using (var reader = new StreamReader(productCodeFile)) {
                    productCode = reader.ReadLine();
                }

                var exePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msiexec.exe");
                var info = new ProcessStartInfo();
                info.FileName = exePath;
                // Quotes are stripped so the code stays one quoted argument: abc gives /x "abc",
                // and null gives /x "".
                info.Arguments = "/x \"" + (productCode ?? String.Empty).Replace("\"", String.Empty) + "\"";
                info.CreateNoWindow = true;
                // Process.Start does not wait for msiexec, so this returns as soon as it launches.
                Process.Start(info);
            } catch (Exception ex) {
                MessageBox.Show(String.Format("Exception uninstalling Log Analyzer:\r\n\r\n[{0}]\r\n{1}", ex.GetType(), ex.Message), "Log Analyzer Uninstall", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
