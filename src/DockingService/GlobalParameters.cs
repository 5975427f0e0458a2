/*
 * Loads the service's tuning values once from a fixed registry key into static read-only
 * properties that other code reads for the rest of the process. The static constructor runs before
 * any member is first used. It reads each value with Registry.GetValue and passes a default
 * constant, which is returned when the value name is absent. Integer values become flags through a
 * greater-than-zero test, and two of them are reinterpreted as unsigned. Any exception during the
 * reads, such as unboxing a value of the wrong type, makes the catch block overwrite every
 * property with defaults, which discards the reads that had already succeeded.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace DockingService
{
    #region static class GlobalParameters

    /// <summary>
    ///     Holds init docking manager parameters.
    /// </summary>
    internal static class GlobalParameters
    {

        #region Private Fields
        /// <summary>
        /// Internal rather than private so other classes in the assembly can use it; the
        /// constructor below reads only the service folder key.
        /// </summary>
        internal const string RegistryPathToMsDockingProvider = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\WirelessDocking\DockingProviderDLLs";
        /// <summary>
        /// Every setting is read from this one key. If the key itself is absent, Registry.GetValue
        /// returns null instead of the default, the first Int32 cast throws, and all properties
        /// fall back to the catch block's defaults.
        /// </summary>
        private const string RegistryPathDockingServiceFolder = @"HKEY_LOCAL_MACHINE\SOFTWARE\Talvavan\DockingService";
        //
        // Default values for registry and config file settings.
        //
        private const Int32 DefaultBadRoutingMetricValue = 5000;
        /// <summary>
        /// Flag defaults are 1 or 0 because the registry values are DWORDs, which the constructor
        /// turns into bools with a greater-than-zero test.
        /// </summary>
        private const Int32 DefaultIsRoutingServiceEnabled = 1;
        private const Int32 DefaultAutoScanInterval = 5000;
        private const Int32 DefaultAutoDockEnabled = 1;
        private const Int32 DefaultAutoScanEnabled = 1;
        private const Int32 DefaultIsMaxStorageVidPidUpdateEnabled = 1;
        private const Int32 DefaultAutoCheckMsDockingAPIEntry = 1;
        /// <summary>
        /// 0x00200000 is 2097152.
        /// </summary>
        private const Int32 DefaultMaxStorageBufferSize = 0x00200000;
        private const Int32 DefaultIsCheckRoutingTableEnabled = 0;
        private const Int32 DefaultIsDisconnect11acEnabled = 1;

        /// <summary>
        /// Built once at type initialization. On a 64-bit operating system it points into the
        /// Program Files (x86) folder and names the x64 DLL; otherwise it uses Program Files and
        /// the x86 DLL. The test checks the operating system, not the bitness of the running
        /// process.
        /// </summary>
        private static readonly string DefaultPathToMsDockingProvider =
                Path.Combine(Environment.GetFolderPath(
                                                Environment.Is64BitOperatingSystem 
                                                ? Environment.SpecialFolder.ProgramFilesX86
                                                : Environment.SpecialFolder.ProgramFiles),
                                                @"Wireless Docking", @"MsDockingProvider",
                                                Environment.Is64BitOperatingSystem ? @"WiGigMsApi_x64.dll" : @"WiGigMsApi_x86.dll");

        #endregion

        #region Internal Properties

        /// <summary>
        /// Is state of routing manager: enabled(true)/disabled(false).
        /// </summary>
        internal static bool IsRoutingServiceEnabled
        {
            get;
            // Private setters mean only the static constructor assigns these properties, so each
            // value stays fixed for the life of the process and registry changes are seen only
            // after a restart.
            private set;
        }

        /// <summary>
        /// Routing metric for null route.
        /// </summary>
        internal static UInt32 BadRoutingMetricValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Taken as the raw registry integer with no range check, so zero or negative values pass
        /// through unchanged.
        /// </summary>
        internal static Int32 AutoScanInterval
        {
            get;
            private set;
        }

        internal static bool AutoDockEnabled
        {
            get;
            private set;
        }

        internal static bool AutoScanEnabled
        {
            get;
            private set;
        }

        internal static bool AutoCheckMsDockingAPIEntry
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets a value indicating whether is MaxStorage VID/PID update enabled.
        /// </summary>
        internal static bool IsMaxStorageVidPidUpdateEnabled
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets Max Storage device buffer size.
        /// </summary>
        internal static UInt32 MaxStorageBufferSize
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets a full path to MS Docking Provider DLL.
        /// </summary>
        internal static String PathToMsDockingProvider
        {
            get;
            private set;
        }

        /// <summary>
        ///		Gets an indicator of the requirement to check the routing table before connecting to wireless docking.
        ///		True is check required, otherwise false.
        /// </summary>
        internal static Boolean IsCheckRoutingTableEnabled
        {
            get;
            private set;
        }

        /// <summary>
        ///     Gets a value indicating whether is 11ac disconnection enabled.
        /// </summary>
        internal static bool IsDisconnect11acEnabled
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        static GlobalParameters()
        {
            try
            {
                object value;
                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "IsRoutingServiceEnabled",
                    DefaultIsRoutingServiceEnabled);

                // Any positive DWORD enables the flag; zero or a negative value disables it.
                GlobalParameters.IsRoutingServiceEnabled = (Int32)value > 0;

                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "BadRoutingMetricValue",
                    DefaultBadRoutingMetricValue);

                // The DWORD arrives boxed as Int32 and is cast unchecked to UInt32, so a stored
                // 0xFFFFFFFF is read as -1 and becomes 4294967295.
                GlobalParameters.BadRoutingMetricValue = (UInt32)((Int32)value);

                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "AutoScanInterval",
                    DefaultAutoScanInterval);

                GlobalParameters.AutoScanInterval = (Int32)value;

                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "AutoDockEnabled",
                    DefaultAutoDockEnabled);

                GlobalParameters.AutoDockEnabled = (Int32)value > 0;

                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "AutoScanEnabled",
                    DefaultAutoScanEnabled);

                GlobalParameters.AutoScanEnabled = (Int32)value > 0;

                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "AutoCheckMsDockingAPIEntry",
                    DefaultAutoCheckMsDockingAPIEntry);

                GlobalParameters.AutoCheckMsDockingAPIEntry = (Int32)value > 0;

                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "MaxStorageBufferSize",
                    DefaultMaxStorageBufferSize);

                // Same unchecked reinterpretation as BadRoutingMetricValue; the default gives
                // 2097152.
                GlobalParameters.MaxStorageBufferSize = (UInt32) ((Int32) value);

                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "MaxStorageVidPidUpdateEnabled",
                    DefaultIsMaxStorageVidPidUpdateEnabled);

                GlobalParameters.IsMaxStorageVidPidUpdateEnabled = (Int32) value > 0;

                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "PathToMsDockingProvider",
                    DefaultPathToMsDockingProvider);

                // Used exactly as stored. A registry value that is not a string makes this cast
                // throw, which sends every setting to its defaults.
                GlobalParameters.PathToMsDockingProvider = (String)value;

                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "IsCheckRoutingTableEnabled",
                    DefaultIsCheckRoutingTableEnabled);

                GlobalParameters.IsCheckRoutingTableEnabled = (Int32)value > 0;

                value = Microsoft.Win32.Registry.GetValue(
                    RegistryPathDockingServiceFolder,
                    "IsDisconnect11acEnabled",
                    DefaultIsDisconnect11acEnabled);

                GlobalParameters.IsDisconnect11acEnabled = (Int32)value > 0;
            }
            catch (Exception ex)
            {
                // Reached on the first failing read. Defaults here mirror the constants, with the
                // DWORD flags written directly as true or false, so one bad value also resets
                // settings that were already read successfully.
                Trace.TraceError($"DockingService - Exception occured in GlobalParameters initialization: {ex}");
                GlobalParameters.IsRoutingServiceEnabled = true;
                GlobalParameters.BadRoutingMetricValue = DefaultBadRoutingMetricValue;
                GlobalParameters.MaxStorageBufferSize = DefaultMaxStorageBufferSize;
                GlobalParameters.AutoScanInterval = DefaultAutoScanInterval;
                GlobalParameters.AutoDockEnabled = true;
                GlobalParameters.AutoCheckMsDockingAPIEntry = true;
                GlobalParameters.AutoScanEnabled = true;
                GlobalParameters.MaxStorageBufferSize = DefaultMaxStorageBufferSize;
                GlobalParameters.IsMaxStorageVidPidUpdateEnabled = true;
                GlobalParameters.PathToMsDockingProvider = DefaultPathToMsDockingProvider;
                // False matches DefaultIsCheckRoutingTableEnabled being 0; it is the only flag
                // whose default is off.
                GlobalParameters.IsCheckRoutingTableEnabled = false;
                GlobalParameters.IsDisconnect11acEnabled = true;
            }
        }

        #endregion
    }

    #endregion
}
