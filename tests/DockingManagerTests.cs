/*
 * Exercises DockingManager end to end from the state StandIn.Reset restores. Docks come from
 * GetDockStatus, pairing runs through BeginPairing then EndPairing with the session's PairingId,
 * and docking needs a stored profile. Profiles are kept in a file that a new manager reads back.
 */
using System.IO;
using System.Linq;
using DockingManager;
using Xunit;

namespace Tests
{
    public class DockingManagerTests
    {
        private readonly DockingManager.DockingManager _manager;

        public DockingManagerTests()
        {
            // xUnit builds a new instance for each test, so every test starts from reset state
            // with its own manager.
            StandIn.Reset();
            _manager = new DockingManager.DockingManager();
        }

        private DockStation Dock(string dockId)
        {
            // Single throws unless exactly one reported dock has the id, so a missing or
            // duplicated dock fails the test here.
            return _manager.GetDockStatus().Result.Single(d => d.DockId == dockId);
        }

        [Fact]
        public void WrongPinFailsAndTheSameSessionThenPairs()
        {
            var dock = Dock(StandIn.SecuredDock);
            Assert.True(_manager.IsPairingNeeded(dock));

            var pairing = _manager.BeginPairing(dock, PairingMethods.PinEntry);
            Assert.Equal(PairingError.Succeeded, pairing.Result);
            Assert.True(pairing.InputNeeded);

            // A wrong PIN stores no profile but leaves the session open, so the same PairingId
            // completes below.
            Assert.Equal(PairingError.InvalidKey, _manager.EndPairing(pairing.PairingId, "11111111"));
            Assert.Empty(_manager.GetAllDockProfiles());

            Assert.Equal(PairingError.Succeeded, _manager.EndPairing(pairing.PairingId, StandIn.Key));
            var profile = _manager.GetDockProfile(dock);
            Assert.Equal("Secured Dock", profile.ProfileName);
            Assert.False(profile.IsEnabledAutoDock);
            Assert.False(_manager.IsPairingNeeded(dock));
            // A completed pairing's id is gone, so ending it again reports NotFound.
            Assert.Equal(PairingError.NotFound, _manager.EndPairing(pairing.PairingId, StandIn.Key));
        }

        [Fact]
        public void PairingTakesOnlyTheMethodsTheDockAllows()
        {
            var secured = Dock(StandIn.SecuredDock);
            var open = Dock(StandIn.OpenDock);

            // Each dock takes only the methods it advertises: the secured dock refuses push button
            // and the open dock refuses PIN entry.
            Assert.Equal(PairingError.UnsupportedPairingMethod, _manager.BeginPairing(secured, PairingMethods.AutoPushButton).Result);
            Assert.Equal(PairingError.UnsupportedPairingMethod, _manager.BeginPairing(open, PairingMethods.PinEntry).Result);

            var pairing = _manager.BeginPairing(open, PairingMethods.NoAuthentication);
            Assert.False(pairing.InputNeeded);
            Assert.Equal(PairingError.Succeeded, _manager.EndPairing(pairing.PairingId, null));
            // An existing profile makes a new pairing fail with AlreadyPaired instead of replacing
            // it.
            Assert.Equal(PairingError.AlreadyPaired, _manager.BeginPairing(open, PairingMethods.NoAuthentication).Result);
        }

        [Fact]
        public void DocksThroughTheProfileKeyAndUndocks()
        {
            var dock = Dock(StandIn.SecuredDock);
            // Without a profile, docking stops at NotPaired before any connection attempt.
            Assert.Equal(DockError.NotPaired, _manager.DockAllAsync(dock).Result.Result);

            var pairing = _manager.BeginPairing(dock, PairingMethods.Passphrase);
            _manager.EndPairing(pairing.PairingId, StandIn.Key);
            Assert.Equal(DockError.Succeeded, _manager.DockAllAsync(dock).Result.Result);

            // A DockStation is a snapshot, so it is fetched again to see the docked state.
            dock = Dock(StandIn.SecuredDock);
            Assert.True(dock.IsDocked);
            Assert.True(dock.ChosenNetworkEntry.IsConnected);

            _manager.UnDockAllAsync(dock, true).Wait();
            Assert.False(Dock(StandIn.SecuredDock).IsDocked);
        }

        [Fact]
        public void RefusedKeyFailsTheDock()
        {
            var dock = Dock(StandIn.SecuredDock);
            // A profile written directly with a key the dock refuses: IsPairingNeeded still
            // reports true, and docking fails with ConnectionFailed.
            _manager.UpdateDockProfile(new Profile { DockId = dock.DockId, ProfileName = dock.Name, Key = "00000000" });

            Assert.True(_manager.IsPairingNeeded(dock));
            Assert.Equal(DockError.ConnectionFailed, _manager.DockAllAsync(dock).Result.Result);
            Assert.False(Dock(StandIn.SecuredDock).IsDocked);
        }

        [Fact]
        public void ProfileChangesPersistAcrossManagers()
        {
            var dock = Dock(StandIn.OpenDock);
            _manager.UpdateDockProfile(new Profile { DockId = dock.DockId, ProfileName = "Mine" });
            _manager.UpdateDockProfileEnableAutoConnect(dock, true);

            // A new manager reads the profile file at StandIn.ProfilesPath, so this shows the name
            // and auto-dock flag were saved.
            var profile = new DockingManager.DockingManager().GetAllDockProfiles().Single();
            Assert.Equal("Mine", profile.ProfileName);
            Assert.True(profile.IsEnabledAutoDock);
            Assert.True(File.Exists(StandIn.ProfilesPath));

            _manager.RemoveDockProfile(profile);
            // Removal is saved too, so a new manager no longer finds the profile.
            Assert.Null(new DockingManager.DockingManager().GetDockProfile(dock));
        }
    }
}
