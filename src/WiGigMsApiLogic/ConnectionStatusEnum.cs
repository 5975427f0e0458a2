/*
 * Int-backed connection states, zero to six, from pairing to a disconnected or unavailable device.
 */
namespace WiGigMsApiLogic
{
    public enum ConnectionStatusEnum : int
    {
        Pairing = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
        Disconnected = 4,
        DeviceNotReady = 5,
        DeviceNotAvailable = 6
    }
}
