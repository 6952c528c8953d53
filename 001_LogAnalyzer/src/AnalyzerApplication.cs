/*
 * Owns one main form for its lifetime: Run loads any given files into it and then shows it
 * modally, and Dispose releases it.
 */
using System;

using LogAnalyzer.Dialogs;

namespace LogAnalyzer
{
    public class AnalyzerApplication : IDisposable
    {
        private Main _mainForm;

        public AnalyzerApplication()
        {
            _mainForm = new Main();
        }

        public void Run()
        {
            Run(null);
        }

        public void Run(string[] args)
        {
            // Null, as passed by Run(), skips loading.
            if (args != null)
                _mainForm.LoadFiles(args);

            _mainForm.ShowDialog();
        }

        public void Dispose()
        {
            _mainForm.Dispose();
        }
    }
}
