/*
 * Prints the IP routing table, and with six arguments starting with "add" creates that route and
 * prints the table again. It exits with 0 when it only prints or the route is added, 1 when the
 * add fails, and 2 on wrong usage.
 */
using System;
using System.Net;
using RoutingHelper;

namespace RouteTable
{
    /// <summary>
    ///     Prints the IP routing table; given "add DEST MASK GATEWAY IFINDEX METRIC" it adds that route first.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            PrintTable();
            if (args.Length == 0)
            {
                return 0;
            }

            // An unparsable address or number after this check throws and is not caught.
            if (args.Length != 6 || args[0] != "add")
            {
                Console.Error.WriteLine("usage: RouteTable.exe [add DEST MASK GATEWAY IFINDEX METRIC]");
                return 2;
            }

            var gateway = IPAddress.Parse(args[3]);
            var created = IpRoutingHelper.CreateIpForwardEntry(new IpForwardEntry
            {
                Destination = IPAddress.Parse(args[1]),
                Mask = IPAddress.Parse(args[2]),
                Gateway = gateway,
                InterfaceIndex = int.Parse(args[4]),
                Metric = int.Parse(args[5]),
                ForwardType = gateway.Equals(IPAddress.Any) ? ForwardType.Direct : ForwardType.Indirect,
                ForwardProtocol = ForwardProtocol.NETMGMT
            });
            Console.WriteLine("CreateIpForwardEntry: {0}", created);
            PrintTable();
            return created ? 0 : 1;
        }

        private static void PrintTable()
        {
            Console.WriteLine("{0,-16}{1,-16}{2,-16}{3,8}{4,8}  {5,-10}{6}",
                "Destination", "Mask", "Gateway", "IfIndex", "Metric", "Type", "Protocol");
            foreach (var row in IpRoutingHelper.GetIpForwardTable())
            {
                Console.WriteLine("{0,-16}{1,-16}{2,-16}{3,8}{4,8}  {5,-10}{6}", row.Destination, row.Mask,
                    row.Gateway, row.InterfaceIndex, row.Metric, row.ForwardType, row.ForwardProtocol);
            }
        }
    }
}
