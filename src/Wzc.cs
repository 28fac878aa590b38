using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using static WelnoLin.ConnectionManager;
using WelnoLin.WzcStructs;
using Microsoft.Win32;

namespace WelnoLin
{
	/// <summary>
	/// 	This class wraps the Native Win32 API calls related to 
	/// 	the WZC_WLAN_CONFIG structure and related availability,
	/// 	preferred lists and zero configuration.
	/// </summary>
	/// <remarks>
	/// 	This class should always use WLAN_xxx versus WZC_xxx for system calls as 
	/// 	the WZC_xxx version has been deprecated, even though the underlying native structures are the same 
	/// 	(WZC_WLAN_CONFIG versus WLAN_CONFIG).
	/// </remarks>
	public class Wzc
	{
		#region private fields

		private readonly string _interfaceName;

		private RawInterfaceEntry _rawInterfaceEntry;	

		private RawWlanConfig[] _nearbyNetworks;
		private RawWlanConfig[] _preferredNetworks;
		private RawWlanConfig _connectedWlanConfig;
		private static int _wrongListCount;
		private static RawWlanConfig[] _lastNearbyNetworks = new RawWlanConfig[0];

		#endregion

		#region ctor

		private Wzc(string interfaceName)
		{
			_interfaceName = interfaceName;
		}

		#endregion

		#region public properties

		/// <summary>
		/// Gets the WZC interface name, such as "\Device\{04692DEA-3D61-4450-8496-23F8C4D78500}"
		/// </summary>
		public string InterfaceName
		{
			get { return _interfaceName; }
		}

	
		/// <summary>
		/// Gets the nearby networks.  Requires 'Refresh' be called.
		/// </summary>
		public RawWlanConfig[] NearbyNetworks
		{
			get { return _nearbyNetworks; }
		}

		/// <summary>
		/// Gets the preferred networks.  Requires 'Refresh' be called.
		/// </summary>
		public RawWlanConfig[] PreferredNetworks
		{
			get { return _preferredNetworks; }
		}

		/// <summary>
		/// Provides the connected network.  Requires 'Refresh' be called.
		/// </summary>
		public RawWlanConfig ConnectedWlanConfig
		{
			get { return _connectedWlanConfig; }
		}

		#endregion

		#region public methods

	
		/// <summary>
		/// Gets a new Wzc instance for the default wireless interface.
		/// </summary>
		/// <returns></returns>
		public static Wzc GetDefaultWzcInterface()
		{
			string interfaceName;
			// Eight bytes hold the enumeration descriptor: a 32-bit count at offset 0 and a 32-bit
			// list pointer at offset 4.
			IntPtr pListDesc = Marshal.AllocHGlobal(8);

			try
			{
				// Get the wireless interface count and list pointer.
				if (NativeWin32.WzcEnumInterfaces(null, pListDesc) != NativeWin32.ERROR_SUCCESS)
				{
					throw new InvalidOperationException("Failed to get wireless device list");
				}

				int count = Marshal.ReadInt32(pListDesc, 0);
				// Reading the pointer as Int32 assumes a 32-bit process, which holds on this
				// platform.
				IntPtr pList = (IntPtr) Marshal.ReadInt32(pListDesc, 4);

				// Only the first interface is used; its name pointer sits 4 bytes into the first
				// list entry. A zero count or null list yields null, which is rejected below.
				interfaceName = (count != 0 && pList != IntPtr.Zero ? Marshal.PtrToStringUni((IntPtr) (pList.ToInt32() + 4)) : null);
			}
			finally
			{
				// Free the pListDesc
				Marshal.FreeHGlobal(pListDesc);
			}
			
			if (interfaceName == null)
			{
				throw new InvalidOperationException("No WLAN device found");
			}

			return new Wzc(interfaceName);
		}

