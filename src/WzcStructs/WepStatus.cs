namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The NDIS_802_11_WEP_STATUS values, which also give the encryption in use.
	/// </summary>
	public enum WepStatus : uint
	{
		WEPEnabled = 0,
		WEPDisabled = 1,
		WEPKeyAbsent = 2,
		WEPNotSupported = 3,
		TKIP = 4,
		AES = 6
	}
}
