/*
 * Wraps the application's generated settings object so callers read and change persisted options
 * through one instance. Getters return the current value from Properties.Settings.Default. The
 * writable properties assign the new value and call Save at once, so each change is persisted on
 * its own. A failure in either step is logged through Trace.TraceError rather than thrown, so
 * callers never see save errors. Several options, such as the PnP timeout and the network
 * discovery switches, are read-only here.
 */
using System;
using System.Diagnostics;

namespace DockingService
{
    internal sealed class Settings
    {
        public int PnpReenumerationTimeout
        {
            get { return DockingService.Properties.Settings.Default.PnpReenumerationTimeout; }
        }

        public bool IsAutoScanActive
        {
            get { return DockingService.Properties.Settings.Default.IsAutoScanActive; }
            // Assignment happens before Save. If Save throws, the new value still holds in memory
            // for this process but is not persisted, and the next start reads the previously saved
            // value.
            set
            {
                try
                {
                    DockingService.Properties.Settings.Default.IsAutoScanActive = value;
                    DockingService.Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    // The format puts the exception message at {0} and the setting name at {1},
                    // giving text such as "Save setting IsAutoScanActive error: " followed by the
                    // message.
                    WriteLog(string.Format("Save setting {1} error: {0}", ex.Message, "IsAutoScanActive"));
                }
            }
        }

        /// <summary>
        /// Stored as a short, so values above 32767 cannot be set. This value is separate from
        /// GlobalParameters.AutoScanInterval, which comes from the registry.
        /// </summary>
        public short AutoScanInterval
        {
            get { return DockingService.Properties.Settings.Default.AutoScanInterval; }
            set
            {
                try
                {
                    DockingService.Properties.Settings.Default.AutoScanInterval = value;
                    DockingService.Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("Save setting {1} error: {0}", ex.Message, "AutoScanInterval"));
                }
            }
        }

        public bool IsActiveDebugAutoCollection
        {
            get => DockingService.Properties.Settings.Default.IsActiveDebugAutoCollection; set
            {
                try
                {
                    DockingService.Properties.Settings.Default.IsActiveDebugAutoCollection = value;
                    DockingService.Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("Save setting {1} error: {0}", ex.Message, "IsActiveDebugAutoCollection"));
                }
            }
        }

        public bool IsAutoConnectActive
        {
            get { return DockingService.Properties.Settings.Default.IsAutoConnectActive; }
            set
            {
                try
                {
                    DockingService.Properties.Settings.Default.IsAutoConnectActive = value;
                    DockingService.Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("Save setting {1} error: {0}", ex.Message, "IsAutoConnectActive"));
                }
            }
        }

        public string SoftApName
        {
            get { return DockingService.Properties.Settings.Default.SoftApName; }
            set
            {
                try
                {
                    DockingService.Properties.Settings.Default.SoftApName = value;
                    DockingService.Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("Save setting {1} error: {0}", ex.Message, "SoftApName"));
                }
            }
        }

        public string SoftApPassphrase
        {
            get { return DockingService.Properties.Settings.Default.SoftApPassphrase; }
            set
            {
                try
                {
                    DockingService.Properties.Settings.Default.SoftApPassphrase = value;
                    DockingService.Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("Save setting {1} error: {0}", ex.Message, "SoftApPassphrase"));
                }
            }
        }

        /// <summary>
        /// This and the three options below have no setter in this class and are read straight from
        /// the settings object on each access.
        /// </summary>
        public bool AlwaysConnectByWiGig
        {
            get { return DockingService.Properties.Settings.Default.AlwaysConnectByWiGig; }
        }

        public bool NetworkDiscoveryServer
        {
            get { return DockingService.Properties.Settings.Default.NetworkDiscoveryServer; }
        }

        public bool NetworkDiscoveryClient
        {
            get { return DockingService.Properties.Settings.Default.NetworkDiscoveryClient; }
        }

        public bool UseDefaultServerIp
        {
            get { return DockingService.Properties.Settings.Default.UseDefaultServerIp; }
        }

        /// <summary>
        /// Every message is logged at error level because the only callers report failed saves.
        /// </summary>
        private static void WriteLog(string message)
        {
            Trace.TraceError(message);
        }
    }
}
