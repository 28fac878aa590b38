/*
 * Turns a user-entered key string into the bytes for its WirelessKeyType and back. The constructor
 * validates through Check, throwing ArgumentException with Check's message on failure, then
 * converts: WEP ASCII as ASCII bytes, WEP hex as one byte per digit pair, WPA through
 * Encoding.Default, and None as an empty array. ToString reverses the conversion for display.
 */
using System;
using System.Globalization;
using System.Text;

namespace WelnoLin
{
	[Serializable]
	public class WirelessKey
	{
		private readonly WirelessKeyType _wirelessKeyType;
		private readonly byte[] _keyData;

		public WirelessKey(WirelessKeyType wirelessKeyType, string keyString)
		{
			string reason;
			if (!Check(wirelessKeyType, keyString, out reason))
			{
				throw new ArgumentException(reason);
			}
			_wirelessKeyType = wirelessKeyType;
			switch (wirelessKeyType)
			{
				case WirelessKeyType.None:
					_keyData = new byte[0];
					break;
				case WirelessKeyType.WEPASCII:
					_keyData = Encoding.ASCII.GetBytes(keyString);
					break;
				case WirelessKeyType.WEPHex:
					{
						// Length is halved with a shift, Check having made it even: "0A1B2C3D4E"
						// gives the five bytes 0x0A, 0x1B, 0x2C, 0x3D, 0x4E.
						_keyData = new byte[keyString.Length >> 1];
						for (int pos = 0; pos < _keyData.Length; pos++)
						{
							_keyData[pos] = byte.Parse(keyString.Substring(pos * 2, 2), NumberStyles.HexNumber);
						}
						break;
					}
				case WirelessKeyType.WPA:
					_keyData = Encoding.Default.GetBytes(keyString);
					break;
			}
		}

		public WirelessKeyType WirelessKeyType
		{
			get { return _wirelessKeyType; }
		}

		public byte[] KeyData
		{
			get { return _keyData; }
		}

		public static bool Check(WirelessKeyType wirelessKeyType, string keyString, out string result)
		{
			// keyString must not be null, since its length is read before any case runs.
			int keystringLength = keyString.Length;
			switch (wirelessKeyType)
			{
				case WirelessKeyType.None:
					if (keyString != "")
					{
						result = "Key string must be empty";
						return false;
					}
					break;
				case WirelessKeyType.WEPASCII:
					if (keystringLength < 5 || keystringLength > 13)
					{
						result = "5 to 13 characters expected";
						return false;
					}
					break;
				case WirelessKeyType.WEPHex:
					// Hex needs an even count from 10 to 26 and only 0-9 or A-F after
					// upper-casing, so lower-case digits pass too.
					bool flag = keystringLength >= 10 && keystringLength <= 26 && keystringLength%2 == 0;
					if (flag)
					{
						string keyUpperString = keyString.ToUpper();
						for (int pos = 0; pos < keyUpperString.Length; pos++)
						{
							char currentChar = keyUpperString[pos];
							if ((currentChar < '0' || currentChar > '9') && (currentChar < 'A' || currentChar > 'F'))
							{
								flag = false;
								break;
							}
						}
					}
					if (flag == false)
					{
						result = "10 to 26 hexadecimal digits expected";
						return false;
					}
					break;
				case WirelessKeyType.WPA:
					if (keystringLength < 8 || keystringLength > 63)
					{
						result = "8 to 63 characters expected";
						return false;
					}
					break;
			}
			// Types outside the four cases reach here and pass; the constructor then leaves
			// _keyData null.
			result = "Key validation successful";
			return true;
		}

		public override string ToString()
		{
			switch (_wirelessKeyType)
			{
				case WirelessKeyType.WEPASCII:
					return Encoding.ASCII.GetString(_keyData, 0, _keyData.Length);
				case WirelessKeyType.WEPHex:
					{
						StringBuilder result = new StringBuilder();
						foreach (byte i in _keyData)
						{
							// Hex output is always upper case, so a key entered as "0a1b2c3d4e"
							// comes back as "0A1B2C3D4E".
							result.Append(i.ToString("X2"));
						}
						return result.ToString();
					}
				case WirelessKeyType.WPA:
					return Encoding.Default.GetString(_keyData, 0, _keyData.Length);

				default:
					return "";
			}
		}
	}
}
