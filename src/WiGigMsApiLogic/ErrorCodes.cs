using System.Linq;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// Values match the Win32 system error codes of the same names. QueryVisibleDocks sends
    /// ERROR_NO_MORE_ITEMS as the final callback of a successful scan.
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// Non-failure result.
        /// </summary>
        public const uint SUCCESS = 0;

        /// <summary>
        /// Returned when a scan, pairing or connect throws, or fails without a more specific code.
        /// </summary>
        public const uint ERROR_GEN_FAILURE = 31; // Generic failure

        /// <summary>
        /// Attempt made to catch a dock while already connected to one.
        /// </summary>
        public const uint ERROR_ACTIVE_CONNECTIONS = 2402;

        /// <summary>
        /// Failed to complete a dock connection request. 
        /// </summary>
        public const uint ERROR_CANCELLED = 1223;

        /// <summary>
        /// Returned by OpenEnum() to indicate that no more items are left in the enumeration.
        /// </summary>
        public const uint ERROR_NO_MORE_ITEMS = 259;

        /// <summary>
        /// Failure to connect. 
        /// </summary>
        public const uint ERROR_TIMEOUT = 1460;

        /// <summary>
        /// OpenEnum() fails to locate the DLL. Check your install?
        /// </summary>
        public const uint ERROR_PRODUCT_VERSION = 1638;

        /// <summary>
        /// Attempt made to query when the adapter state is set to radio disabled.
        /// QueryVisibleDevices returned when state is wwhRadioDisabled.
        /// </summary>
        public const uint ERROR_CONNECTION_INVALID = 1229;
        public const uint ERROR_ACCESS_DENIED = 5;

        /// <summary>
        /// Attempt made to catch to a wireless display, if the dock doesn't support it.
        /// </summary>
        public const uint ERROR_NOT_SUPPORTED = 50;

        /// <summary>
        /// Returned when trying to do P2P without the adapter being started.
        /// </summary>
        public const uint ERROR_NOT_READY = 21;

        /// <summary>
        /// Dock was not found. 
        /// </summary>
        public const uint ERROR_HOST_UNREACHABLE = 1232;
        public const uint ERROR_GRACEFUL_DISCONNECT = 1226; // Released dock from DRM using other app
        public const uint ERROR_SHUTDOWN_IN_PROGRESS = 1115;
        public const uint ERROR_RESOURCE_DISABLED = 4309;
        /// <summary>
        /// ConnectToDock returns this when the dock already reports itself as docked.
        /// </summary>
        public const uint ERROR_DEVICE_ALREADY_ATTACHED = 548; // ACE is reporting that the MAC is already connected. 
        /// <summary>
        /// DisconnectDock returns this when no docked station matches the profile.
        /// </summary>
        public const uint ERROR_NOT_CONNECTED = 2250; // Returned when calling P2P driver API and p2p is not in use.
        /// <summary>
        /// Also returned for unknown pairing ids, listener registrations and enumeration ids.
        /// </summary>
        public const uint ERROR_NOT_FOUND = 1168; //Given dock was not found. Perhaps it is no longer visible. 

        /// <summary>
        /// Called ConnectToDockAndValidate without establishing an authentication key
        /// </summary>
        public const uint ERROR_INVALID_STATE = 5023; 
    }
}
