using System;
using System.Runtime.InteropServices;

namespace WiGigMsApiLogic
{
    /// QueryVisibleResults is a callback listener registered on a specific query.
/// 
/// They are executed when a device is either detected or undetected. This callback is executed
/// for a specific access point.
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void QueryVisibleResults(
  ulong queryId,
  IntPtr callBackContext,
  uint error,
  [MarshalAs(UnmanagedType.LPStruct)] VisibleDock dock
);
}
