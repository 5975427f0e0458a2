/*
 * Outcomes of beginning or ending a pairing session with a dock.
 */
namespace DockingManager
{
    public enum PairingError
    {
        Succeeded,
        NotFound,
        AlreadyPaired,
        UnsupportedPairingMethod,
        InvalidKey
    }
}
