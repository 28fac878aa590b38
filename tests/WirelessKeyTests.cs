/*
 * Checks how WirelessKey turns each key type into bytes, and that it refuses strings breaking each
 * type's rules.
 */
using System;
using WelnoLin;
using Xunit;

namespace WelnoLin.Tests
{
	public class WirelessKeyTests
	{
		/// <summary>
		/// WEP ASCII and WPA keys become their character codes and WEP hex keys one byte per digit
		/// pair, while ToString returns the string given.
		/// </summary>
		[Theory]
		[InlineData(WirelessKeyType.WEPASCII, "abcde", new byte[] {0x61, 0x62, 0x63, 0x64, 0x65})]
		[InlineData(WirelessKeyType.WEPHex, "0A1B2C3D4EFF", new byte[] {0x0A, 0x1B, 0x2C, 0x3D, 0x4E, 0xFF})]
		[InlineData(WirelessKeyType.WPA, "password", new byte[] {0x70, 0x61, 0x73, 0x73, 0x77, 0x6F, 0x72, 0x64})]
		public void KeyGivesItsBytesAndReadsBack(WirelessKeyType type, string keyString, byte[] keyData)
		{
			WirelessKey key = new WirelessKey(type, keyString);

			Assert.Equal(keyData, key.KeyData);
			Assert.Equal(keyString, key.ToString());
		}

		/// <summary>
		/// 0A1B2C3D4E0 has 11 digits, which is inside 10 to 26 but odd, and it is refused with the
		/// same message as a string with a non-hex digit.
		/// </summary>
		[Theory]
		[InlineData(WirelessKeyType.None, "x", "Key string must be empty")]
		[InlineData(WirelessKeyType.WEPASCII, "abcdefghijklmn", "5 to 13 characters expected")]
		[InlineData(WirelessKeyType.WEPHex, "0A1B2C3D4G", "10 to 26 hexadecimal digits expected")]
		[InlineData(WirelessKeyType.WEPHex, "0A1B2C3D4E0", "10 to 26 hexadecimal digits expected")]
		[InlineData(WirelessKeyType.WPA, "short", "8 to 63 characters expected")]
		public void BadKeyIsRefusedWithItsReason(WirelessKeyType type, string keyString, string reason)
		{
			ArgumentException refused = Assert.Throws<ArgumentException>(() => new WirelessKey(type, keyString));

			Assert.Equal(reason, refused.Message);
		}
	}
}
