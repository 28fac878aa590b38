using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The raw native interface structure
	/// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct RawInterfaceEntry
    {
        /// <summary>
        /// Layout must match the native interface entry exactly, since the whole struct is
        /// marshalled to and from native memory.
        /// </summary>
        private IntPtr _name;
        private IntPtr _description;
        private UInt32 _mediaState;
        private UInt32 _mediaType;
        private UInt32 _physicalMediaType;
        private UInt32 _infrastructureMode;
        private UInt32 _authenticationMode;
        private UInt32 _wepStatus;
        private UInt32 _controlFlags;
        private UInt32 _capabilities;
        private RawData _ssid;
        private RawData _bssid;
        private RawData _nearbyNetworks;
        private RawData _preferredNetworks;
        private RawData _controlData;

		/// <summary>
		/// Gets or sets interface name.
		/// </summary>
		public string Name
		{
			set
			{
				// Each set allocates a new BSTR that this struct never frees.
				_name = Marshal.StringToBSTR(value);
			}
			get
			{
				return Marshal.PtrToStringUni(_name);
			}
		}

		/// <summary>
		/// Gets interface description.
		/// </summary>
		public string Description
		{
			get
			{
				return Marshal.PtrToStringUni(_description);
			}
		}

        #region supporting methods

		/// <summary>
		/// Gets SSID of interface.
		/// </summary>
		/// <returns>A string representation of the SSID. Returns empty string if SSID is null/empty.</returns>
        public string GetSsid()
        {
            // An empty SSID returns "" without touching the pointer.
            if (_ssid.Size == 0)
            {
                return "";
            }

            byte[] myByteArray = new byte[_ssid.Size];
            Marshal.Copy(_ssid.Pointer, myByteArray, 0,(int) _ssid.Size);

            // Decoding uses the system default code page, so non-ASCII SSIDs depend on the device
            // locale.
            return Encoding.Default.GetString(myByteArray,0, (int) _ssid.Size);
        }

		private static RawWlanConfig[] GetNetworkList(RawData rawData)
		{
			if (rawData.Size == 0 || rawData.Pointer == IntPtr.Zero)
			{
				return new RawWlanConfig[0];
			}

			// The list block starts with a 32-bit count, then 4 more bytes, then the entries at
			// offset 8.
			int count = Marshal.ReadInt32(rawData.Pointer);
			RawWlanConfig[] networks = new RawWlanConfig[count];

			// Offset arithmetic through ToInt32 assumes 32-bit pointers.
			IntPtr address = (IntPtr) (rawData.Pointer.ToInt32() + 8);
			for (int i = 0; i < networks.Length; ++i)
			{
				networks[i] = (RawWlanConfig) Marshal.PtrToStructure(address, typeof (RawWlanConfig));
				// Entries are packed back to back at the marshalled size of RawWlanConfig.
				address = (IntPtr) (address.ToInt32() + Marshal.SizeOf(typeof (RawWlanConfig)));
			}
		    
			return networks;
		}

		/// <summary>
		/// Gets all the known networks (have been connected to previously).
		/// </summary>
		/// <returns></returns>
		public RawWlanConfig[] GetPreferredNetworks()
		{
			return GetNetworkList(_preferredNetworks);
		}

		/// <summary>
		/// Gets all the nearby networks (reported from a network scan).
		/// </summary>
		/// <returns></returns>
		public RawWlanConfig[] GetNearbyNetworks()
		{
			return GetNetworkList(_nearbyNetworks);
		}

		/// <summary>
		/// Returns the mac address for this instance.
		/// </summary>
		/// <returns></returns>
		public MacAddress GetMacAddress()
		{
			// A BSSID that is not six bytes gives the empty address.
			return new MacAddress(_bssid.Data);
		}
		
		/// <summary>
		/// Gets the control data
		/// </summary>
		/// <returns></returns>
        public byte[] GetControlData()
        {
            return _controlData.Data;
        }

		/// <summary>
		/// Sets the preferred network list to a specified list of networks
		/// </summary>
		/// <param name="networks"></param>
        public void SetPreferredNetworkList(RawWlanConfig[] networks)
        {
            if (networks.Length == 0)
            {
                // An empty list is sent as zero size and null pointer, which the service reads as
                // no preferred networks.
                _preferredNetworks = new RawData(0, IntPtr.Zero);
            }
            else
            {
                // Allocate native storage for the network configuration list
                int size = 8 + Marshal.SizeOf(typeof(RawWlanConfig)) * networks.Length;
                IntPtr pNetworks = Marshal.AllocHGlobal(size);
                _preferredNetworks = new RawData((uint)size, pNetworks);

                // Write the network configuration list
                Marshal.WriteInt32(pNetworks, 0, networks.Length);
                // The second header word is written as zero.
                Marshal.WriteInt32(pNetworks, 4, 0);
                pNetworks = (IntPtr)(pNetworks.ToInt64() + 8);
                for (int i = 0; i < networks.Length; ++i)
                {
                    RawWlanConfig network = networks[i];
                    Marshal.StructureToPtr(network, pNetworks, false);
                    pNetworks = (IntPtr)(pNetworks.ToInt64() + Marshal.SizeOf(typeof(RawWlanConfig)));
                }
            }
        }
        #endregion
    }
}
