/*
 * Exercises IpRoutingHelper against the machine's real IPv4 forwarding table by reading it, adding
 * a route and having a route refused. Each test reads the table again after a change to see its
 * effect, and the assembly-wide setting runs the tests one at a time because they all share that
 * table.
 */
using System.Linq;
using System.Net;
using RoutingHelper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class RoutingHelperTests
    {
        [Fact]
        public void TableHoldsTheMachineRoutes()
        {
            var table = IpRoutingHelper.GetIpForwardTable();

            Assert.NotEmpty(table);
            Assert.All(table, row =>
            {
                // Every route must carry a positive interface index.
                Assert.True(row.InterfaceIndex > 0);
                var mask = row.Mask.GetAddressBytes();
                Assert.Equal(4, mask.Length);
                Assert.True(mask.SequenceEqual(mask.OrderByDescending(b => b)), "mask " + row.Mask);
            });
        }

        [Fact]
        public void AddedRouteShowsUpInTheNextTable()
        {
            // Borrowing the first row's interface gives the new route an interface that exists on
            // this machine.
            var ifIndex = IpRoutingHelper.GetIpForwardTable().First().InterfaceIndex;
            var entry = new IpForwardEntry
            {
                Destination = IPAddress.Parse("10.77.1.0"),
                Mask = IPAddress.Parse("255.255.255.0"),
                Gateway = IPAddress.Parse("10.77.1.1"),
                InterfaceIndex = ifIndex,
                Metric = 42,
                ForwardType = ForwardType.Direct,
                ForwardProtocol = ForwardProtocol.NETMGMT
            };

            Assert.True(IpRoutingHelper.CreateIpForwardEntry(entry));

            // Single requires exactly one row with this destination and throws if there are none
            // or several.
            var row = IpRoutingHelper.GetIpForwardTable().Single(r => r.Destination.Equals(entry.Destination));
            Assert.Equal(entry.Mask, row.Mask);
            Assert.Equal(entry.Gateway, row.Gateway);
            Assert.Equal(42, row.Metric);
            Assert.Equal(ifIndex, row.InterfaceIndex);
        }

        [Fact]
        public void RouteOnMissingInterfaceIsRefused()
        {
            var before = IpRoutingHelper.GetIpForwardTable().Length;

            // The test expects no interface to have index 99999, so creating the route must report
            // failure.
            Assert.False(IpRoutingHelper.CreateIpForwardEntry(new IpForwardEntry
            {
                Destination = IPAddress.Parse("10.78.0.0"),
                Mask = IPAddress.Parse("255.255.0.0"),
                Gateway = IPAddress.Parse("10.78.0.1"),
                InterfaceIndex = 99999,
                Metric = 1,
                ForwardType = ForwardType.Direct,
                ForwardProtocol = ForwardProtocol.NETMGMT
            }));
            // An unchanged row count shows that the refused call added nothing to the table.
            Assert.Equal(before, IpRoutingHelper.GetIpForwardTable().Length);
        }
    }
}
