/*
 * Carries the DockError outcome of one attempt to dock.
 */
namespace DockingManager
{
    public class DockResult
    {
        public DockError Result { get; set; }
    }
}
