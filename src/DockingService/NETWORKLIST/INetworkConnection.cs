/*
 * Declares the COM interface for one network connection, giving its connectivity flags plus
 * connection and adapter GUIDs.
 */
using System;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
	[TypeIdentifier]
	[Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B")]
	[ComImport]
	public interface INetworkConnection
	{
		[DispId(4)]
		NLM_CONNECTIVITY GetConnectivity();

		[DispId(5)]
		Guid GetConnectionId();

		[DispId(6)]
		Guid GetAdapterId();
	}
}
