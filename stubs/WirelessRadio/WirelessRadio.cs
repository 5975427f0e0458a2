// Stand-in for the WiGig driver and the Windows WLAN API, for running the docking engine off Windows.
// It is not part of the product: its adapters, the docks in range and the connections are all read from
// one plain file that a tester writes (see README.md, "Stand-ins"), and the connections are written back
// to it, so that separate processes see one radio.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace WirelessRadio
{
    /// <summary>
    ///     A wireless adapter as the radio reports it.
    /// </summary>
    public class RadioAdapter
    {
        public Guid Id { get; set; }
        public uint Index { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Is11ad { get; set; }
        public uint Metric { get; set; }

        /// <summary>
        ///     The address the adapter has now: null while it is not connected.
        /// </summary>
        public IPAddress Address { get; set; }

        /// <summary>
        ///     The SSID the adapter is connected to, or null.
        /// </summary>
        public string ConnectedSsid { get; set; }
    }

    /// <summary>
    ///     A network that an adapter sees.
    /// </summary>
    public class RadioNetwork
    {
        public string Ssid { get; set; }
        public string DockId { get; set; }
        public string DockName { get; set; }
        public bool IsSecured { get; set; }
        public bool IsConnected { get; set; }
    }

    /// <summary>
    ///     The radio: scans, connects and disconnects adapters, on the state kept in its file.
    /// </summary>
    public class Radio
    {
        #region Fields

        private const string FileVariable = "WIRELESS_STANDIN_FILE";
        private static readonly object FileLocker = new object();
        private readonly string _filePath;

        #endregion

        #region Constructors

        public Radio()
        {
            _filePath = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(_filePath))
            {
                _filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Brabevik", "WirelessStandIn.txt");
            }
        }

        #endregion

        #region Events

        /// <summary>
        ///     Raised when an adapter of this process has connected and got its address.
        /// </summary>
        public event EventHandler<RadioAdapter> Connected;

        #endregion

        #region Public Methods

        public RadioAdapter[] GetAdapters()
        {
            return Read().Adapters;
        }

        /// <summary>
        ///     Scans on the adapter: the networks in range of its band.
        /// </summary>
        public RadioNetwork[] Scan(Guid adapterId)
        {
            var state = Read();
            var adapter = state.Adapters.FirstOrDefault(a => a.Id == adapterId);
            if (adapter == null)
            {
                return new RadioNetwork[0];
            }

            return state.Networks.Where(n => n.Is11ad == adapter.Is11ad).Select(n => new RadioNetwork
            {
                Ssid = n.Ssid,
                DockId = n.Dock.Id,
                DockName = n.Dock.Name,
                IsSecured = n.Dock.Key != null,
                IsConnected = n.Ssid == adapter.ConnectedSsid
            }).ToArray();
        }

        /// <summary>
        ///     Checks a key against the dock of the network: an open dock takes none.
        /// </summary>
        public bool CheckKey(string ssid, string key)
        {
            var network = Read().Networks.FirstOrDefault(n => n.Ssid == ssid);
            return network != null && TakesKey(network.Dock, key);
        }

        /// <summary>
        ///     Connects the adapter to the network when the adapter sees it and the key is the dock's.
        /// </summary>
        public bool Connect(Guid adapterId, string ssid, string key)
        {
            RadioAdapter adapter;
            lock (FileLocker)
            {
                var state = Read();
                adapter = state.Adapters.FirstOrDefault(a => a.Id == adapterId);
                var network = state.Networks.FirstOrDefault(n => n.Ssid == ssid);
                if (adapter == null || network == null || network.Is11ad != adapter.Is11ad || !TakesKey(network.Dock, key))
                {
                    return false;
                }

                WriteConnection(adapterId, ssid);
                adapter = GetAdapters().First(a => a.Id == adapterId);
            }

            Connected?.Invoke(this, adapter);
            return true;
        }

        public void Disconnect(Guid adapterId)
        {
            lock (FileLocker)
            {
                WriteConnection(adapterId, null);
            }
        }

        #endregion

        #region Private Methods

        private class Dock
        {
            public string Id;
            public string Name;
            public string Key;
        }

        private class Network
        {
            public string Ssid;
            public bool Is11ad;
            public Dock Dock;
        }

        private class State
        {
            public RadioAdapter[] Adapters;
            public List<Network> Networks;
        }

        /// <summary>
        ///     Reads the file: "adapter ID INDEX BAND ADDRESS METRIC NAME DESCRIPTION", "dock ID KEY NAME",
        ///     "network DOCK-ID BAND SSID" and "connected ADAPTER-ID SSID" lines; the last field runs to the end.
        /// </summary>
        private State Read()
        {
            string[] lines;
            lock (FileLocker)
            {
                lines = File.ReadAllLines(_filePath);
            }

            var records = lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray();
            var docks = records.Where(r => r.StartsWith("dock ")).Select(r => Fields(r, 4))
                .ToDictionary(f => f[1], f => new Dock { Id = f[1], Key = f[2] == "-" ? null : f[2], Name = f[3] });
            var networks = records.Where(r => r.StartsWith("network ")).Select(r => Fields(r, 4))
                .Select(f => new Network { Dock = docks[f[1]], Is11ad = f[2] == "11ad", Ssid = f[3] }).ToList();
            var connections = records.Where(r => r.StartsWith("connected ")).Select(r => Fields(r, 3))
                .ToDictionary(f => Guid.Parse(f[1]), f => f[2]);
            var adapters = records.Where(r => r.StartsWith("adapter ")).Select(r => Fields(r, 8)).Select(f =>
            {
                var id = Guid.Parse(f[1]);
                string ssid;
                connections.TryGetValue(id, out ssid);
                return new RadioAdapter
                {
                    Id = id,
                    Index = uint.Parse(f[2]),
                    Is11ad = f[3] == "11ad",
                    Address = ssid == null ? null : IPAddress.Parse(f[4]),
                    Metric = uint.Parse(f[5]),
                    Name = f[6],
                    Description = f[7],
                    ConnectedSsid = ssid
                };
            }).ToArray();

            return new State { Adapters = adapters, Networks = networks };
        }

        /// <summary>
        ///     True when the key is the dock's, or the dock is open.
        /// </summary>
        private static bool TakesKey(Dock dock, string key)
        {
            return dock.Key == null || dock.Key == key;
        }

        private static string[] Fields(string record, int count)
        {
            var fields = record.Split(new[] { ' ', '\t' }, count, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length != count)
            {
                throw new InvalidDataException("Malformed wireless stand-in record: " + record);
            }

            return fields.Select(f => f.Trim()).ToArray();
        }

        /// <summary>
        ///     Records the adapter's connection in the file (none for a null SSID), keeping every other line.
        /// </summary>
        private void WriteConnection(Guid adapterId, string ssid)
        {
            var lines = File.ReadAllLines(_filePath)
                .Where(l => !(l.StartsWith("connected ") && Guid.Parse(Fields(l, 3)[1]) == adapterId)).ToList();
            if (ssid != null)
            {
                lines.Add(string.Format("connected {0} {1}", adapterId, ssid));
            }

            // Written aside then renamed into place, so that another process never reads half a file.
            var temporaryPath = _filePath + "." + Guid.NewGuid().ToString("N");
            File.WriteAllLines(temporaryPath, lines);
            File.Replace(temporaryPath, _filePath, null);
        }

        #endregion
    }
}
