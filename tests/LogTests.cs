/*
 * Tests the service's log helpers. FileData classifies log file names by their ending, and
 * LogsCleaner.ParseFolder deletes files until a folder fits a size cap. CommonTraceListener
 * filters entries by level and moves earlier runs into numbered files. The extern alias reaches
 * types in the service assembly.
 */
extern alias service;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using service::DockingService;
using service::DockingService.Utils;
using Xunit;

namespace Tests
{
    public class LogTests
    {
        private static readonly string LogsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brabevik", "debug", "logs");

        /// <summary>
        /// The four name patterns are a plain extension, a trailing date, a date plus a number, and
        /// _N before the extension. NumberInName is -1 and DateInName is MinValue when the name
        /// carries none.
        /// </summary>
        [Theory]
        [InlineData("DockingService.log", LogEnding.Extention, -1, null)]
        [InlineData("Evritra.ConnectionManager.txt", LogEnding.Extention, -1, null)]
        [InlineData("DockingService.log.2014-12-15", LogEnding.DateOnly, -1, "2014-12-15")]
        [InlineData("WirelessDock.txt.2014-12-15.1", LogEnding.Date_Number, 1, "2014-12-15")]
        [InlineData("COMLinkManager_2.log", LogEnding.Number, 2, null)]
        public void FileNamesParseByTheirPattern(string name, LogEnding ending, int number, string date)
        {
            // Parsing goes by the name alone: the file is never created.
            var fileData = new FileData(Path.Combine(Path.GetTempPath(), name));

            Assert.True(fileData.ParseFileName());
            Assert.False(fileData.IsIncorrect);
            Assert.Equal(ending, fileData.Ending);
            Assert.Equal(number, fileData.NumberInName);
            Assert.Equal(date == null ? DateTime.MinValue : DateTime.Parse(date), fileData.DateInName);
        }

        /// <summary>
        /// An unknown prefix, or a name with no extension, fails to parse and is marked incorrect.
        /// A _previous name parses and is exempt from deletion.
        /// </summary>
        [Theory]
        [InlineData("Unknown.log", false, false)]
        [InlineData("DockingService", false, false)]
        [InlineData("DockingService_previous.log", true, true)]
        public void UnknownAndPreviousFileNames(string name, bool parsed, bool skipDeletion)
        {
            var fileData = new FileData(Path.Combine(Path.GetTempPath(), name));

            Assert.Equal(parsed, fileData.ParseFileName());
            Assert.Equal(!parsed, fileData.IsIncorrect);
            Assert.Equal(skipDeletion, fileData.SkipDeletion);
        }

        [Theory]
        [InlineData(30)]
        [InlineData(40, "WirelessDock.log.2014-12-15")]
        public void ParseFolderTrimsTheLargestGroupsOldestFirst(int maxLogsSize, params string[] alsoKept)
        {
            // Starts from an empty folder so leftovers from an earlier run cannot change what is
            // deleted.
            var folder = Path.Combine(Path.GetTempPath(), "LogsCleanerTest");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }

            // A subfolder with a file inside, which the cleaner is expected to remove.
            Directory.CreateDirectory(Path.Combine(folder, "localhost"));
            File.WriteAllText(Path.Combine(folder, "localhost", "log_1"), "old");
            var files = new[]
            {
                "DockingService.log", "DockingService_1.log", "DockingService.log.2015-01-01", "DockingService.log.2014-12-15",
                "WirelessDock.log", "WirelessDock_1.log", "WirelessDock.log.2014-12-15", "DockingService_previous.log", "notes.bin"
            };
            // Each file is 7 MiB. Besides the _previous file, the expected result keeps 4 files
            // (28 MiB) at a cap of 30 and 5 files (35 MiB) at 40.
            foreach (var file in files)
            {
                using (var stream = File.Create(Path.Combine(folder, file)))
                {
                    stream.SetLength(7 * 1024 * 1024); // sparse
                }
            }

            // ParseFolder reads these static settings, so they are set before each call.
            LogsCleaner.TracerInstance = new Tracer("LogsCleanerTest");
            LogsCleaner.MaxLogsSize = maxLogsSize;
            LogsCleaner.ParseFolder(folder);

            var left = Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(f => f);
            var kept = new[] { "DockingService.log", "DockingService_1.log", "DockingService_previous.log", "WirelessDock.log", "WirelessDock_1.log" };
            // Anything not listed must be gone, including notes.bin and the localhost folder. At a
            // cap of 40 the dated WirelessDock file survives while every dated DockingService file
            // is deleted.
            Assert.Equal(kept.Concat(alsoKept).OrderBy(f => f), left);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ListenerWritesTheLevelsItLetsThroughAndKeepsPreviousLogs()
        {
            Directory.CreateDirectory(LogsFolder);
            // Clears earlier test logs so the numbered files checked below come only from this
            // run.
            foreach (var old in Directory.GetFiles(LogsFolder, "ListenerTest*"))
            {
                File.Delete(old);
            }

            // Three runs each build a new listener under the same name. The final checks expect
            // run 3 in ListenerTest.log, run 2 in _1 and run 1 in _2.
            for (var run = 1; run <= 3; run++)
            {
                using (var config = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DockingService.exe.config")))
                {
                    // With level Warning, errors and warnings are written, while information
                    // entries and WriteLine text are not.
                    var listener = new CommonTraceListener("ListenerTest", TraceLevel.Warning, "ListenerTest", 3, config);
                    listener.TraceEvent(null, "test", TraceEventType.Error, 0, "error " + run);
                    listener.TraceEvent(null, "test", TraceEventType.Warning, 0, "warning {0}", run);
                    listener.TraceEvent(null, "test", TraceEventType.Information, 0, "information " + run);
                    listener.WriteLine("debug " + run);
                }
            }

            var log = File.ReadAllText(Path.Combine(LogsFolder, "ListenerTest.log"));
            Assert.Contains("ERROR error 3", log);
            // Level tags are padded to one width, hence two spaces after WARN.
            Assert.Contains("WARN  warning 3", log);
            Assert.DoesNotContain("information 3", log);
            Assert.DoesNotContain("debug 3", log);
            Assert.Contains("error 2", File.ReadAllText(Path.Combine(LogsFolder, "ListenerTest_1.log")));
            Assert.Contains("error 1", File.ReadAllText(Path.Combine(LogsFolder, "ListenerTest_2.log")));
        }
    }
}
