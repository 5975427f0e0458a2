/*
 * Keeps the shared log folder under a size limit on a repeating timer. Start runs one cleanup at
 * once on the thread pool and then again every Interval minutes; each run sums the sizes of the
 * files directly in the folder and does nothing while that total in megabytes is below
 * MaxLogsSize. Above the limit, ParseFolder parses every name with FileData, CalculateOrder ranks
 * each pattern's files from newest to oldest, MarkToDelete marks the oldest files of the fullest
 * groups until the known logs fit, and DeleteFiles removes marked and unrecognized files plus the
 * subdirectories. All state is static, and TracerInstance must be set before Start because every
 * log line goes through it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;

namespace DockingService.Utils
{
    public enum LogEnding
    {
        Extention,
        DateOnly,
        Date_Number,
        Number,
        UnderscoreKeywordExtension
    }

    public class LogsCleaner
    {
        public static int Interval { get; set; }

        /// <summary>
        /// Each entry is a regular expression fragment, hence the escaped dots; an entry's index is
        /// what FileData.PatternIndex stores and CalculateOrder groups by, so reordering changes
        /// which pattern claims a name.
        /// </summary>
        public static List<string> Patterns = new List<string> 
        {
            "ConnectionManager\\.WBEService",
            "DockingService",
            "D5000WirelessDock",
            "WirelessDock",
            "Evritra\\.ConnectionManager",
            "Solvimex\\.ConnectionManager",
            "Alritra\\.Wings",
            "COMLinkManager",
            "wpa_supplicant\\-log",
            "ConnectionManager"
        };

        public static bool IsRunning
        {
            get { return _timer != null && _timer.Enabled; }
        }

        public static int MaxLogsSize { get; set; }

        public static Tracer TracerInstance { get; set; }

        private static System.Timers.Timer _timer = null;

        public static void Start()
        {
            // Any previous timer is stopped and disposed, so repeated Start calls, as from Main
            // and OnStart, leave a single timer.
            if (_timer != null)
            {
                if (_timer.Enabled)
                {
                    _timer.Stop();
                }
                _timer.Dispose();
            }

            _timer = new System.Timers.Timer();

            // The first cleanup runs immediately instead of waiting a full interval.
            ThreadPool.QueueUserWorkItem(StartCleaningLogsFolder);

            _timer.Elapsed += TimerElapsed;
            // An Interval of 30 gives 30 * 60 * 1000 = 1,800,000 ms.
            _timer.Interval = Interval * 60 * 1000; // in min
            _timer.AutoReset = true;

            _timer.Start();
            WriteLog("Timer started.");
        }

        public static void Stop()
        {
            if (_timer != null)
            {
                if (_timer.Enabled)
                {
                    _timer.Stop();
                }
                _timer.Dispose();
            }
        }

        private static void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            WriteLog("Timer elapsed");
            // The cleanup is pushed to the thread pool so the timer callback returns at once.
            ThreadPool.QueueUserWorkItem(StartCleaningLogsFolder);
        }

        private static void StartCleaningLogsFolder(object arg)
        {
            try
            {
                // Only files directly in this folder are summed; the contents of subdirectories do
                // not count toward the limit but are still deleted once a cleanup proceeds.
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brabevik", "debug", "logs");
                if (!Directory.Exists(directory))
                {
                    WriteLog("Doesn't exist path: " + directory);
                    return;
                }

                var files = Directory.GetFiles(directory);
                List<FileInfo> filesInfo = files.Select(fileName => new FileInfo(fileName)).ToList();
                long sumFilesLength = filesInfo.Sum(fileInfo => fileInfo.Length);
                // Bytes to megabytes: 157,286,400 bytes gives 150, which with a MaxLogsSize of 100
                // goes on to ParseFolder.
                double dir_size = sumFilesLength / 1024f / 1024f;

                if (dir_size < MaxLogsSize)
                {
                    WriteLog(string.Format(" Logs size is {0} which is less then allowed maximum {1}",dir_size,MaxLogsSize));
                    return;
                }

                ParseFolder(directory);
            }
            catch (Exception e)
            {
                // A failure ends only this run; the timer keeps firing.
                WriteLog(e.ToString());
                return;
            }
        }

        /// <summary>
        /// It can be called on its own: it skips the size check in StartCleaningLogsFolder and
        /// always reaches DeleteFiles, which removes unrecognized files even when nothing gets
        /// marked.
        /// </summary>
        public static List<FileData> ParseFolder(string folderPath)
        {
            string[] fileEntries = Directory.GetFiles(folderPath);

            List<FileData> result = new List<FileData>();
            FileData fileData;
            foreach (string fileName in fileEntries)
            {
                fileData = new FileData(fileName);
                fileData.ParseFileName();        
                result.Add(fileData);
            }

            var sortedGroups = CalculateOrder(result);
            MarkToDelete(sortedGroups);
            DeleteFiles(result, folderPath);

            return result;
        }

        /// <summary>
        /// Builds one group per pattern, even an empty one, keyed by the list itself with the
        /// group's total bytes as the value.
        /// </summary>
        private static Dictionary<List<FileData>, long> CalculateOrder( IEnumerable<FileData> result)
        {
            WriteLog(string.Format("CalculatingOrder for {0} elements", result.Count()));
            Dictionary<List<FileData>, long> sortedGroups = new Dictionary<List<FileData>, long>();

            for (int i = 0; i < Patterns.Count(); i++)
            {
                var order = 0;
                var index = i;
                // Incorrect, skipped and _previous files are left out, so they never count toward
                // the size MarkToDelete compares.
                var groupByLogName = result.Where(j => j.PatternIndex == index && !j.IsIncorrect && !j.SkipCalculation && !j.SkipDeletion).ToList();

                // Order continues across three passes: plain-extension files first, then numbered
                // ones by ascending number, then dated ones newest first with ties broken by
                // number. For example, X.log, X_1.log, X_2.log and two dated files get orders 1, 2
                // and 3, then 4 for the newer date and 5 for the older.
                var group = groupByLogName.Where(j => j.Ending == LogEnding.Extention);
                foreach (FileData g in group)
                {
                    g.Order = ++order;
                }

                group = groupByLogName.Where(j => j.Ending == LogEnding.Number)
                                      .OrderBy(j => j.NumberInName);

                foreach (FileData g in group)
                {
                    g.Order = ++order;
                }

                group =
                    groupByLogName.Where(j => j.Ending == LogEnding.Date_Number || j.Ending == LogEnding.DateOnly)
                                  .OrderByDescending(j => j.DateInName).ThenBy(j => j.NumberInName);

                foreach (FileData g in group)
                {
                    g.Order = ++order;
                }

                // Sorted by Order so the last element is the one ranked oldest, which MarkToDelete
                // relies on.
                List<FileData> orderedByGroup = groupByLogName.OrderBy(j => j.Order).ToList();
                sortedGroups.Add(orderedByGroup, orderedByGroup.Sum(j => j.FileInfo.Length));
            }

            return sortedGroups;
        }

        private static void MarkToDelete(Dictionary<List<FileData>, long> sortedGroups)
        {
            WriteLog(string.Format("MarkToDelete for {0} groups",sortedGroups.Count()));
            // Only grouped files are summed here, so the size compared to MaxLogsSize excludes
            // incorrect and skipped files, even though they counted in the earlier folder check.
            long sumLogsSize = sortedGroups.Sum(j => j.Value);
            double dir_size = sumLogsSize / 1024f / 1024f;
            while (MaxLogsSize < dir_size)
            {
                KeyValuePair<List<FileData>, long> maxItem = new KeyValuePair<List<FileData>, long>();
                int maxGroupCount = 0;
                // Picks the group with the most unmarked files, and strict greater-than keeps the
                // earlier pattern on a tie. With counts 5, 3 and 5 the first group loses one file,
                // leaving 4, 3 and 5, so the third group is picked next.
                foreach (var pair in sortedGroups)
                {
                    var currentGroupCount = pair.Key.Count(i => !i.MarkedToDelete);
                    if (currentGroupCount > maxGroupCount)
                    {
                        maxGroupCount = currentGroupCount;
                        maxItem = pair;
                    }
                }

                // Every grouped file is already marked yet the total is still over the limit, so
                // the loop stops instead of spinning.
                if (maxGroupCount == 0)
                {
					return;
                }

                // The last unmarked entry is the lowest-ranked one, so the oldest dated files go
                // first and the plain current log goes last.
                var fileData = maxItem.Key.LastOrDefault(i => !i.MarkedToDelete);
                if (fileData == null)
                {
	                return;
                }
                fileData.MarkedToDelete = true;
                // Only this group's value is reduced; the total is then summed again from all
                // groups to test the limit.
                sortedGroups[maxItem.Key] -= fileData.FileInfo.Length;
                sumLogsSize = sortedGroups.Sum(j => j.Value);
                dir_size = sumLogsSize / 1024f / 1024f;
            }
        }

        static void DeleteFiles(IEnumerable<FileData> files, string folderPath)
        {
            WriteLog(string.Format("Start deletion of files at: {0}", DateTime.Now));
            foreach (FileData file in files)
            {
                try
                {
                    // Checked before the other flags so _previous files are never deleted.
                    if (file.SkipDeletion)
                    {
                        continue;
                    }

                    if (file.IsIncorrect || file.MarkedToDelete)
                    {
                        file.FileInfo.Delete();
                    }
                }
                catch (Exception e)
                {
                    WriteLog(e.ToString());
                }
            }
            /*
             * it's need to function because of old setting folder
             * \logs\localhost\security_log\log_xxxxxxxx
             */
            var directories = Directory.GetDirectories(folderPath);
            // Each subdirectory loses its top-level files and is then removed; Directory.Delete
            // without recursion throws if anything remains, and that error is only logged.
            foreach (var directory in directories)
            {
                try
                {
                    var fsEntries = Directory.GetFiles(directory);
                    foreach (var fse in fsEntries)
                    {
                        File.Delete(fse);
                    }
                    Directory.Delete(directory);
                }
                catch (Exception e)
                {
                    WriteLog(e.ToString());
                }
            }
            WriteLog(string.Format("Finish deletion of files at: {0}", DateTime.Now));
        }

        private static void WriteToOutput(List<FileData> files)
        {
            System.Diagnostics.Trace.WriteLine("---------------------------------------");
            foreach (FileData fileData in files)
            {
                System.Diagnostics.Trace.WriteLine(string.Format( "{0} {1} _____" +
                                                        "MarkedToDelete: {2}; ", 
                                                        fileData.Order, 
                                                        fileData.FileInfo.FullName, 
                                                        fileData.MarkedToDelete));
            }
        }

        private static void WriteLog(string message)
        {
            TracerInstance.WriteDebugLog(string.Format(" LogsCleaner - {0}", message));
        }
    }
}
