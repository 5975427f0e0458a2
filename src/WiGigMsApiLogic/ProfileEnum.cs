using System.Runtime.InteropServices;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// The docking host's handle on an enumeration of dock profiles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProfileEnum
    {
        /// <summary>
        /// Sequential layout: the host reads these fields in this order, so keep the order.
        /// </summary>
        public ulong Id;

        public ulong Position;
    }
}
