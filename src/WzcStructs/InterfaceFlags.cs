using System;

namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The native INTF_xxx flags that select the interface fields to query, set or refresh.
	/// </summary>
	[Flags]
	public enum InterfaceFlags : uint
	{
		All = 0xFFFFFFFF,
		PreferredList = 0x00040000,
		ListScan = 0x08000000
	}
}
