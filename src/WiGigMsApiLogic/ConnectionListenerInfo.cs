using System;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// A registered connection state listener with the context it was registered with.
    /// </summary>
    public class ConnectionListenerInfo
    {
        /// <summary>
        /// Context is passed back unchanged on every listener call, and this class never reads it.
        /// </summary>
        public ConnectionListenerInfo(ConnectionListener listener, IntPtr context)
        {
            Listener = listener;
            Context = context;
        }

        public ConnectionListener Listener { get; }

        public IntPtr Context { get; }
    }
}
