using System.Linq;

namespace WiGigMsApiLogic
{
    public enum ErrorCodes : uint
    {
        /// <summary>
        /// Non-failure result.
        /// </summary>
        SUCCESS = 0,

        ERROR_GEN_FAILURE = 31, // Generic failure

        /// <summary>
        /// Attempt made to catch a dock while already connected to one.
        /// </summary>
        ERROR_ACTIVE_CONNECTIONS = 2402,

        /// <summary>
        /// Failed to complete a dock connection request. 
        /// </summary>
        ERROR_CANCELLED = 1223,

        /// <summary>
        /// Returned by OpenEnum() to indicate that no more items are left in the enumeration.
        /// </summary>
        ERROR_NO_MORE_ITEMS = 259,

        /// <summary>
        /// Failure to connect. 
        /// </summary>
        ERROR_TIMEOUT = 1460,

        /// <summary>
        /// OpenEnum() fails to locate the DLL. Check your install?
        /// </summary>
        ERROR_PRODUCT_VERSION = 1638,

        /// <summary>
        /// Attempt made to query when the adapter state is set to radio disabled.
        /// QueryVisibleDevices returned when state is wwhRadioDisabled.
        /// </summary>
        ERROR_CONNECTION_INVALID = 1229,
        ERROR_ACCESS_DENIED = 5,

        /// <summary>
        /// Attempt made to catch to a wireless display, if the dock doesn't support it.
        /// </summary>
        ERROR_NOT_SUPPORTED = 50,

        /// <summary>
        /// Returned when trying to do P2P without the adapter being started.
        /// </summary>
        ERROR_NOT_READY = 21,

        /// <summary>
        /// Dock was not found. 
        /// </summary>
        ERROR_HOST_UNREACHABLE = 1232,
        ERROR_GRACEFUL_DISCONNECT = 1226, // Released dock from DRM using other app
        ERROR_SHUTDOWN_IN_PROGRESS = 1115,
        ERROR_RESOURCE_DISABLED = 4309,
        ERROR_DEVICE_ALREADY_ATTACHED = 548, // ACE is reporting that the MAC is already connected. 
        ERROR_NOT_CONNECTED = 2250, // Returned when calling P2P driver API and p2p is not in use.
        ERROR_NOT_FOUND = 1168, //Given dock was not found. Perhaps it is no longer visible. 

        /// <summary>
        /// Called ConnectToDockAndValidate without establishing an authentication key
        /// </summary>
        ERROR_INVALID_STATE = 5023, 
    }
}
