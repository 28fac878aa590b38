using System;
using System.Runtime.InteropServices;

namespace WelnoLin.WiFiHardwareStructs
{
	/// <summary>
	/// The native RDD: one radio device in the linked list from GetWirelessDevices.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct RadioDeviceDescription
	{
		public IntPtr pNext;
		public IntPtr pszDeviceName;
		public IntPtr pszDisplayName;
		public int dwState;
		public int dwDesired;
		public int DeviceType;
	}
}
