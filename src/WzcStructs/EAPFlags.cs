namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// Whether a connection attempt begins in authentication mode or computer authentication mode.
	/// </summary>
	public enum EAPFlags : uint
	{
		AuthenticationMode = 0x80000000,
		ComputerAuthenticationMode = 0x40000000
	}
}
