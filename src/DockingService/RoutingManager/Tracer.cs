/*
 * Writes prefixed log lines through System.Diagnostics.Trace, with one method per level and
 * optional format arguments. Every public method ends in a single WriteLine that takes a
 * per-instance lock, so lines from one Tracer are not interleaved. The prefix is the client name
 * given to the constructor.
 */
using System.Diagnostics;

namespace DockingService.RoutingManager
{
    public class Tracer
    {
        private readonly string _clientName;
        private readonly object _locker = new object();

        public Tracer(string clientName)
        {
            _clientName = clientName;
        }

        public void WriteDebugLog(string message, params object[] args)
        {
            WriteLine(TraceLevel.Verbose, message, args);
        }

        public void WriteInfoLog(string message, params object[] args)
        {
            WriteLine(TraceLevel.Info, message, args);
        }

        public void WriteWarningLog(string message, params object[] args)
        {
            WriteLine(TraceLevel.Warning, message, args);
        }

        public void WriteErrorLog(string message, params object[] args)
        {
            WriteLine(TraceLevel.Error, message, args);
        }

        public void WriteDebugLog(string message)
        {
            WriteLine(TraceLevel.Verbose, message);
        }

        public void WriteInfoLog(string message)
        {
            WriteLine(TraceLevel.Info, message);
        }

        public void WriteWarningLog(string message)
        {
            WriteLine(TraceLevel.Warning, message);
        }

        public void WriteErrorLog(string message)
        {
            WriteLine(TraceLevel.Error, message);
        }

        /// <summary>
        /// Calls without arguments bind to the message-only overloads and skip string.Format, so
        /// braces in those messages are written as they are.
        /// </summary>
        private void WriteLine(TraceLevel level, string format, params object[] args)
        {
            WriteLine(level, string.Format(format, args));
        }

        private void WriteLine(TraceLevel level, string message)
        {
            // The lock belongs to this instance, so separate Tracer instances may still interleave
            // their lines.
            lock (_locker)
            {
                var prefix = GetPrefix();
                // Any level outside these four cases, such as Off, writes nothing.
                switch (level)
                {
                    case TraceLevel.Error:
                        Trace.TraceError("{0} - {1}", prefix, message);
                        break;
                    case TraceLevel.Warning:
                        Trace.TraceWarning("{0} - {1}", prefix, message);
                        break;
                    case TraceLevel.Info:
                        Trace.TraceInformation("{0} - {1}", prefix, message);
                        break;
                    case TraceLevel.Verbose:
                        {
                            Trace.WriteLine(string.Format("{0} - {1}", prefix, message)); // "{0} - {1}" somehow produces errors occationally
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The prefix is only the client name, so each line reads like "RoutingManager - message".
        /// </summary>
        private string GetPrefix()
        {
            return _clientName;
        }
    }
}
