/*
 * Calls the MsApi entry points as the docking host does, from the state StandIn.Reset restores.
 * Visible-dock queries report through a callback that ends with ERROR_NO_MORE_ITEMS or a failure.
 * Pairing is split into BeginPairWithDock and CompletePairWithDock, joined by a pairing id.
 * Profile enumeration uses a begin, step and end handle, and connection listeners are registered
 * by id. Every result is an error code checked against ErrorCodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using WiGigMsApiLogic;
using Xunit;

namespace Tests
{
    public class MsApiTests
    {
        private const uint Timeout = 1000;

        public MsApiTests()
        {
            StandIn.Reset();
        }

        private static uint Begin(string bssid, PairingMethodsEnum method, out int needInput, out ulong pairingId)
        {
            // Seeded with values the call must overwrite, since -1 is neither answer for
            // needInput.
            needInput = -1;
            pairingId = 0;
            // The display name set here is the one the completed profile carries.
            var dock = new VisibleDock { Bssid = bssid, DisplayName = "Host's name" };
            return MsApi.BeginPairWithDock(Timeout, (ushort)method, dock, ref needInput, ref pairingId);
        }

        private static uint Complete(ulong pairingId, string pin, DockProfile profile)
        {
            // The PIN is sent as UTF-16 bytes with its byte count, so an 8-digit PIN is 16 bytes.
            // A null PIN sends no input with length 0.
            var input = pin == null ? null : Encoding.Unicode.GetBytes(pin);
            return MsApi.CompletePairWithDock(pairingId, (ushort)(input?.Length ?? 0), input, profile);
        }

        private static DockProfile Profile(string bssid)
        {
            return new DockProfile { Bssid = bssid };
        }

        [Fact]
        public void RadioIsOn()
        {
            var radioOn = 0;
            var state = RadioStatusEnum.RadioDisabledByHardware;

            MsApi.QueryRadioState(ref radioOn, ref state);

            Assert.Equal(1, radioOn);
            Assert.Equal(RadioStatusEnum.RadioEnabled, state);
        }

        [Fact]
        public void QueryReportsEachDockThenNoMoreItems()
        {
            var docks = new List<VisibleDock>();
            var ended = new ManualResetEvent(false);
            // Each SUCCESS call carries one dock. The test waits on the event, up to 10 seconds,
            // for the closing ERROR_NO_MORE_ITEMS.
            QueryVisibleResults callback = (id, context, error, dock) =>
            {
                if (error == ErrorCodes.SUCCESS)
                {
                    docks.Add(dock);
                }
                else if (error == ErrorCodes.ERROR_NO_MORE_ITEMS)
                {
                    ended.Set();
                }
            };
            ulong queryId = 0;

            Assert.Equal(ErrorCodes.SUCCESS, MsApi.QueryVisibleDocks(IntPtr.Zero, QueryTypeEnum.ActiveQuery, callback, ref queryId));
            Assert.True(ended.WaitOne(10000));
            // The query id is ended even after its last result has arrived.
            Assert.Equal(ErrorCodes.SUCCESS, MsApi.EndQueryVisibleDocks(queryId));

            var secured = docks.Find(d => d.Bssid == StandIn.SecuredDock);
            Assert.Equal("Secured Dock", secured.DisplayName);
            // PairingMethods is a flag set. The two docks advertise different sets, which is why
            // each refuses the other's method in the pairing tests.
            Assert.Equal(24, secured.PairingMethods);
            Assert.False(secured.Paired);
            Assert.Equal(129, docks.Find(d => d.Bssid == StandIn.OpenDock).PairingMethods);
        }

        [Fact]
        public void QueryThatCannotScanEndsWithAFailure()
        {
            // Deleting the file the scan reads makes scanning fail. The callback must still get
            // one closing code, ERROR_GEN_FAILURE.
            File.Delete(StandIn.FilePath);
            var ended = new ManualResetEvent(false);
            var endResult = ErrorCodes.SUCCESS;
            QueryVisibleResults callback = (id, context, error, dock) =>
            {
                endResult = error;
                ended.Set();
            };
            ulong queryId = 0;

            Assert.Equal(ErrorCodes.SUCCESS, MsApi.QueryVisibleDocks(IntPtr.Zero, QueryTypeEnum.ActiveQuery, callback, ref queryId));
            Assert.True(ended.WaitOne(10000), "the query never ended");
            Assert.Equal(ErrorCodes.ERROR_GEN_FAILURE, endResult);
            MsApi.EndQueryVisibleDocks(queryId);
        }

        [Fact]
        public void WrongPinFailsAndANewPairingThenCompletes()
        {
            Assert.Equal(ErrorCodes.SUCCESS, Begin(StandIn.SecuredDock, PairingMethodsEnum.PinEntry, out var needInput, out var pairingId));
            Assert.Equal(1, needInput);
            // A wrong PIN fails completion with ERROR_GEN_FAILURE, so a fresh Begin is needed, and
            // it returns a different pairing id.
            Assert.Equal(ErrorCodes.ERROR_GEN_FAILURE, Complete(pairingId, "11111111", new DockProfile()));

            Assert.Equal(ErrorCodes.SUCCESS, Begin(StandIn.SecuredDock, PairingMethodsEnum.PinEntry, out needInput, out var retryId));
            Assert.Equal(1, needInput);
            Assert.NotEqual(pairingId, retryId);
            var profile = new DockProfile();
            // On success the caller's profile is filled with the dock's address, the name given at
            // Begin, and auto-connect off.
            Assert.Equal(ErrorCodes.SUCCESS, Complete(retryId, StandIn.Key, profile));
            Assert.Equal(StandIn.SecuredDock, profile.Bssid);
            Assert.Equal("Host's name", profile.DisplayName);
            Assert.False(profile.AutoConnect);

            // Once paired, a new Begin needs no input and completes with a null PIN.
            Assert.Equal(ErrorCodes.SUCCESS, Begin(StandIn.SecuredDock, PairingMethodsEnum.PinEntry, out needInput, out pairingId));
            Assert.Equal(0, needInput);
            Assert.Equal(ErrorCodes.SUCCESS, Complete(pairingId, null, Profile(StandIn.SecuredDock)));
        }

        [Fact]
        public void PairingRefusesUnknownDocksMethodsAndIds()
        {
            // An address no scan reports gives ERROR_NOT_FOUND, and an unadvertised method gives
            // ERROR_NOT_SUPPORTED. An id no Begin returned also gives ERROR_NOT_FOUND.
            Assert.Equal(ErrorCodes.ERROR_NOT_FOUND, Begin("AA:00:00:00:00:99", PairingMethodsEnum.PinEntry, out _, out _));
            Assert.Equal(ErrorCodes.ERROR_NOT_SUPPORTED, Begin(StandIn.SecuredDock, PairingMethodsEnum.AutoPushButton, out _, out _));
            Assert.Equal(ErrorCodes.ERROR_NOT_FOUND, Complete(987654321, StandIn.Key, new DockProfile()));
        }

        [Fact]
        public void ConnectStateAndDisconnect()
        {
            var status = ConnectionStatusEnum.DeviceNotReady;
            // An unknown dock is not found. The unpaired secured dock gets
            // ERROR_CONNECTION_INVALID, while the open dock connects with no pairing.
            Assert.Equal(ErrorCodes.ERROR_NOT_FOUND, MsApi.ConnectToDock(Timeout, Profile("AA:00:00:00:00:99")));
            Assert.Equal(ErrorCodes.ERROR_CONNECTION_INVALID, MsApi.ConnectToDock(Timeout, Profile(StandIn.SecuredDock)));

            Assert.Equal(ErrorCodes.SUCCESS, MsApi.ConnectToDock(Timeout, Profile(StandIn.OpenDock)));
            // Connecting to a dock that is already connected is refused rather than repeated.
            Assert.Equal(ErrorCodes.ERROR_DEVICE_ALREADY_ATTACHED, MsApi.ConnectToDock(Timeout, Profile(StandIn.OpenDock)));
            var state = new DockProfile();
            // Fills both the status and the connected dock's profile.
            Assert.Equal(ErrorCodes.SUCCESS, MsApi.QueryConnectionState(ref status, state));
            Assert.Equal(ConnectionStatusEnum.Connected, status);
            Assert.Equal(StandIn.OpenDock, state.Bssid);

            Assert.Equal(ErrorCodes.SUCCESS, MsApi.DisconnectDock(Timeout, Profile(StandIn.OpenDock)));
            // A second disconnect reports ERROR_NOT_CONNECTED rather than succeeding again.
            Assert.Equal(ErrorCodes.ERROR_NOT_CONNECTED, MsApi.DisconnectDock(Timeout, Profile(StandIn.OpenDock)));
            MsApi.QueryConnectionState(ref status, state);
            Assert.Equal(ConnectionStatusEnum.Disconnected, status);
        }

        [Fact]
        public void ProfilesAreConfiguredEnumeratedAndDeleted()
        {
            Begin(StandIn.OpenDock, PairingMethodsEnum.NoAuthentication, out _, out var pairingId);
            Assert.Equal(ErrorCodes.SUCCESS, Complete(pairingId, null, Profile(StandIn.OpenDock)));
            // Takes the flag as an integer, and 1 turns auto-connect on, as the enumerated profile
            // shows.
            Assert.Equal(ErrorCodes.SUCCESS, MsApi.ConfigureAutoConnect(Profile(StandIn.OpenDock), 1));

            var profileEnum = new ProfileEnum();
            var profile = new DockProfile();
            // The handle is passed by ref to every step. One stored profile means one SUCCESS,
            // then ERROR_NO_MORE_ITEMS.
            Assert.Equal(ErrorCodes.SUCCESS, MsApi.BeginEnumDockProfiles(ref profileEnum));
            Assert.Equal(ErrorCodes.SUCCESS, MsApi.EnumDockProfiles(ref profileEnum, ref profile));
            Assert.Equal("Open Dock", profile.DisplayName);
            Assert.True(profile.AutoConnect);
            Assert.Equal(ErrorCodes.ERROR_NO_MORE_ITEMS, MsApi.EnumDockProfiles(ref profileEnum, ref profile));
            Assert.Equal(ErrorCodes.SUCCESS, MsApi.EndEnumDockProfiles(profileEnum));
            // Ending releases the handle, so ending it again reports ERROR_NOT_FOUND.
            Assert.Equal(ErrorCodes.ERROR_NOT_FOUND, MsApi.EndEnumDockProfiles(profileEnum));

            Assert.Equal(ErrorCodes.SUCCESS, MsApi.DeleteDockProfile(Profile(StandIn.OpenDock)));
            MsApi.BeginEnumDockProfiles(ref profileEnum);
            // After deletion a new enumeration has nothing to report.
            Assert.Equal(ErrorCodes.ERROR_NO_MORE_ITEMS, MsApi.EnumDockProfiles(ref profileEnum, ref profile));
            MsApi.EndEnumDockProfiles(profileEnum);
        }

        [Fact]
        public void ListenerHearsADockConnected()
        {
            var heard = new List<string>();
            ConnectionListener listener = (registration, context, kind, reason, profile) =>
            {
                lock (heard)
                {
                    heard.Add(kind + " " + profile.Bssid);
                }
            };
            ulong registrationId = 0;

            Assert.Equal(ErrorCodes.SUCCESS, MsApi.RegisterConnectionStateListener(IntPtr.Zero, listener, ref registrationId));
            MsApi.ConnectToDock(Timeout, Profile(StandIn.OpenDock));
            Assert.Equal(ErrorCodes.SUCCESS, MsApi.UnregisterConnectionStateListener(registrationId));

            // By the time ConnectToDock has returned and the listener is unregistered, the connect
            // event has been heard as its kind followed by the dock's address.
            Assert.Contains("Connect " + StandIn.OpenDock, heard);
            // A registration id works once: unregistering it again gives ERROR_NOT_FOUND.
            Assert.Equal(ErrorCodes.ERROR_NOT_FOUND, MsApi.UnregisterConnectionStateListener(registrationId));
        }
    }
}
