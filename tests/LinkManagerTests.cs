/*
 * Drives LinkManager scanning, connecting and disconnecting from the state StandIn.Reset restores.
 * The tests check that networks are grouped into one DockStation per dock and that the chosen
 * entry is the 11ad network. They also check that L3Connected fires and that an adapter has an
 * address only while connected. Dispose releases the manager after each test.
 */
using System;
using System.Linq;
using System.Net;
using DockingManager;
using DockingManager.LinkManager;
using Xunit;

namespace Tests
{
    public class LinkManagerTests : IDisposable
    {
        private readonly LinkManager _linkManager;

        public LinkManagerTests()
        {
            StandIn.Reset();
            _linkManager = new LinkManager();
        }

        public void Dispose()
        {
            _linkManager.Dispose();
        }

        private DockStation Scan(string dockId)
        {
            return _linkManager.ScanAsync(true).Result.Single(d => d.DockId == dockId);
        }

        [Fact]
        public void ScanGroupsNetworksByDockAndChoosesThe11adOne()
        {
            Assert.Empty(_linkManager.GetCachedScanResults());

            var docks = _linkManager.ScanAsync(true).Result;

            Assert.Equal(2, docks.Length);
            var secured = docks.Single(d => d.DockId == StandIn.SecuredDock);
            Assert.Equal("Secured Dock", secured.Name);
            // The secured dock is seen once by the WiFi adapter and once by the WiGig adapter.
            // Sorting the ids makes the check independent of scan order.
            Assert.Equal(new[] { StandIn.WiFi, StandIn.WiGig }, secured.NetworkEntries.Select(e => e.InterfaceId).OrderBy(g => g));
            Assert.Equal("Secured-ad", secured.ChosenNetworkEntry.Name);
            Assert.True(secured.ChosenNetworkEntry.IsSecured);
            Assert.False(secured.IsDocked);
            // The cache holds the very array the last scan returned, not a copy.
            Assert.Same(docks, _linkManager.GetCachedScanResults());
        }

        [Fact]
        public void ConnectWithTheKeyDocksAndRaisesL3Connected()
        {
            NetworkEntry raised = null;
            // Stays null unless L3Connected fires during the connect.
            _linkManager.L3Connected += (sender, entry) => raised = entry;
            var dock = Scan(StandIn.SecuredDock);

            Assert.True(_linkManager.ConnectAsync(dock.ChosenNetworkEntry, StandIn.Key).Result);

            Assert.True(Scan(StandIn.SecuredDock).IsDocked);
            Assert.Equal("Secured-ad", raised.Name);
            Assert.Equal(StandIn.WiGig, raised.InterfaceId);
            var adapters = _linkManager.GetNetworkAdaptersInfo();
            // Only the adapter that connected gets an address. The WiFi adapter stays without one.
            Assert.Equal(IPAddress.Parse("10.11.12.13"), adapters.Single(a => a.Id == StandIn.WiGig).Address);
            Assert.Null(adapters.Single(a => a.Id == StandIn.WiFi).Address);

            _linkManager.DisconnectAsync(StandIn.WiGig).Wait();

            Assert.False(Scan(StandIn.SecuredDock).IsDocked);
            Assert.Null(_linkManager.GetNetworkAdaptersInfo().Single(a => a.Id == StandIn.WiGig).Address);
        }

        [Fact]
        public void WrongKeyIsRefused()
        {
            var dock = Scan(StandIn.SecuredDock);

            Assert.False(_linkManager.ConnectAsync(dock.ChosenNetworkEntry, "00000000").Result);

            // A refused key must leave no dock docked and no adapter with an address.
            Assert.DoesNotContain(_linkManager.ScanAsync(true).Result, d => d.IsDocked);
            Assert.All(_linkManager.GetNetworkAdaptersInfo(), a => Assert.Null(a.Address));
        }
    }
}
