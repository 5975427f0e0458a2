/*
 * Holds one log file together with what its name reveals, and decides from the name alone whether
 * LogsCleaner may group it, must skip it or may delete it. ParseFileName matches the name against
 * each entry of LogsCleaner.Patterns in turn and records the pattern index, any date and number
 * found in the name, and which ending form it has. LogsCleaner later reads these flags:
 * IsIncorrect and MarkedToDelete lead to deletion, SkipDeletion protects a file, and Order ranks
 * files within one pattern.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DockingService.Utils
{
    public class FileData
    {
        public FileInfo FileInfo { get; set; }

        public DateTime DateInName { get; set; }

        /// <summary>
        /// -1 means no number was found in the name.
        /// </summary>
        public int NumberInName { get; set; }

        /// <summary>
        /// Index into LogsCleaner.Patterns, or -1 while the name matches no pattern.
        /// </summary>
        public int PatternIndex { get; set; }

        public bool IsIncorrect { get; set; }

        public bool MarkedToDelete { get; set; }

        public bool SkipDeletion { get; set; }

        /// <summary>
        /// Excludes the file from grouping in CalculateOrder; ParseFileName never sets it.
        /// </summary>
        public bool SkipCalculation { get; set; }

        public LogEnding Ending { get; set; }

        /// <summary>
        /// Rank within its pattern group, assigned by CalculateOrder starting at 1; files outside
        /// any group keep 0.
        /// </summary>
        public int Order { get; set; }

        public FileData(FileInfo fileInfo)
        {
            this.FileInfo = fileInfo;
            InitFields();
        }

        public FileData(string fileName)
        {
            FileInfo = new FileInfo(fileName);
            InitFields();
        }

        public FileData()
        {
            InitFields();
        }

        /// <summary>
        /// Shared by every constructor so all three start from the same defaults, with Ending set
        /// to the plain extension form.
        /// </summary>
        private void InitFields()
        {
            DateInName = DateTime.MinValue;
            NumberInName = -1;
            PatternIndex = -1;
            IsIncorrect = false;
            MarkedToDelete = false;
            SkipDeletion = false;
            SkipCalculation = false;
            Ending = LogEnding.Extention;
        }

        /*
        * Result:
        * Fills Properties: PatternIndex, DateInName, NumberInName, IsIncorrect
        * 
        * Summary:
        * logs can be of kind(pattern):
        * 9'.log', 0000'.txt'
        * 9'.log.2014-12-15', 0000'.txt.2014-12-15'
        * 9'.log.2014-12-15.1', 0000'.txt.2014-12-15.1'
        * 9'_1.log', 0000'_1.txt'
        * 
        * this method tries to figure out what pattern the file has  and which data it contains: 
        * '.log', 2014-12-15, 1, _1
        * 
        * One file can contain from 1 to 3 of these properies at the same time
        * Patterns: Properties:
        *  '.log'             '.log'
        *  '.log.2014-12-15'  '.log' and date
        *  '.log.2014-12-15.1'  '.log' and date and number
        *  '_1.log'           '.log' and number
        * 
        * Patterns are determined:
        * in list LogsCleaner.Patterns
        * 
        * Log's name is not limited:
        * 'WBEService.Client.log'
        * '##SEAGATE_DDM##.0000.txt'
        */
        public bool ParseFileName()
        {
            if (FileInfo == null)
            {
                IsIncorrect = true;
                return false;
            }

            string fileName = FileInfo.Name;
            var extention = Path.GetExtension(fileName);
            var patternName = string.Empty;

            // A name with no dot, or one ending in a dot, has no extension and is treated as
            // incorrect, which makes it deletable.
            if (string.IsNullOrEmpty(extention))
            {
                IsIncorrect = true;
                return false;
            }

            // The extension is the text after the last dot, so for a dated or numbered name it is
            // the date or trailing number rather than log or txt; patternName is only used for the
            // _previous check.
            patternName = fileName.Substring(0 , fileName.Length - extention.Length);

            if (patternName.Contains("_previous"))
            {
                // Such files are kept: PatternIndex stays -1 but IsIncorrect stays false, and
                // DeleteFiles checks SkipDeletion before anything else.
                SkipDeletion = true;
                return true;
            }
      
            // Patterns are tried in list order and the first hit wins; because the expressions are
            // not anchored at the start, a shorter entry such as the last one could also match
            // names meant for earlier ones, so more specific entries must come first.
            for (int i = 0; i < LogsCleaner.Patterns.Count(); ++i)
            {
                var pattern = LogsCleaner.Patterns[i];

                // For each pattern the four forms are tested from most to least specific, and the
                // first match ends the whole loop. For example, with DockingService_2.log the
                // first two forms need a date and fail, the third captures 2, so NumberInName
                // becomes 2 and Ending becomes Number.
                var regString = pattern + "\\.[log|txt]+\\.(\\d{4}-\\d\\d-\\d\\d)$";
                var matches = Regex.Matches(fileName, regString);
                // A group count of 2 is the whole match plus the single date capture.
                if (matches.Count == 1 && matches[0].Groups.Count == 2)
                {
                    PatternIndex = i;

                    DateTime tempDate;
                    if (DateTime.TryParse(matches[0].Groups[1].Value, out tempDate))
                    {
                        this.DateInName = tempDate;
                    }
                    else
                    {
                        // A date-shaped but unparsable value keeps the pattern index yet marks the
                        // file incorrect, so it is left out of ordering and deleted.
                        IsIncorrect = true;
                    }

                    Ending = LogEnding.DateOnly;
                    break;
                }

                regString = pattern + "\\.[log|txt]+\\.(\\d{4}-\\d\\d-\\d\\d)\\.(\\d+)$";
                matches = Regex.Matches(fileName, regString);
                if (matches.Count == 1 && matches[0].Groups.Count == 3)
                {
                    PatternIndex = i;

                    DateTime tempDate;
                    if (DateTime.TryParse(matches[0].Groups[1].Value, out tempDate))
                    {
                        DateInName = tempDate;
                    }
                    else
                    {
                        IsIncorrect = true;
                    }

                    int tempNumber;
                    if (int.TryParse(matches[0].Groups[2].Value, out tempNumber))
                    {
                        NumberInName = tempNumber;
                    }
                    else
                    {
                        IsIncorrect = true;
                    }

                    Ending = LogEnding.Date_Number;
                    break;
                }

                regString = pattern + "_(\\d+)\\.[log|txt]+$";
                matches = Regex.Matches(fileName, regString);
                if (matches.Count == 1)
                {
                    PatternIndex = i;

                    int tempNumber;
                    if (int.TryParse(matches[0].Groups[1].Value, out tempNumber))
                    {
                        NumberInName = tempNumber;
                    }
                    else
                    {
                        IsIncorrect = true;
                    }

                    Ending = LogEnding.Number;

                    break;
                }

                // The plain form leaves Ending at Extention and the date and number at their
                // defaults.
                regString = pattern + "\\.[log|txt]+$";
                if (Regex.IsMatch(fileName, regString))
                {
                    PatternIndex = i;
                    break;
                }
            }

            if (this.PatternIndex < 0)
            {
                IsIncorrect = true;
                return false;
            }

            return true;
        }
    }
}
