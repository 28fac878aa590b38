/*
 * Declares the P/Invoke entry points for the Wireless Zero Configuration service and the radio
 * device list; each method maps one native export and carries no managed logic.
 */
using System;
using System.Runtime.InteropServices;
using WelnoLin.WzcStructs;

namespace WelnoLin
{
	/// <summary>
	/// The native Wireless Zero Configuration (wzcsapi.dll) and radio (ossvcs.dll) calls.
	/// </summary>
	internal static class NativeWin32
	{
		/// <summary>
		/// The uint-returning WZC calls report success with this value.
		/// </summary>
		public const uint ERROR_SUCCESS = 0;

		[DllImport("wzcsapi.dll", EntryPoint = "WZCEnumInterfaces", CharSet = CharSet.Unicode)]
		public static extern uint WzcEnumInterfaces(string pSrvAddr, IntPtr pIntfs);

		/// <summary>
		/// The in flags pick the interface fields to read; the out flags report which fields the
		/// service handled.
		/// </summary>
		[DllImport("wzcsapi.dll", EntryPoint = "WZCQueryInterface", CharSet = CharSet.Unicode)]
		public static extern uint WzcQueryInterface(string pSrvAddr, InterfaceFlags dwInFlags, IntPtr pIntf, out InterfaceFlags pdwOutFlags);

		[DllImport("wzcsapi.dll", EntryPoint = "WZCSetInterface", CharSet = CharSet.Unicode)]
		public static extern uint WzcSetInterface(string pSrvAddr, InterfaceFlags dwInFlags, IntPtr pIntf, out InterfaceFlags pdwOutFlags);

		[DllImport("wzcsapi.dll", EntryPoint = "WZCRefreshInterface", CharSet = CharSet.Unicode)]
		public static extern uint WzcRefreshInterface(string pSrvAddr, InterfaceFlags dwInFlags, IntPtr pIntf, out InterfaceFlags pdwOutFlags);

		/// <summary>
		/// Frees the service-allocated buffers inside an interface structure that a query filled.
		/// </summary>
		[DllImport("wzcsapi.dll", EntryPoint = "WZCDeleteIntfObj")]
		public static extern void WzcDeleteIntfObj(IntPtr pIntf);

		[DllImport("wzcsapi.dll", EntryPoint = "WZCQueryContext", CharSet = CharSet.Unicode)]
		public static extern uint WzcQueryContext(string pSrvAddr, uint dwInFlags, IntPtr pContext, out uint pdwOutFlags);

		/// <summary>
		/// Fills pDevices with the head of a RadioDeviceDescription list. ChangeRadioState takes
		/// one node of that list, and the whole list must be released with FreeDevicesList.
		/// </summary>
		[DllImport("ossvcs.dll", EntryPoint = "GetWirelessDevices")]
		public static extern int GetWirelessDevices(ref IntPtr pDevices, int dwFlags);

		[DllImport("ossvcs.dll", EntryPoint = "ChangeRadioState")]
		public static extern int ChangeRadioState(IntPtr pDev, int dwState, int saveAction);

		[DllImport("ossvcs.dll", EntryPoint = "FreeDeviceList")]
		public static extern int FreeDevicesList(IntPtr pDevices);
	}
}
