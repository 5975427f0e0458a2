/*
 * Declares the COM interface for one network known to the Windows Network List Manager, reporting
 * its name, description, GUID, connections and connection state.
 */
using System;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
	/// <summary>
	/// TypeIdentifier makes this an embedded interop type, matched to the COM type by its GUID
	/// rather than by its assembly.
	/// </summary>
	[TypeIdentifier]
	[Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B")]
	[ComImport]
	public interface INetwork
	{
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetName();

		[DispId(3)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDescription();

		[DispId(5)]
		Guid GetNetworkId();

		[DispId(7)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IEnumNetworkConnections GetNetworkConnections();

		bool IsConnectedToInternet
		{
			[DispId(9)]
			get;
		}

		bool IsConnected
		{
			[DispId(10)]
			get;
		}
	}
}
