/*
 * Runs the library end to end from the console. It finds the Wi-Fi radio and turns it on if it is
 * off, then scans for nearby networks and prints them through WZC. It can join one of those
 * networks, then maps a URL to a Connection Manager destination and opens and releases a
 * connection to it. The scan result is read once and passed to Connect, so the join uses the list
 * just printed. Connect picks a key type through GetKeyType before building the WirelessKey, and a
 * refused key ends the join without calling WZC.
 */
using System;
using WelnoLin.WiFiHardwareStructs;
using WelnoLin.WzcStructs;

namespace WelnoLin.Example
{
	/// <summary>
	/// Uses the library as a caller on the device would: the Wi-Fi radio, the nearby networks, a
	/// connection to the network named on the command line ("ssid key"), and the Connection Manager.
	/// </summary>
	internal static class Program
	{
		private static void Main(string[] args)
		{
			WirelessHardware radio = WirelessHardware.GetDefaultWiFiHardware();
			if (radio == null)
			{
				Console.WriteLine("No Wi-Fi radio found");
				return;
			}
			Console.WriteLine("Wi-Fi radio {0} ({1}): {2}", radio.DisplayName, radio.Name, radio.State);
			if (radio.State == DeviceState.Off)
			{
				WirelessHardware.ChangeState(DeviceState.On);
				// ChangeState is static and is given no radio object, so the radio is queried
				// again to print its state after the change.
				radio = WirelessHardware.GetDefaultWiFiHardware();
				Console.WriteLine("Wi-Fi radio switched {0}", radio.State);
			}

			Wzc wzc = Wzc.GetDefaultWzcInterface();
			Console.WriteLine("WZC interface {0}", wzc.InterfaceName);
			RawWlanConfig[] networks = wzc.ScanNearbyNetworks();
			Console.WriteLine("Nearby networks:");
			foreach (RawWlanConfig network in networks)
			{
				Console.WriteLine("  {0,-16} {1} {2}", network.Name, network.MacAddress, network.AuthenticationMode);
			}

			// Any argument count other than two skips the join and goes straight to the URL
			// mapping.
			if (args.Length == 2)
			{
				Connect(new WirelessInfo {Hardware = radio, Wzc = wzc}, networks, args[0], args[1]);
			}

			string url = "http://www.example.com/";
			Guid destination = Guid.Empty;
			// MapURL fills destination and returns 0 on success; any other result ends the run.
			if (ConnectionManager.MapURL(url, ref destination, 0) != 0)
			{
				Console.WriteLine("{0} maps to no destination", url);
				return;
			}
			IntPtr handle = IntPtr.Zero;
			ConnectionManager.ConnStatus status = ConnectionManager.ConnStatus.Unknown;
			ConnectionManager.EstablishConnectionSync(new ConnectionManager.ConnectionInfo(destination), ref handle, 10000, ref status);
			Console.WriteLine("{0} maps to {1}: {2}", url, destination, status);
			ConnectionManager.ReleaseConnection(handle, 0);
		}

		private static void Connect(WirelessInfo info, RawWlanConfig[] networks, string ssid, string keyString)
		{
			// The SSID must match exactly, case included, and with duplicates the first scanned
			// entry is used.
			int index = Array.FindIndex(networks, network => network.Name == ssid);
			if (index < 0)
			{
				Console.WriteLine("{0} is not nearby: not connected", ssid);
				return;
			}
			KnownNetwork knownNetwork = new KnownNetwork(networks[index]);
			WirelessKey key;
			try
			{
				// WirelessKey throws ArgumentException when the string does not fit the chosen
				// type, for example a non-empty string for an open network, whose type is None.
				key = new WirelessKey(GetKeyType(knownNetwork, keyString), keyString);
			}
			catch (ArgumentException e)
			{
				Console.WriteLine("Key refused: {0}", e.Message);
				return;
			}
			knownNetwork.KeyData = key.KeyData;
			info.Wzc.ConnectToNetwork(knownNetwork);

			// Success is judged by the SSID of the configuration WZC reports as connected, which
			// is empty when nothing is connected.
			info.ConnectionState = info.Wzc.ConnectedWlanConfig.Name == ssid ? ConnectionState.Connected : ConnectionState.Disconnected;
			if (info.ConnectionState == ConnectionState.Connected)
			{
				Console.WriteLine("Connected to {0} {1}, IP address {2}", info.Wzc.ConnectedWlanConfig.Name,
				                  info.Wzc.ConnectedWlanConfig.MacAddress, info.Wzc.GetCurrentIPAddress());
			}
			else
			{
				Console.WriteLine("{0}: not connected", ssid);
			}
		}

		/// <summary>
		/// WPA networks take a passphrase, WEP networks a hexadecimal or an ASCII key, open ones none.
		/// </summary>
		private static WirelessKeyType GetKeyType(KnownNetwork network, string keyString)
		{
			switch (network.AuthenticationMode)
			{
				case AuthenticationMode.WPA:
				case AuthenticationMode.WPAPSK:
				case AuthenticationMode.WPA2:
				case AuthenticationMode.WPA2PSK:
					return WirelessKeyType.WPA;
			}
			if (network.WepStatus != WepStatus.WEPEnabled)
			{
				return WirelessKeyType.None;
			}
			string reason;
			// A key that passes the hexadecimal check, such as 0102030405, is taken as hex.
			// Anything else, such as abcde, is tried as ASCII, and the constructor then enforces 5
			// to 13 characters. Modes other than the four WPA ones, such as Shared, reach this
			// test.
			return WirelessKey.Check(WirelessKeyType.WEPHex, keyString, out reason) ? WirelessKeyType.WEPHex : WirelessKeyType.WEPASCII;
		}
	}
}
