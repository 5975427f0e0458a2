using System.Diagnostics;

namespace DockingManager
{
    /// <summary>
    ///     Writes the docking engine's messages to the diagnostic trace output at a given severity level.
    /// </summary>
    public class Tracer
    {
        private readonly string _clientName;
        private readonly object _locker = new object();

        public Tracer(string clientName)
        {
            _clientName = clientName;
        }

        public void WriteDebugLog(string format, params object[] args)
        {
            // The lock keeps lines from concurrent threads whole. Each line reads "LinkManager -
            // ScanAsync - ...".
            lock (_locker)
            {
                // The arguments are formatted here, so braces in the format must match its
                // arguments.
                Trace.WriteLine(string.Format("{0} - {1}", _clientName, string.Format(format, args)));
            }
        }
    }
}
