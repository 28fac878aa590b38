/*
 * Plain holder grouping a connection state, the radio hardware and a Wzc object, each set
 * independently.
 */
using WelnoLin.WiFiHardwareStructs;

namespace WelnoLin
{
	public class WirelessInfo
	{
	    public ConnectionState ConnectionState { get; set; }
	    public WirelessHardware Hardware { get; set; }
	    public Wzc Wzc { get; set; }
	}
}
