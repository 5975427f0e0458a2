/*
 * Tells a ConnectionListener callback whether a dock connected or disconnected.
 */
namespace WiGigMsApiLogic
{
    public enum ConnectionKindEnum : int
    {
        Connect = 0,
        Disconnect = 1
    }
}
