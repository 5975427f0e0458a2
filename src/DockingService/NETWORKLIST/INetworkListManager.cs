/*
 * Declares the Network List Manager's COM interface, used to list networks filtered by
 * NLM_ENUM_NETWORK flags or to fetch one network by GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
	[TypeIdentifier]
	[Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
	[ComImport]
	public interface INetworkListManager
	{
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IEnumNetworks GetNetworks([In] NLM_ENUM_NETWORK Flags);

		[DispId(2)]
		[return: MarshalAs(UnmanagedType.Interface)]
		INetwork GetNetwork([In] Guid gdNetworkId);
	}
}
