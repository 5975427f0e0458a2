/*
 * Managed form of one route, which IpRoutingHelper copies to and from native rows, keeping only
 * the first metric.
 */
using System.Net;

namespace RoutingHelper
{
    public class IpForwardEntry
    {
        public IPAddress Destination;
        public IPAddress Mask;
        public IPAddress Gateway;
        public int InterfaceIndex;
        public int Metric;
        public ForwardType ForwardType;
        public ForwardProtocol ForwardProtocol;
    }
}
