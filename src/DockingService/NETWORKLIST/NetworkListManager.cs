/*
 * Local embedded declaration of the COM network list manager, matched by GUID.
 */
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
	[ComImport]
	[Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
	[CoClass(typeof(object))]
	[TypeIdentifier]
	public interface NetworkListManager : INetworkListManager
	{
	}
}
