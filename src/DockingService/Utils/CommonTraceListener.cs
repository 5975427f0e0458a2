/*
 * Bridges System.Diagnostics tracing to a log4net logger that writes to a file in a shared logs
 * folder. All constructors funnel into the five-argument one, which fills in the entry assembly's
 * name for logger and file, Info as the level, and three kept copies. That constructor creates the
 * folder, rotates older log files and publishes the target path as the log4net global property
 * LogName, and only then loads the log4net configuration. Trace events are filtered by the
 * listener's own ActiveTraceLevel and mapped to log4net levels, while plain Write and WriteLine
 * calls become Debug entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net;

namespace DockingService.Utils
{
    public sealed class CommonTraceListener : TraceListener
    {
        #region Private constants

        /// <summary>
        /// Default number of older log files kept by SavePrevious, named with suffixes _1 through
        /// _3.
        /// </summary>
        private const int SaveCount = 3;
        /// <summary>
        /// TraceEvent drops messages containing this text before any level check.
        /// </summary>
        private const string ItemsSourceTimingIssueTrace = "ContentAlignment; DataItem=null;";
        #endregion

        #region Constructors

        public CommonTraceListener()
            : this(Assembly.GetEntryAssembly().GetName().Name, TraceLevel.Info, Assembly.GetEntryAssembly().GetName().Name, SaveCount, null)
        {
            
        }

        public CommonTraceListener(string loggerName)
            :this(loggerName, TraceLevel.Info, Assembly.GetEntryAssembly().GetName().Name, SaveCount, null)
        {
            
        }

        public CommonTraceListener(string loggerName, TraceLevel traceLevel)
            :this(loggerName, traceLevel, Assembly.GetEntryAssembly().GetName().Name, SaveCount, null)
        {
        }

        public CommonTraceListener(string loggerName, Int32 count)
            : this(loggerName, TraceLevel.Info, Assembly.GetEntryAssembly().GetName().Name, count, null)
        {

        }

        public CommonTraceListener(string loggerName, string outputFileName)
            : this(loggerName, TraceLevel.Info, outputFileName, SaveCount, null)
        {
        }

        public CommonTraceListener(string loggerName, TraceLevel traceLevel, string outputFileName)
            : this(loggerName, traceLevel, outputFileName, SaveCount, null)
        {
        }

        /// <summary>
        /// Create instance of class and initialize values. 
        /// </summary>
        /// <param name="loggerName">LogToFile</param>
        /// <param name="outputFileName">Path to file to which will be added trace data</param>
        /// <param name="count">Qantity of previous logs</param>
        /// <param name="configStream">log4net configuration stream, or null for the application configuration</param>
        public CommonTraceListener(string loggerName, TraceLevel traceLevel, string outputFileName, 
            Int32 count, Stream configStream)
        {
            Name = loggerName;

            _log = LogManager.GetLogger(Name);

            ActiveTraceLevel = traceLevel;

            // The folder sits under the machine-wide application data folder, so all users and the
            // service write to one location.
            var workingFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Brabevik", @"debug", @"logs");
            var directoryInfo = new DirectoryInfo(workingFolder);

            if (!directoryInfo.Exists)
            {
                Directory.CreateDirectory(workingFolder);
            }

            // Rotation runs before log4net is configured, so last run's file is moved aside before
            // a configured appender can open the same path.
            SavePrevious(Path.Combine(workingFolder, outputFileName), "log", count);

            // Set before Configure so a configuration that refers to this property can already
            // resolve it. The value is the same .log file that SavePrevious just rotated.
            log4net.GlobalContext.Properties["LogName"] = 
                Path.Combine(workingFolder, outputFileName) + ".log";


            // With no stream, the parameterless Configure reads the log4net section of the
            // application configuration file.
            if (configStream != null)
            {
                log4net.Config.XmlConfigurator.Configure(configStream);
            }
            else
            {
                log4net.Config.XmlConfigurator.Configure();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Trace sources this listener is attached to. Close detaches from each of them when the
        /// list is set and skips that step when it is null.
        /// </summary>
        List<TraceSource> TraceSourceCollection
        {
            get;
            set;
        }		

        public TraceLevel ActiveTraceLevel
        {
            get;
            private set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Close all active streams and liearener
        /// </summary>
        public override void Close()
        {
            try
            {
                if (TraceSourceCollection != null)
                {
                    foreach (var traceSource in TraceSourceCollection)
                    {
                        traceSource.Listeners.Remove(this);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("{0}: Close listener exception {1}", Name, ex.Message);
            }

            base.Close();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Save previous logs. Add last log file number in it's original name
        /// </summary>
        /// <param name="originalName">Name without trace number</param>
        /// <param name="maxCount">Max count of previous files</param>
        private void SavePrevious(string originalName, string extension, Int32 maxCount)
        {

            // Walks from the highest index down so each file is moved before its slot is
            // overwritten. With maxCount 3 and name app, app_2.log becomes app_3.log, then
            // app_1.log becomes app_2.log, then app.log becomes app_1.log. Any existing app_3.log
            // is overwritten, and a maxCount of zero or less skips the loop.
            for (int i = maxCount - 1; i >= 0; i--)
            {
                var fileName = i == 0 ? String.Format("{0}.{1}", originalName, extension) : String.Format("{0}_{1}.{2}", originalName, i, extension);
                if (File.Exists(fileName))
                {
                    try
                    {
                        // Copy with overwrite followed by Delete works as a move onto an existing
                        // file. If any step fails, the error is logged and the loop goes on with
                        // the next file.
                        File.Copy(fileName, string.Format("{0}_{1}.{2}", originalName, i + 1, extension), true);
                        File.SetAttributes(fileName, FileAttributes.Normal); //Remove all attributes to make it deletable
                        File.Delete(fileName);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("{0}: Create copy exception {1}", Name, ex.Message); 
                    }
                    
                }
            }
        }

        #endregion

        #region Fields
        private readonly ILog _log;

        #endregion

        #region Overridden members

        public override void TraceEvent(TraceEventCache eventCache,
                                        String source,
                                        TraceEventType eventType,
                                        Int32 id,
                                        String format,
                                        params Object[] args)
        {
            // Formats the message and passes it to the single-message overload, so the noise
            // filter and level checks apply to both overloads.
            TraceEvent(eventCache, source, eventType, id, String.Format(format, args));
        }

        public override void TraceEvent(TraceEventCache eventCache,
                                        String source,
                                        TraceEventType eventType,
                                        Int32 id,
                                        String message)
        {
            if (message.Contains(ItemsSourceTimingIssueTrace))
            {
                return; //remove a noise
            }

            // An event is logged only when ActiveTraceLevel is at least as detailed as the event:
            // Error passes at every level except Off, Warning needs Warning or finer, and
            // Information needs Info or Verbose.
            switch (eventType)
            {
                case TraceEventType.Error:
                    if (ActiveTraceLevel == TraceLevel.Error
                        || ActiveTraceLevel == TraceLevel.Warning
                        || ActiveTraceLevel == TraceLevel.Info
                        || ActiveTraceLevel == TraceLevel.Verbose)
                    {
                        _log.Error(message);
                    }
                    break;
                case TraceEventType.Warning:

                    if (ActiveTraceLevel == TraceLevel.Warning
                        || ActiveTraceLevel == TraceLevel.Info
                        || ActiveTraceLevel == TraceLevel.Verbose)
                    {
                        _log.Warn(message);
                    }
                    break;
                case TraceEventType.Information:

                    if (ActiveTraceLevel == TraceLevel.Info
                        || ActiveTraceLevel == TraceLevel.Verbose)
                    {
                        _log.Info(message);
                    }
                    break;
                // Every other event type, including Critical and Verbose, is written as Debug and
                // only at Verbose level.
                default:
                    if (ActiveTraceLevel == TraceLevel.Verbose)
                    {
                        _log.Debug(message);
                    }
                    break;
            }
        }

        public override void Write(string message)
        {
            // Forwards to WriteLine, so each Write call becomes its own log entry, with no joining
            // of partial lines.
            WriteLine(message);
        }

        public override void WriteLine(string message)
        {
            // Plain writes, such as Tracer's debug messages sent through Trace.WriteLine, are
            // logged as Debug at Info level too, not only at Verbose.
            if (ActiveTraceLevel == TraceLevel.Info
                || ActiveTraceLevel == TraceLevel.Verbose)
            {
                _log.Debug(message);
            }
        }

        #endregion

    }
}
