using System;
using System.Runtime.InteropServices;

namespace WiGigMsApiLogic
{
    /// ConnectionListeners are executed as callbacks when a station connects or disconnects.
/// 
/// Registered listener is executed when ConnectionListeners_Start() is executed.
/// When executed, previous connects would appear. i.e. as connect notification (also on
/// internal executions).
/// 
/// Registered listener is executed on any new connect/disconnect event.
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void ConnectionListener(
  ulong registration,
  IntPtr pvContext,
  ConnectionKindEnum kind,
  uint reason,
  [MarshalAs(UnmanagedType.LPStruct)] DockProfile profile
);
}
