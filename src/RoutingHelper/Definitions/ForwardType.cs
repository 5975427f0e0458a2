/*
 * Route types, valued from one, copied unchanged into and out of native route rows.
 */
namespace RoutingHelper
{
    public enum ForwardType
    {
        Other = 1,
        Invalid = 2,
        Direct = 3,
        Indirect = 4
    }
}
