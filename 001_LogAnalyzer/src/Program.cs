/*
 * Entry point: it enables visual styles, then runs an AnalyzerApplication with the command-line
 * arguments on an STA thread, disposing it when Run returns.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace LogAnalyzer
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();

            using (AnalyzerApplication application = new AnalyzerApplication())
            {
                application.Run(args);
            }
        }

        /// <summary>
        /// Returns the first other process with the same name but a different id, or null if none
        /// is found.
        /// </summary>
        private static Process GetRunningInstance()
        {
            Process current = Process.GetCurrentProcess();

            foreach (Process process in Process.GetProcesses())
            {
                if (process.Id != current.Id && process.ProcessName == current.ProcessName)
                {
                    return process;
                }
            }

            return null;
        }
    }
}
