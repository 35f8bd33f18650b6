/*
 * Exercises the process-wide Log: file logging to a folder read from the registry, clearing and
 * disabling that log, and sending entries to a test logger instead. Each file test points the
 * registry value at a fresh temp folder only while the Log instance is created, then restores it.
 * A nested subclass resets the shared instance so that a test can see what happens when a clearing
 * call comes first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Obnenex.OM.Logging;
using Xunit;

namespace Libraries.Tests
{
    /// <summary>
    /// Log is one process-wide instance, so all of its tests are in this class (run one at a time).
    /// </summary>
    public class LogTests
    {
        /// <summary>
        /// Prefix of each log line: a date and a millisecond time, a tab, a possibly negative
        /// integer in parentheses, and a tab; the category in brackets and the message follow.
        /// </summary>
        private const string ENTRY = @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\t\(-?\d+\)\t";

        [Fact]
        public void WritesCategoriesToTheFileThenClearsAndDisables()
        {
            // The folder comes from HKLM\Software\Obnenex\LoggingPath, read by Initialize.
            string folder = Path.Combine(Path.GetTempPath(), "LogTests." + Guid.NewGuid().ToString("N"));
            InLoggingPath(folder, () => Log.Initialize("LibrariesTests"));
            string file = Log.GetLogFullFileName();
            Assert.Equal(Path.Combine(folder, "LibrariesTests.log"), file);

            Log.Info("info {0}", 1);
            Log.Error("error {0}", 2);

            string[] lines;
            // Sharing ReadWrite and Delete lets this read open the file even while another handle
            // has it open for writing or deletion.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                lines = reader.ReadToEnd().TrimEnd().Split('\n');
            Assert.Matches(ENTRY + @"\[Info\]\tinfo 1\r?$", lines[lines.Length - 2]);
            Assert.Matches(ENTRY + @"\[Error\]\terror 2\r?$", lines[lines.Length - 1]);

            Log.ClearLog();
            Assert.False(File.Exists(file));

            Log.DisabledMode();
            Log.Error("dropped");
            // Once the log is disabled, an error entry does not recreate the deleted file.
            Assert.False(File.Exists(file));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ClearLogAsTheFirstCallLeavesALogThatWrites()
        {
            string folder = Path.Combine(Path.GetTempPath(), "LogTests." + Guid.NewGuid().ToString("N"));
            NoLog.Forget();
            // ClearLog is the first call on the reset instance, so it is the call that creates the
            // Log under the temp folder.
            InLoggingPath(folder, Log.ClearLog);
            string file = Log.GetLogFullFileName();
            Assert.False(File.Exists(file));

            Log.Error("after clear");
            // Writing after the clear creates the file again.
            Assert.True(File.Exists(file));
            Log.ClearLog();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TestModeRoutesEntriesToItsLogger()
        {
            var logger = new RecordingLogger();
            Log.TestMode(logger);

            Log.Warning("warning {0}", 3);

            // The logger gets severity Information and category Warning, with the text unformatted
            // and its arguments passed separately.
            Assert.Equal("Information Warning warning {0} 3", Assert.Single(logger.Entries));
        }

        /// <summary>
        /// Runs start (which creates the Log) with HKLM\Software\Obnenex\LoggingPath set to folder.
        /// </summary>
        private static void InLoggingPath(string folder, Action start)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Obnenex"))
            {
                object previous = key.GetValue("LoggingPath");
                key.SetValue("LoggingPath", folder);
                // Mono reads "Software\Obnenex\" (Log's spelling) through a handle of its own that
                // sees only what is on disk.
                key.Flush();
                try
                {
                    start();
                }
                finally
                {
                    // Restoring the value in finally keeps a failing start from leaving the
                    // machine's logging path pointed at the temp folder.
                    if (previous == null) key.DeleteValue("LoggingPath");
                    else key.SetValue("LoggingPath", previous);
                }
            }
        }

        /// <summary>Drops the process-wide instance, as at the start of a program.</summary>
        private class NoLog : Log
        {
            public static void Forget()
            {
                // Setting the shared field to null makes the test's next Log call start with no
                // instance.
                s_instance = null;
            }
        }

        private class RecordingLogger : TestableLog.ILogger
        {
            public readonly List<string> Entries = new List<string>();

            public void WriteEntry(TraceEventType severity, LoggingCategory cat, string text, params object[] list)
            {
                // Records each entry as severity, category, raw text and arguments, all joined by
                // spaces.
                Entries.Add(string.Join(" ", severity, cat, text, string.Join(" ", list)));
            }
        }
    }
}
