namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The NDIS_802_11_AUTHENTICATION_MODE values.
	/// </summary>
	public enum AuthenticationMode : uint
	{
		Open = 0,
		Shared = 1,
		AutoSwitch = 2,
		WPA = 3,
		WPAPSK = 4,
		WPANone = 5,
		WPA2 = 6,
		WPA2PSK = 7
	}
}
