/*
 * Reads one command per line from standard input, splits it into words and dispatches it to an
 * MsApi call, printing each returned code by its ErrorCodes name. The scan callback stores the
 * docks it reports in a shared dictionary keyed by BSSID, so a pair that follows a scan passes the
 * dock the provider reported rather than one holding only its BSSID. The connection listener and
 * its registration id are static, so listen and unlisten share them. A malformed command prints
 * "bad command" and reading goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using WiGigMsApiLogic;

namespace DockHost
{
    /// <summary>
    ///     Plays the part of Windows' docking host: reads one command a line on standard input, calls the docking
    ///     provider's function for it and prints the code it returns and what its callbacks deliver.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 30000 is 30 seconds as Scan's wait; the same value goes as the timeout argument to
        /// connect, disconnect and pair.
        /// </summary>
        private const uint Timeout = 30000;
        /// <summary>
        /// Scan callbacks overwrite the entry for a BSSID seen again, and nothing clears it, so
        /// docks from earlier scans stay available to pair.
        /// </summary>
        private static readonly Dictionary<string, VisibleDock> VisibleDocks = new Dictionary<string, VisibleDock>();
        /// <summary>
        /// Keeps one delegate instance referenced for the program's lifetime, so the listener that
        /// listen registers is never a collectable temporary.
        /// </summary>
        private static readonly ConnectionListener Listener = OnConnectionChanged;
        /// <summary>
        /// Written by listen and passed to unlisten; it is still 0 if unlisten runs before any
        /// listen.
        /// </summary>
        private static ulong _registration;

        public static void Main()
        {
            Console.WriteLine("commands: radio, scan, pair BSSID METHOD [PIN], connect BSSID, state, disconnect BSSID, " +
                              "autoconnect BSSID 0|1, profiles, delete BSSID, listen, unlisten, quit");
            string line;
            // The loop ends at end of input, when ReadLine returns null, or on quit.
            while ((line = Console.ReadLine()) != null)
            {
                // Removing empty entries makes repeated spaces harmless: "pair  AA  8" gives three
                // words.
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                if (words[0] == "quit")
                {
                    break;
                }

                // A missing argument throws IndexOutOfRangeException, a non-numeric number
                // FormatException, and an unknown command or enum name ArgumentException; any
                // other exception is not caught and ends the program.
                try
                {
                    Run(words);
                }
                catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
                {
                    Console.WriteLine("bad command: " + line);
                }
            }
        }

        private static void Run(string[] words)
        {
            // A bare command such as "connect" gets a null profile, which is passed on to MsApi as
            // it is.
            var profile = words.Length > 1 ? new DockProfile { Bssid = words[1] } : null;
            switch (words[0])
            {
                case "radio":
                    var radioOn = 0;
                    var radioState = RadioStatusEnum.RadioDisabledByHardware;
                    // Both values are written through ref; the initial ones only satisfy definite
                    // assignment.
                    MsApi.QueryRadioState(ref radioOn, ref radioState);
                    Console.WriteLine("radio on: {0}, state: {1}", radioOn, radioState);
                    break;
                case "scan":
                    Scan();
                    break;
                case "pair":
                    // Enum.Parse accepts a member name or a number; the optional fourth word is
                    // the PIN.
                    Pair(words[1], (ushort)(PairingMethodsEnum)Enum.Parse(typeof(PairingMethodsEnum), words[2]),
                        words.Length > 3 ? words[3] : null);
                    break;
                case "connect":
                    Print("ConnectToDock", MsApi.ConnectToDock(Timeout, profile));
                    break;
                case "state":
                    var status = ConnectionStatusEnum.DeviceNotReady;
                    // The argument is discarded so that the call can fill an empty profile, which
                    // is printed only when the state is Connected.
                    profile = new DockProfile();
                    Print("QueryConnectionState", MsApi.QueryConnectionState(ref status, profile));
                    Console.WriteLine("  {0}{1}", status, status == ConnectionStatusEnum.Connected ? ": " + profile : string.Empty);
                    break;
                case "disconnect":
                    Print("DisconnectDock", MsApi.DisconnectDock(Timeout, profile));
                    break;
                case "autoconnect":
                    // Any integer passes through, not just the 0 or 1 the usage shows.
                    Print("ConfigureAutoConnect", MsApi.ConfigureAutoConnect(profile, int.Parse(words[2])));
                    break;
                case "profiles":
                    Profiles();
                    break;
                case "delete":
                    Print("DeleteDockProfile", MsApi.DeleteDockProfile(profile));
                    break;
                case "listen":
                    Print("RegisterConnectionStateListener", MsApi.RegisterConnectionStateListener(IntPtr.Zero, Listener, ref _registration));
                    break;
                case "unlisten":
                    Print("UnregisterConnectionStateListener", MsApi.UnregisterConnectionStateListener(_registration));
                    break;
                default:
                    // Reaches Main's catch, which prints it as a bad command.
                    throw new ArgumentException(words[0]);
            }
        }

        private static void Scan()
        {
            // Set by the first non-success code, which ends the results; each success delivers one
            // dock.
            var ended = new ManualResetEvent(false);
            ulong queryId = 0;
            QueryVisibleResults callback = (id, context, error, dock) =>
            {
                if (error == ErrorCodes.SUCCESS)
                {
                    VisibleDocks[dock.Bssid] = dock;
                    Console.WriteLine("  dock: {0}", dock);
                }
                else
                {
                    Console.WriteLine("  {0}", CodeName(error));
                    ended.Set();
                }
            };

            Print("QueryVisibleDocks", MsApi.QueryVisibleDocks(IntPtr.Zero, QueryTypeEnum.ActiveQuery, callback, ref queryId));
            ended.WaitOne(TimeSpan.FromMilliseconds(Timeout)); // the provider's lock holds EndQueryVisibleDocks until the callback returns
            // Runs even if the wait timed out, so the query is always ended.
            Print("EndQueryVisibleDocks", MsApi.EndQueryVisibleDocks(queryId));
            ended.Dispose();
            // Keeps the callback delegate reachable until the query has ended.
            GC.KeepAlive(callback);
        }

        private static void Pair(string bssid, ushort method, string pin)
        {
            VisibleDock dock;
            if (!VisibleDocks.TryGetValue(bssid, out dock))
            {
                dock = new VisibleDock { Bssid = bssid };
            }

            var needInput = 0;
            ulong pairingId = 0;
            var code = MsApi.BeginPairWithDock(Timeout, method, dock, ref needInput, ref pairingId);
            Print("BeginPairWithDock", code);
            if (code != ErrorCodes.SUCCESS)
            {
                return;
            }

            Console.WriteLine("  need input: {0}", needInput);
            // UTF-16 encoding gives two bytes per character, so "1234" becomes 8 bytes; without a
            // PIN the length is 0 and the buffer is null.
            var input = pin == null ? null : Encoding.Unicode.GetBytes(pin);
            var profile = new DockProfile();
            Print("CompletePairWithDock", MsApi.CompletePairWithDock(pairingId, (ushort)(input?.Length ?? 0), input, profile));
            Console.WriteLine("  profile: {0}", profile);
        }

        private static void Profiles()
        {
            var profileEnum = new ProfileEnum();
            Print("BeginEnumDockProfiles", MsApi.BeginEnumDockProfiles(ref profileEnum));
            uint code;
            do
            {
                var profile = new DockProfile();
                code = MsApi.EnumDockProfiles(ref profileEnum, ref profile);
                Console.WriteLine(code == ErrorCodes.SUCCESS ? "  profile: " + profile : "  " + CodeName(code));
            }
            while (code == ErrorCodes.SUCCESS);

            Print("EndEnumDockProfiles", MsApi.EndEnumDockProfiles(profileEnum));
        }

        private static void OnConnectionChanged(ulong registration, IntPtr context, ConnectionKindEnum kind, uint reason, DockProfile profile)
        {
            Console.WriteLine("  event: {0} {1}", kind, profile);
        }

        private static void Print(string function, uint code)
        {
            Console.WriteLine("{0}: {1}", function, CodeName(code));
        }

        private static string CodeName(uint code)
        {
            // Matches the code against the raw values of ErrorCodes' public static constants; an
            // unmatched code is printed as its number.
            var field = typeof(ErrorCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => (uint)f.GetRawConstantValue() == code);
            return field?.Name ?? code.ToString();
        }
    }
}
