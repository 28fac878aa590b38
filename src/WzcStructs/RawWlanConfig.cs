using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The raw native WZC_WLAN_CONFIG structure: one entry of the nearby and preferred network lists.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct RawWlanConfig
	{
		/// <summary>
		/// Marks the key material as present in the control flags.
		/// </summary>
		private const UInt32 KeyPresent = 0x0001;

		/// <summary>
		/// Field order mirrors the native structure, which is read and written in place.
		/// </summary>
		private UInt32 _length;
		private UInt32 _controlFlags;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		private byte[] _macAddress;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		private byte[] _reserved;
		private UInt32 _ssidLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		private byte[] _ssid;
		private UInt32 _privacy;
		private Int32 _rssi;
		private UInt32 _networkTypeInUse;
		private RadioConfiguration _configuration;
		private UInt32 _infrastructureMode;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		private byte[] _supportedRates;
		private UInt32 _keyIndex;
		private UInt32 _keyLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		private byte[] _keyMaterial;
		private UInt32 _authenticationMode;
		private RawData _userData;
		private EapolParameters _eapolParameters;
		private RawData _networkData;
		private UInt32 _wpaMulticastCipher;
		private UInt32 _mediaType;

		/// <summary>
		/// Gets the SSID as text; empty when none is set.
		/// </summary>
		public string Name
		{
			get { return _ssid == null ? "" : Encoding.Default.GetString(_ssid, 0, (int) _ssidLength); }
		}

		/// <summary>
		/// Gets the MAC address of the network.
		/// </summary>
		public MacAddress MacAddress
		{
			get { return new MacAddress(_macAddress ?? new byte[0]); }
		}

		/// <summary>
		/// Gets the authentication mode.
		/// </summary>
		public AuthenticationMode AuthenticationMode
		{
			get { return (AuthenticationMode) _authenticationMode; }
		}

		/// <summary>
		/// Gets the infrastructure mode.
		/// </summary>
		public InfrastructureMode InfrastructureMode
		{
			get { return (InfrastructureMode) _infrastructureMode; }
		}

		/// <summary>
		/// Gets the WEP status (privacy).
		/// </summary>
		public WepStatus WepStatus
		{
			get { return (WepStatus) _privacy; }
		}

		/// <summary>
		/// Returns a copy whose raw data no longer points into native memory owned by others.
		/// </summary>
		/// <returns></returns>
		public RawWlanConfig Clone()
		{
			RawWlanConfig clone = this;
			clone._userData = new RawData(_userData.Data);
			clone._eapolParameters.AuthData = new RawData(_eapolParameters.AuthData.Data);
			clone._networkData = new RawData(_networkData.Data);
			return clone;
		}

		/// <summary>
		/// Sets up this instance for the given known network, without a key.
		/// </summary>
		/// <param name="network"></param>
		public void Initialize(KnownNetwork network)
		{
			this = new RawWlanConfig();
			_length = (uint) Marshal.SizeOf(typeof(RawWlanConfig));
			_macAddress = network.MacAddress.Bytes;
			_reserved = new byte[2];
			byte[] ssid = Encoding.Default.GetBytes(network.Name);
			_ssidLength = (uint) ssid.Length;
			_ssid = new byte[32];
			Array.Copy(ssid, _ssid, ssid.Length);
			_privacy = (uint) network.WepStatus;
			_infrastructureMode = (uint) network.InfrastructureMode;
			_supportedRates = new byte[8];
			_keyIndex = (uint) network.Keyindex;
			_keyMaterial = new byte[32];
			_authenticationMode = (uint) network.AuthenticationMode;
		}

		/// <summary>
		/// Sets the key material from the key data: a WPA-PSK or WPA2-PSK passphrase becomes the
		/// pre-shared key, other keys are taken as they are. Null or empty key data sets no key.
		/// </summary>
		/// <param name="keyData"></param>
		public void ApplyKey(byte[] keyData)
		{
			if (keyData == null || keyData.Length == 0)
			{
				return;
			}
			if (AuthenticationMode == AuthenticationMode.WPAPSK || AuthenticationMode == AuthenticationMode.WPA2PSK)
			{
				keyData = GetPreSharedKey(keyData, Encoding.Default.GetBytes(Name));
			}
			_keyMaterial = new byte[32];
			Array.Copy(keyData, _keyMaterial, keyData.Length);
			_keyLength = (uint) keyData.Length;
			_controlFlags |= KeyPresent;
		}

		/// <summary>
		/// The IEEE 802.11i pre-shared key: PBKDF2-HMAC-SHA1 of the passphrase with the SSID as
		/// salt, 4096 rounds, 32 bytes. Rfc2898DeriveBytes refuses salts under 8 bytes, which
		/// SSIDs may be, so the two blocks are derived here.
		/// </summary>
		private static byte[] GetPreSharedKey(byte[] passphrase, byte[] ssid)
		{
			byte[] key = new byte[32];
			using (HMACSHA1 hmac = new HMACSHA1(passphrase))
			{
				for (int block = 0; block < 2; block++)
				{
					byte[] salt = new byte[ssid.Length + 4];
					Array.Copy(ssid, salt, ssid.Length);
					salt[salt.Length - 1] = (byte) (block + 1);
					byte[] round = hmac.ComputeHash(salt);
					byte[] result = (byte[]) round.Clone();
					for (int i = 1; i < 4096; i++)
					{
						round = hmac.ComputeHash(round);
						for (int pos = 0; pos < result.Length; pos++)
						{
							result[pos] ^= round[pos];
						}
					}
					Array.Copy(result, 0, key, block * 20, Math.Min(20, key.Length - block * 20));
				}
			}
			return key;
		}
	}
}
