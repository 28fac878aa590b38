namespace WelnoLin
{
	/// <summary>
	/// The kind of key a <see cref="WirelessKey"/> holds.
	/// </summary>
	public enum WirelessKeyType
	{
		None,
		WEPASCII,
		WEPHex,
		WPA
	}
}
