namespace WelnoLin.WiFiHardwareStructs
{
	/// <summary>
	/// The state of a radio device.
	/// </summary>
	public enum DeviceState
	{
		Off = 0,
		On = 1
	}
}
