/*
 * Describes one radio device and finds or switches the Wi-Fi radio through NativeWin32. Both
 * static methods fetch the native device list, follow its pNext chain to the first entry whose
 * DeviceType is 1, and free the list in a finally block even when they return early or throw.
 */
using System;
using System.Runtime.InteropServices;
using WelnoLin.WiFiHardwareStructs;

namespace WelnoLin
{
	public class WirelessHardware
	{
		private readonly string _displayName;
		private readonly string _guid;
		private readonly string _name;
		private readonly DeviceState _state;

		public WirelessHardware(string deviceName, string deviceDisplayName, DeviceState state)
		{
			// deviceName must contain a backslash: the part before it becomes Guid and the part
			// after it Name, so "ABC\XYZ" gives Guid "ABC" and Name "XYZ"; without one, indexing
			// [1] throws.
			string[] deviceNameSplitted = deviceName.Split('\\');
			_guid = deviceNameSplitted[0]; // GUID
			_name = deviceNameSplitted[1]; // Name
			_displayName = deviceDisplayName;
			_state = state;
		}

		public string Guid
		{
			get { return _guid; }
		}

		public string Name
		{
			get { return _name; }
		}

		public string DisplayName
		{
			get { return _displayName; }
		}

		public DeviceState State
		{
			get { return _state; }
		}

		private static IntPtr GetDevicesPtr()
		{
			IntPtr ptr = IntPtr.Zero;
			// Any non-zero return is treated as failure and throws.
			if (NativeWin32.GetWirelessDevices(ref ptr, 0) != 0)
			{
				throw new Exception("Error while getting list of radio devices");
			}
			return ptr;
		}

		public static WirelessHardware GetDefaultWiFiHardware()
		{
			IntPtr devicesListPtr = GetDevicesPtr();
			try
			{
				IntPtr currentRadioDeviceDescription = devicesListPtr;
				while (currentRadioDeviceDescription != IntPtr.Zero)
				{
					var struc = (RadioDeviceDescription) Marshal.PtrToStructure(currentRadioDeviceDescription,
																				typeof (RadioDeviceDescription));


					if (struc.DeviceType == 1) // WiFi
					{
						// The strings are copied out of native memory here, before the finally
						// block frees the list they live in.
						return new WirelessHardware(
							Marshal.PtrToStringUni(struc.pszDeviceName),
							Marshal.PtrToStringUni(struc.pszDisplayName),
							(DeviceState) struc.dwState);
					}
					currentRadioDeviceDescription = struc.pNext;
				}
			}
			finally
			{
				NativeWin32.FreeDevicesList(devicesListPtr);
			}
			// null means the list held no device of type 1.
			return null;
		}

		public static void ChangeState(DeviceState newState)
		{
			IntPtr devicesListPtr = GetDevicesPtr();
			try
			{
				IntPtr currentRadioDeviceDescription = devicesListPtr;
				while (currentRadioDeviceDescription != IntPtr.Zero)
				{
					var struc = (RadioDeviceDescription) Marshal.PtrToStructure(currentRadioDeviceDescription,
																				typeof (RadioDeviceDescription));
					if (struc.DeviceType == 1) // WiFi
					{
						// The native call is skipped when the device already has the requested
						// state; only the first Wi-Fi device is considered before the loop stops.
						if (struc.dwState != (int) newState)
						{
							if (NativeWin32.ChangeRadioState(currentRadioDeviceDescription, (int) newState, 1) != 0)
							{
								throw new ApplicationException("Failed to change WiFi state");
							}
						}
						break;
					}
					currentRadioDeviceDescription = struc.pNext;
				}
			}
			finally
			{
				NativeWin32.FreeDevicesList(devicesListPtr);
			}
		}
	}
}