		/// <summary>
		/// Sets whether or not pop-up balloons are shown for wireless status changes.
		/// </summary>
		/// <param name="enable"></param>
		public static void SetPopupNotifications(bool enable)
		{
			// Renaming the Dll value with a leading underscore keeps the driver from loading at
			// next start, which suppresses the pop-ups; enable=false writes the underscored name.
			RegistryKey ethmanKey = Registry.LocalMachine.CreateSubKey("Drivers\\BuiltIn\\Ethman");
			if (ethmanKey != null)
			{
                ethmanKey.SetValue("Dll", string.Format("{0}{1}", enable ? "" : "_", "ethman.dll"));
				ethmanKey.Close();
			}
		}

		/// <summary>
		/// Refreshes all the wireless data.
		/// This property requires that full system access is
		/// granted to SecurityPermissionFlag.UnmanagedCode.
		/// </summary>
		public void Refresh()
		{
			// Build the interface entry structure
			RawInterfaceEntry rawInterfaceEntry = new RawInterfaceEntry
			                                      	{
			                                      		Name = _interfaceName
			                                      	};

			// Allocate native storage for the interface entry
			IntPtr pRawInterfaceEntry = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RawInterfaceEntry)));

			try
			{
				// Copy memory from the interface entry to native storage
				Marshal.StructureToPtr(rawInterfaceEntry, pRawInterfaceEntry, false);

				InterfaceFlags outFlags;
				// The name must already be marshalled into native storage, because the query fills
				// the rest of the same block in place.
				if (NativeWin32.WzcQueryInterface(null, InterfaceFlags.All, pRawInterfaceEntry, out outFlags) !=
				    NativeWin32.ERROR_SUCCESS)
				{
					throw new InvalidOperationException("Failed to query WZC");
				}

				// Everything read from the native entry is copied out before WzcDeleteIntfObj
				// frees the buffers it points into.
				try
				{
					// Get the new interface entry
					_rawInterfaceEntry =
						(RawInterfaceEntry) Marshal.PtrToStructure(pRawInterfaceEntry, typeof(RawInterfaceEntry));

					// Get the nearby networks
					RawWlanConfig[] networks = _rawInterfaceEntry.GetNearbyNetworks();
					_nearbyNetworks = new RawWlanConfig[networks.Length];
					for (int i = 0; i < networks.Length; i++)
					{
						// Clone detaches each entry from native memory that is released in the
						// finally block below.
						networks[i] = networks[i].Clone();
					}

					// Only the clones reach the cached list.
					Array.Copy(networks, _nearbyNetworks, networks.Length);

					// Get the preferred networks
					networks = _rawInterfaceEntry.GetPreferredNetworks();
					_preferredNetworks = new RawWlanConfig[networks.Length];
					for (int i = 0; i < networks.Length; i++)
					{
						_preferredNetworks[i] = networks[i].Clone();
					}

					// Determine the connected network, from amongst the nearby networks found
					_connectedWlanConfig = new RawWlanConfig();
					// The connected network is the nearby entry whose MAC matches the interface
					// BSSID; with no match it stays a default RawWlanConfig, and with duplicates
					// the last match wins.
					foreach (RawWlanConfig network in _nearbyNetworks)
					{
						if (_rawInterfaceEntry.GetMacAddress().Equals(network.MacAddress))
						{
							this._connectedWlanConfig = network;
						}
					}
				}
				finally
				{
					// Free the new interface entry
					NativeWin32.WzcDeleteIntfObj(pRawInterfaceEntry);
				}
			}
			finally
			{
				// Free the pRawInterfaceEntry
				Marshal.FreeHGlobal(pRawInterfaceEntry);
			}
		}

		/// <summary>
		/// Disconnects from the currently connected network, if any.
		/// This property requires that full system access is
		/// granted to SecurityPermissionFlag.UnmanagedCode.
		/// </summary>
		public void Disconnect()
		{
			// Build the interface entry structure with preferred network
			// list intentionally set to empty.
			RawInterfaceEntry rawInterfaceEntry = new RawInterfaceEntry
			                                      	{
			                                      		Name = _interfaceName
			                                      	};
			// An empty preferred list makes the service drop the current association, which is how
			// disconnecting works here.
			rawInterfaceEntry.SetPreferredNetworkList(new RawWlanConfig[0]);

			// Allocate native storage for the interface entry
			IntPtr pRawInterfaceEntry = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RawInterfaceEntry)));
			
			try
			{
				// Copy memory from the interface entry to native storage
				Marshal.StructureToPtr(rawInterfaceEntry, pRawInterfaceEntry, false);

				InterfaceFlags outFlags;
				if (NativeWin32.WzcSetInterface(
					null, 
					InterfaceFlags.PreferredList, 
					pRawInterfaceEntry, 
					out outFlags) != NativeWin32.ERROR_SUCCESS)
				{
					throw new InvalidOperationException("Failed to set WZC");
				}

				// This runs only on success; on failure the exception skips it and only the
				// HGlobal block is freed.
				NativeWin32.WzcDeleteIntfObj(pRawInterfaceEntry);
			}
			finally
			{
				// Free native storage for the interface entry
				Marshal.FreeHGlobal(pRawInterfaceEntry);
			}
			// Refresh re-reads state so the cached lists reflect the change.
			this.Refresh();
		}
		
		/// <summary>
		/// Connect to a specific known network.
		/// This property requires that full system access is
		/// granted to SecurityPermissionFlag.UnmanagedCode.
		/// </summary>
		/// <param name="network"></param>
		public void ConnectToNetwork(KnownNetwork network)
		{
			RawWlanConfig rawWlanConfig = new RawWlanConfig();
			rawWlanConfig.Initialize(network);
			rawWlanConfig.ApplyKey(network.KeyData);
			
			// The built config is stored back on the caller's network object as a side effect.
			network.WlanConfig = rawWlanConfig;

			// Set the preferred networks
			SetPreferredNetworkList(new []{rawWlanConfig});
		}

		/// <summary>
		/// Sets the list of preferred networks.
		/// This property requires that full system access is
		/// granted to SecurityPermissionFlag.UnmanagedCode.
		/// </summary>
		/// <param name="preferredNetworks"></param>
		public void SetPreferredNetworkList(RawWlanConfig[] preferredNetworks)
		{
			RawInterfaceEntry rawInterfaceEntry = new RawInterfaceEntry
			                                      	{
			                                      		Name = _interfaceName
			                                      	};
			rawInterfaceEntry.SetPreferredNetworkList(preferredNetworks);
			
			// Allocate native storage for the interface entry
			IntPtr pRawInterfaceEntry = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RawInterfaceEntry)));
			
			try
			{
				// Copy memory from the interface entry to native storage
				Marshal.StructureToPtr(rawInterfaceEntry, pRawInterfaceEntry, false);

				InterfaceFlags outFlags;
				if (NativeWin32.WzcSetInterface(
					null, 
					InterfaceFlags.PreferredList, 
					pRawInterfaceEntry, 
					out outFlags) != NativeWin32.ERROR_SUCCESS)
				{
					throw new InvalidOperationException("Failed to set WZC");
				}

				// Get the new interface entry
				_rawInterfaceEntry = (RawInterfaceEntry) Marshal.PtrToStructure(pRawInterfaceEntry, typeof(RawInterfaceEntry));
				NativeWin32.WzcDeleteIntfObj(pRawInterfaceEntry);
			}
			finally
			{
				// Free native storage for the interface entry
				Marshal.FreeHGlobal(pRawInterfaceEntry);
			}
			// Refresh replaces _rawInterfaceEntry read above, so its value is short-lived.
			this.Refresh();
		}

		#endregion

		#region private methods
		/// <summary>
		/// Refresh each of the flags associated with the state of the wireless interface.
		/// </summary>
		/// <param name="flags"></param>
		private void Reset(InterfaceFlags flags)
		{
			// Build the interface entry structure
            RawInterfaceEntry rawInterfaceEntry = new RawInterfaceEntry
                                                  	{
                                                  		Name = _interfaceName
                                                  	};
			
			// Allocate native storage for the interface entry
			IntPtr pRawInterfaceEntry = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RawInterfaceEntry)));
			
			try
			{
				// Copy memory from the interface entry to native storage
				Marshal.StructureToPtr(rawInterfaceEntry, pRawInterfaceEntry, false);

				InterfaceFlags outFlags;
				if (NativeWin32.WzcRefreshInterface(null, flags, pRawInterfaceEntry, out outFlags) !=
				    NativeWin32.ERROR_SUCCESS)
				{
					throw new InvalidOperationException("Failed to refresh WZC");
				}

				NativeWin32.WzcDeleteIntfObj(pRawInterfaceEntry);
			}
			finally
			{
				// Free native storage for the interface entry
				Marshal.FreeHGlobal(pRawInterfaceEntry);
			}
			// Every Reset ends in Refresh, so _nearbyNetworks is current when ScanNearbyNetworks
			// checks it.
			this.Refresh();
		}

		/// <summary>
		/// Performs a nearby network scan, and then refreshes to get the new nearby network list.
		/// If the scan completes within the rescan timeout, or finds no networks, the previous
		/// list is returned, so that the user is not shown an empty list after a single failed read.
		/// This property requires that full system access is
		/// granted to SecurityPermissionFlag.UnmanagedCode.
		/// </summary>
		public RawWlanConfig[] ScanNearbyNetworks()
		{
			// get the rescan timeout
			WzcContext context = GetContext();

			// remember the starting time
			int startTime = Environment.TickCount;

			// refresh Zero Config properties
			this.Reset(InterfaceFlags.ListScan);

			// determine an elapsedTime to decide a rescan is needed
			bool fastRescan = Environment.TickCount - startTime < context.RescanTimeout;

			// if the scan was quick, or no networks were found, keep the previous list
			if (fastRescan || _nearbyNetworks.Length == 0)
			{
				// if the scan was not quick, count the empty result
				if (!fastRescan)
				{
					// Counts slow empty scans across all instances, since the counter is static.
					_wrongListCount++;
					// The first two slow empty scans keep the last good list; from the third on
					// the empty list is published. For example counts 1 and 2 keep the old list, 3
					// replaces it.
					if (_wrongListCount > 2)	// try twice before showing empty list
					{
						_lastNearbyNetworks = _nearbyNetworks;
					} 
				}
			}
			else
			{
				// success, store the valid list
				_wrongListCount = 0;
				// A separate copy means a later Refresh does not alter the list already returned.
				_lastNearbyNetworks = new RawWlanConfig[_nearbyNetworks.Length];
                Array.Copy(_nearbyNetworks, _lastNearbyNetworks, _nearbyNetworks.Length);
			}

			// Before any successful scan this is an empty array.
			return _lastNearbyNetworks;
		}

        /// <summary>
        /// Gets the IP Address of this interface.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// This matches up the ConnectionManager DetailedConnectionStatus of the same 
        /// name to get the IPAddress.
        /// </remarks>
        public IPAddress GetCurrentIPAddress()
        {
            List<DetailedConnectionStatus> connectionList = ConnectionManager.GetConnectionList();
            foreach (var status in connectionList)
            {
                // Matching is by exact adapter name; the first matching status wins.
                if (status.AdapterName == _interfaceName) return status.IPAddres;
            }
            // Loopback, not null, signals that no matching connection was found.
            return IPAddress.Loopback;
        }

		/// <summary>
		/// Gets the Wireless Policy Context.
		/// </summary>
		/// <returns></returns>
		public static WzcContext GetContext()
		{
			WzcContext wzcContext = new WzcContext();
			IntPtr pContext = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WzcContext)));
			try
			{
				Marshal.StructureToPtr(wzcContext, pContext, false);
				uint outFlags;
				// Zero flags are passed as the query selector; the struct is copied in first so
				// the service fills an initialized block.
				if (NativeWin32.WzcQueryContext(null, 0x0, pContext, out outFlags) != NativeWin32.ERROR_SUCCESS)
				{
					throw new InvalidOperationException("Failed to get WZC context");
				}
				wzcContext = (WzcContext)Marshal.PtrToStructure(pContext, typeof(WzcContext));
				return wzcContext;
			}
			finally
			{
				Marshal.FreeHGlobal(pContext);
			}
		}
		#endregion


	}
}
