using System;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// MaxInfoString counts characters, not bytes: ManufacturerInfo marshals each field as a fixed
    /// Unicode buffer, so 100 chars take 200 bytes.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Size of DockName string
        /// </summary>
        public const int MaxDockName = 256;

        /// <summary>
        /// Size of Manufacturer Info string
        /// </summary>
        public const int MaxInfoString = 100;

        /// <summary>
        /// Undefined pairing type
        /// </summary>
        public const int UndefinedPairingMethods = 0;

        /// <summary>
        /// Standard use Mac address size
        /// </summary>
        public const int MacLen = 6;

        /// <summary>
        /// When the value of registration is 0 it means registration failed
        /// </summary>
        public const UInt64 EnumBegin = 0;

        /// <summary>
        /// Generic end on enumeration, in case enumeration has no need for more information
        /// </summary>
        public const UInt64 EnumEnd = 0xFFFFFFFFFFFFFFFF;
    }
}
