/*
 * Runs the docking service end to end against the files that StandIn lays out. One test starts the
 * built DockingService.exe under mono-service and waits for it to dock the auto-dock profile and
 * log that it did. It then stops the service with a signal and checks the provider path left in
 * the wireless docking registry key. The other test drives AutoDockManager, taken from the aliased
 * service assembly, inside the test process. xUnit builds a new instance for each test, so the
 * constructor resets the files before every one.
 */
extern alias service;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DockingManager;
using Microsoft.Win32;
using Xunit;
using AutoDockManager = service::DockingService.AutoDockManager.AutoDockManager;

namespace Tests
{
    public class ServiceTests
    {
        private const string ServiceKey = @"SOFTWARE\Talvavan\DockingService";
        /// <summary>
        /// Read back with Registry.GetValue, which takes the full path including the hive name.
        /// </summary>
        private const string ProviderKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\WirelessDocking\DockingProviderDLLs";
        private static readonly string LogPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brabevik", "debug", "logs", "DockingService.log");

        public ServiceTests()
        {
            StandIn.Reset();
        }

        [Fact]
        public void ServiceStartsUnderMonoServiceDocksAndStops()
        {
            new DockingManager.DockingManager().UpdateDockProfile(
                new Profile { DockId = StandIn.OpenDock, ProfileName = "Open Dock", IsEnabledAutoDock = true });
            // A fresh GUID in the path keeps a value left over from an earlier run from satisfying
            // the final assert.
            var providerPath = "/opt/provider-" + Guid.NewGuid() + ".dll";
            using (var key = Registry.LocalMachine.CreateSubKey(ServiceKey))
            {
                key.SetValue("PathToMsDockingProvider", providerPath);
                key.Flush();
            }

            var lockFile = Path.Combine(Path.GetTempPath(), "DockingServiceTest.lock");
            // Deleting the lock file first ensures that the process id read later comes from this
            // run's service.
            File.Delete(lockFile);
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DockingService.exe");

            // With --no-daemon the service stays in the started process, so this handle can wait
            // for it to exit.
            using (var process = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:{lockFile} \"{exe}\"") { UseShellExecute = false }))
            {
                try
                {
                    Assert.True(StandIn.WaitUntil(() => StandIn.IsDocked(StandIn.OpenDock)), "the open dock was not docked");
                    // The secured dock has no auto-dock profile, so it must stay undocked.
                    Assert.False(StandIn.IsDocked(StandIn.SecuredDock));
                    Assert.True(StandIn.WaitUntil(() => File.ReadAllText(LogPath).Contains("Auto docking Open Dock")));

                    Thread.Sleep(4000); // Mono's registry store writes a changed key to disk three seconds after the change
                    // mono-service wrote its process id to the lock file, and kill sends that
                    // process the default termination signal to stop the service.
                    Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
                    Assert.True(process.WaitForExit(20000), "the service did not stop");
                    // The provider value is checked only after the service has stopped.
                    Assert.Equal(providerPath, Registry.GetValue(ProviderKey, "Talvavan", null));
                }
                finally
                {
                    // CreateSubKey opens the existing key, so the value is removed even when an
                    // assert above failed.
                    Registry.LocalMachine.CreateSubKey(ServiceKey).DeleteValue("PathToMsDockingProvider");
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
        }

        [Fact]
        public void AutoDockManagerDocksOnlyAllowedDocksUntilBothFlagsAreOff()
        {
            var manager = new DockingManager.DockingManager();
            // This profile is saved with its key but without auto-dock, so the manager must leave
            // the dock alone.
            manager.UpdateDockProfile(new Profile { DockId = StandIn.SecuredDock, ProfileName = "Secured Dock", Key = StandIn.Key });
            var autoDock = new AutoDockManager { AutoScanInterval = 100, AutoDockEnabled = true, AutoScanEnabled = true };
            Thread.Sleep(500);
            Assert.False(StandIn.IsDocked(StandIn.SecuredDock));

            manager.UpdateDockProfile(new Profile { DockId = StandIn.OpenDock, ProfileName = "Open Dock", IsEnabledAutoDock = true });
            Assert.True(StandIn.WaitUntil(() => StandIn.IsDocked(StandIn.OpenDock)));

            // As the test name says, docking continues until both flags are off, and the pause
            // lets a scan already in progress finish before undocking starts.
            autoDock.AutoDockEnabled = false;
            autoDock.AutoScanEnabled = false;
            Thread.Sleep(300);
            foreach (var dock in manager.GetDockStatus().Result)
            {
                manager.UnDockAllAsync(dock, true).Wait();
            }

            Thread.Sleep(500);
            // If the manager had kept running, it would have re-docked the open dock during this
            // wait.
            Assert.False(StandIn.IsDocked(StandIn.OpenDock));
        }
    }
}
