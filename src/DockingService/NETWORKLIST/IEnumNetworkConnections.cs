/*
 * Local embedded declaration of the COM network-connection enumerator, iterable through foreach.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
	[TypeIdentifier]
	[Guid("DCB00006-570F-4A9B-8D69-199FDBA5723B")]
	[ComImport]
	public interface IEnumNetworkConnections : IEnumerable
	{
	}
}
