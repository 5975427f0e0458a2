using System;
using System.Net;
using System.Runtime.InteropServices;

namespace RoutingHelper
{
    /// <summary>
    /// Wraps the iphlpapi route functions. Both public methods catch every exception, so a failure
    /// shows up as false or null and never as an exception.
    /// </summary>
    public static class IpRoutingHelper
    {
        private const int Success = 0;

        /// <summary>
        ///  The CreateIpForwardEntry function adds a new route to the IP routing table.
        /// </summary>
        /// <returns> Returns 0 on success or an error code when the operation failed. </returns>
        [DllImport("Iphlpapi.dll", EntryPoint = "CreateIpForwardEntry", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern int CreateIpForwardEntry(ref IpForwardRow pRoute);

        [DllImport("Iphlpapi.dll", EntryPoint = "GetIpForwardTable", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern int GetIpForwardTable(IntPtr pIpForwardTable, ref int pdwSize, bool bOrder);

        /// <summary>
        ///     Add a new route to the IP routing table
        /// </summary>
        /// <returns>Returns true if the creation of the IP routing table entry has been done successfully</returns>
        public static bool CreateIpForwardEntry(IpForwardEntry entry)
        {
            try
            {
                var route = new IpForwardRow
                {
                    dwForwardDest = BitConverter.ToUInt32(entry.Destination.GetAddressBytes(), 0),
                    dwForwardMask = BitConverter.ToUInt32(entry.Mask.GetAddressBytes(), 0),
                    dwForwardNextHop = BitConverter.ToUInt32(entry.Gateway.GetAddressBytes(), 0),
                    dwForwardMetric1 = entry.Metric,
                    dwForwardType = entry.ForwardType,
                    dwForwardProto = entry.ForwardProtocol,
                    dwForwardAge = 0,
                    dwForwardIfIndex = entry.InterfaceIndex
                };

                // Any nonzero Win32 error becomes false, and the error code itself is dropped.
                var returnValue = CreateIpForwardEntry(ref route);
                return (returnValue == Success);
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        ///     Gets the current IP routing table.
        /// </summary>
        /// <returns>Returns an array of IpForwardEntry containing the current IP routing table</returns>
        public static IpForwardEntry[] GetIpForwardTable()
        {  
            // Returns null on any failure. An empty table gives an empty array.
            try
            {
                // Call GetIpForwardTable with a null pointer so we get the number of bytes needed
                var pIpForwardTable = IntPtr.Zero;
                var size = 0;
                // With a null buffer the call fails and writes the required byte count into size,
                // so its return value is ignored.
                GetIpForwardTable(pIpForwardTable, ref size, true);
                pIpForwardTable = Marshal.AllocHGlobal(size);
                // If the table grows between the two calls, this call fails and the method returns
                // null without retrying.
                if (GetIpForwardTable(pIpForwardTable, ref size, true) != Success)
                {
                    Marshal.FreeHGlobal(pIpForwardTable);
                    return null;
                }

                // Create a new IpForwardTable containing the pointer returned by GetIpForwardTable
                var ipForwardTable = (IpForwardTable)Marshal.PtrToStructure(pIpForwardTable, typeof(IpForwardTable));

                // Create the new IpForwardEntry list to store the values
                var ipForwardEntries = new IpForwardEntry[ipForwardTable.Size];

                // Get the pointer to the first element of the array
                var p = pIpForwardTable + Marshal.SizeOf(ipForwardTable.Size);

                // Row i starts at 4 + i * SizeOf(IpForwardRow) bytes into the buffer, because the
                // count field is 4 bytes. The raw uints go back into IPAddress unchanged, so the
                // byte order matches what CreateIpForwardEntry writes.
                for (var i = 0; i < ipForwardTable.Size; i++)
                {
                    // Convert the pointer to a IpForwardRow
                    var row = (IpForwardRow)Marshal.PtrToStructure(p, typeof(IpForwardRow));

                    // Add the converted IpForwardEntry to the array
                    ipForwardEntries[i] = new IpForwardEntry
                    {
                        Destination = new IPAddress(row.dwForwardDest),
                        Mask = new IPAddress(row.dwForwardMask),
                        Gateway = new IPAddress(row.dwForwardNextHop),
                        Metric = row.dwForwardMetric1,
                        InterfaceIndex = row.dwForwardIfIndex,
                        ForwardProtocol = row.dwForwardProto,
                        ForwardType = row.dwForwardType
                    };

                    // Move the pointer to the next element of the array
                    p += Marshal.SizeOf(typeof(IpForwardRow));
                }

                // Free the memory allocated on the Heap.
                Marshal.FreeHGlobal(pIpForwardTable);

                return ipForwardEntries;
            }
            catch
            {
                return null;
            }
        }
    }
}
