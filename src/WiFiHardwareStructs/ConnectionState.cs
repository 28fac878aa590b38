namespace WelnoLin.WiFiHardwareStructs
{
	/// <summary>
	/// Whether the wireless interface is connected to a network.
	/// </summary>
	public enum ConnectionState
	{
		Disconnected,
		Connected
	}
}
