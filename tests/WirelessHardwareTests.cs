/*
 * Checks that the Wi-Fi radio is picked out of a two-radio list, and that switching it off shows
 * in a fresh query.
 */
using WelnoLin.WiFiHardwareStructs;
using Xunit;

namespace WelnoLin.Tests
{
	public class WirelessHardwareTests
	{
		[Fact]
		public void WiFiRadioIsFoundAndSwitched()
		{
			Device.Use("radio 2 1 {6E1A0E0F-8D5E-4E71-9AC5-6A2C4B1C1F01}\\BTH1 Bluetooth",
			           "radio 1 1 {98C5250D-C29A-4985-AE5F-AFE5367E5006}\\WLAN1 Wireless LAN");

			WirelessHardware radio = WirelessHardware.GetDefaultWiFiHardware();
			// The Guid and the Name come from either side of the backslash in the device name.
			Assert.Equal("{98C5250D-C29A-4985-AE5F-AFE5367E5006}", radio.Guid);
			Assert.Equal("WLAN1", radio.Name);
			Assert.Equal("Wireless LAN", radio.DisplayName);
			Assert.Equal(DeviceState.On, radio.State);

			WirelessHardware.ChangeState(DeviceState.Off);

			Assert.Equal(DeviceState.Off, WirelessHardware.GetDefaultWiFiHardware().State);
		}
	}
}
