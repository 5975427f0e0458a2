using System;

namespace DockingManager
{
    /// <summary>
    ///     The ways a dock can be paired, with the values of the docking host's pairing methods.
    /// </summary>
    [Flags]
    public enum PairingMethods
    {
        /// <summary>
        /// Zero means no method; BeginPairing always refuses it.
        /// </summary>
        UndefinedPairingMethods = 0,
        AutoPushButton = 0x0001,
        PushButton = 0x0004,
        PinEntry = 0x0008,
        Passphrase = 0x0010,
        NoAuthentication = 0x0080
    }
}
