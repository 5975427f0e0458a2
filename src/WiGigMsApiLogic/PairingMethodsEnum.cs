/*
 * Bit flags for dock pairing methods, so values can be combined; zero means none defined.
 */
using System;

namespace WiGigMsApiLogic
{
    [Flags]
    public enum PairingMethodsEnum : int
    {
        UndefinedPairingMethods = 0,
        AutoPushButton = 0x0001,
        PushButton = 0x0004,
        PinEntry = 0x0008,
        Passphrase = 0x0010,
        NoAuthentication = 0x0080
    }
}
