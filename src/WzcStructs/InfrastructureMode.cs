namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The NDIS_802_11_NETWORK_INFRASTRUCTURE values.
	/// </summary>
	public enum InfrastructureMode : uint
	{
		AdHoc = 0,
		Infrastructure = 1,
		AutoUnknown = 2
	}
}
