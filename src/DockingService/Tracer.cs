/*
 * Prefixes each message with the client name given to the constructor and sends it to
 * System.Diagnostics.Trace at one of four levels. Error, warning and info messages go out as trace
 * events. Debug messages go through Trace.WriteLine, which CommonTraceListener logs only when its
 * level is Info or Verbose. Writes on one instance are serialized by a private lock.
 */
using System;
using System.Diagnostics;

namespace DockingService
{
    public class Tracer
    {
        #region Fields

        private readonly string _clientName;
        private readonly object _locker = new object();

        #endregion

        #region Constructors

        public Tracer(string clientName)
        {
            _clientName = clientName;
        }

        #endregion

        #region Public Methods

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

        #endregion

        #region Private Methods

        private void WriteLine(TraceLevel level, String message)
        {
            lock (_locker)
            {
                var prefix = GetPrefix();
                // TraceLevel.Off has no case, so nothing is written for it.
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
                        Trace.WriteLine(string.Format("{0} - {1}", prefix, message));
                        break;
                }
            }
        }

        private string GetPrefix()
        {
            // Returns the client name unchanged; the lock in WriteLine is already held when this
            // runs.
            return _clientName;
        }

        #endregion
    }
}
