/*
 * Names the route protocol value for routes added through network management.
 */
namespace RoutingHelper
{
    public enum ForwardProtocol
    {
        NETMGMT = 3
    }
}
