/*
 * Declares the IUnknown-based callback interface used for network events: a network being added or
 * deleted, or its connectivity or properties changing.
 */
using System;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
	[ComImport]
	[TypeIdentifier]
	[Guid("DCB00004-570F-4A9B-8D69-199FDBA5723B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface INetworkEvents
	{
		void NetworkAdded([In] Guid networkId);

		void NetworkDeleted([In] Guid networkId);

		void NetworkConnectivityChanged([In] Guid networkId, [In] NLM_CONNECTIVITY newConnectivity);

		void NetworkPropertyChanged([In] Guid networkId, [In] NLM_NETWORK_PROPERTY_CHANGE Flags);
	}
}
