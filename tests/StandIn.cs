/*
 * Prepares the shared starting state for every test and provides polling helpers. Reset points
 * WIRELESS_STANDIN_FILE at a temp file that describes two adapters, two docks and the networks
 * linking them, and it deletes any saved dock profiles. IsDocked and WaitUntil then read dock
 * state through LinkManager.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DockingManager.LinkManager;

namespace Tests
{
    /// <summary>
    ///     Lays the wireless stand-in's file for a test: a secured dock seen by both adapters and an open dock
    ///     seen by the WiGig adapter, nothing connected, no profile saved.
    /// </summary>
    internal static class StandIn
    {
        public const string SecuredDock = "AA:00:00:00:00:01";
        public const string OpenDock = "AA:00:00:00:00:02";
        public const string Key = "87654321";
        public static readonly Guid WiGig = new Guid("00000000-0000-0000-0000-0000000011ad");
        public static readonly Guid WiFi = new Guid("00000000-0000-0000-0000-0000000011ac");
        public static readonly string FilePath = Path.Combine(Path.GetTempPath(), "wireless-standin-tests.txt");

        public static readonly string ProfilesPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brabevik", "DockProfiles.xml");

        public static void Reset()
        {
            File.Delete(ProfilesPath);
            // A child process started without shell execute inherits this variable, so the service
            // under test reads the same file.
            Environment.SetEnvironmentVariable("WIRELESS_STANDIN_FILE", FilePath);
            File.WriteAllLines(FilePath, new[]
            {
                "adapter " + WiGig + " 21 11ad 10.11.12.13 25 WiGig Test WiGig Adapter",
                "adapter " + WiFi + " 22 11ac 10.11.14.13 35 Wi-Fi Test Wi-Fi Adapter",
                "dock " + SecuredDock + " " + Key + " Secured Dock",
                "dock " + OpenDock + " - Open Dock",
                "network " + SecuredDock + " 11ac Secured-ac",
                "network " + SecuredDock + " 11ad Secured-ad",
                "network " + OpenDock + " 11ad Open-ad"
            });
        }

        public static bool IsDocked(string dockId)
        {
            using (var linkManager = new LinkManager())
            {
                // A new LinkManager per call scans afresh and is disposed afterwards, and Single
                // throws if the id is missing from the scan.
                return linkManager.ScanAsync(true).Result.Single(d => d.DockId == dockId).IsDocked;
            }
        }

        public static bool WaitUntil(Func<bool> condition, int milliseconds = 20000)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before the deadline. With the default 20000 ms, a condition
            // that never holds is polled every 100 ms, about 200 times, before false is returned.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }

                Thread.Sleep(100);
            }

            return true;
        }
    }
}
