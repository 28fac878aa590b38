namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The EAPOL type ID to be used for the EAPOL exchange.
	/// </summary>
	public enum EapType : uint
	{
	}
}
