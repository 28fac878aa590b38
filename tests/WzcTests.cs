/*
 * Checks Wzc against device settings written per test. It covers reading nearby networks, how a
 * scan holds its last list, joining with right and wrong keys, preferred lists, disconnecting and
 * the popup-notification registry switch. Refreshed writes the settings and calls Refresh before
 * NearbyNetworks is read. Connect builds a KnownNetwork from the one nearby entry with the given
 * name, then attaches the key's bytes before ConnectToNetwork.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using WelnoLin.WzcStructs;
using Xunit;

namespace WelnoLin.Tests
{
	public class WzcTests
	{
		private const string Interface = "interface WLAN1 Wireless LAN adapter";
		/// <summary>
		/// Before an optional key, the last three numbers of a network line are infrastructure
		/// mode, authentication mode and WEP status. The IEEE line's 1, 7 and 6 read back as
		/// Infrastructure, WPA2PSK and AES.
		/// </summary>
		private const string Open = "network Lobby 00:1a:2b:3c:4d:5e -50 1 0 1";
		private const string Wep = "network Cafe 00:1a:2b:3c:4d:60 -60 1 1 0 0102030405";
		private const string Ieee = "network IEEE 00:1a:2b:3c:4d:61 -70 1 7 6 " +
		                            "f42c6fc52df0ebef9ebb4b90b38a5f902e83fe1b135a70e23aed762e9710a12e";

		private static string[] Names(RawWlanConfig[] networks)
		{
			return networks.Select(network => network.Name).ToArray();
		}

		private static Wzc Refreshed(params string[] lines)
		{
			Device.Use(lines);
			Wzc wzc = Wzc.GetDefaultWzcInterface();
			wzc.Refresh();
			return wzc;
		}

		private static void Connect(Wzc wzc, string name, WirelessKey key)
		{
			// Single throws when no nearby network has the name, or when more than one does.
			KnownNetwork network = new KnownNetwork(wzc.NearbyNetworks.Single(config => config.Name == name));
			network.KeyData = key.KeyData;
			wzc.ConnectToNetwork(network);
		}

		[Fact]
		public void DefaultInterfaceIsFound()
		{
			Device.Use(Interface);
			Assert.Equal("WLAN1", Wzc.GetDefaultWzcInterface().InterfaceName);

			// Settings with no interface line make GetDefaultWzcInterface throw.
			Device.Use("timers 10 0");
			InvalidOperationException missing = Assert.Throws<InvalidOperationException>(() => Wzc.GetDefaultWzcInterface());
			Assert.Equal("No WLAN device found", missing.Message);
		}

		[Fact]
		public void RefreshReadsTheNetworks()
		{
			Wzc wzc = Refreshed(Interface, Open, Ieee);

			Assert.Equal(new[] {"Lobby", "IEEE"}, Names(wzc.NearbyNetworks));
			Assert.Equal("[00:1A:2B:3C:4D:61]", wzc.NearbyNetworks[1].MacAddress.ToString());
			Assert.Equal(AuthenticationMode.WPA2PSK, wzc.NearbyNetworks[1].AuthenticationMode);
			Assert.Equal(WepStatus.AES, wzc.NearbyNetworks[1].WepStatus);
			Assert.Equal(InfrastructureMode.Infrastructure, wzc.NearbyNetworks[1].InfrastructureMode);
			object networkData = typeof(RawWlanConfig).GetField("_networkData", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(wzc.NearbyNetworks[1]);
			Assert.Equal(new byte[] {0, 4, (byte) 'I', (byte) 'E', (byte) 'E', (byte) 'E'}, ((RawData) networkData).Data);
			Assert.Empty(wzc.PreferredNetworks);
			Assert.Equal("", wzc.ConnectedWlanConfig.Name);
			Assert.True(wzc.ConnectedWlanConfig.MacAddress.IsEmpty);
		}

		[Fact]
		public void ScanKeepsTheLastListUntilThreeSlowEmptyScans()
		{
			string path = Device.Use(Interface, "timers 10 50", Open);
			Wzc wzc = Wzc.GetDefaultWzcInterface();
			// The file is rewritten before the first scan, so the scan sees Cafe, which was added
			// after the interface was opened.
			File.WriteAllLines(path, new[] {Interface, "timers 10 50", Open, Wep});
			Assert.Equal(new[] {"Lobby", "Cafe"}, Names(wzc.ScanNearbyNetworks()));

			// Now only IEEE is listed, yet the scan still returns the previous two names.
			Device.Use(Interface, "timers 1000 0", Ieee);
			Assert.Equal(new[] {"Lobby", "Cafe"}, Names(wzc.ScanNearbyNetworks()));

			Device.Use(Interface, "timers 10 50");
			Assert.Equal(new[] {"Lobby", "Cafe"}, Names(wzc.ScanNearbyNetworks()));
			Assert.Equal(new[] {"Lobby", "Cafe"}, Names(wzc.ScanNearbyNetworks()));
			// With no networks listed, the first two scans keep returning Lobby and Cafe, and only
			// the third returns an empty list.
			Assert.Empty(wzc.ScanNearbyNetworks());
		}

		[Fact]
		public void ConnectToNetworkNeedsTheRightKey()
		{
			Wzc wzc = Refreshed(Interface, Open, Wep, Ieee);

			// A wrong passphrase leaves nothing connected; the right one joins IEEE and puts it on
			// the preferred list.
			Connect(wzc, "IEEE", new WirelessKey(WirelessKeyType.WPA, "passw0rd"));
			Assert.Equal("", wzc.ConnectedWlanConfig.Name);

			Connect(wzc, "IEEE", new WirelessKey(WirelessKeyType.WPA, "password"));
			Assert.Equal("IEEE", wzc.ConnectedWlanConfig.Name);
			Assert.Equal("[00:1A:2B:3C:4D:61]", wzc.ConnectedWlanConfig.MacAddress.ToString());
			Assert.Equal(new[] {"IEEE"}, Names(wzc.PreferredNetworks));

			// The hex key equals the one on the Cafe line, and joining Cafe replaces the IEEE
			// connection.
			Connect(wzc, "Cafe", new WirelessKey(WirelessKeyType.WEPHex, "0102030405"));
			Assert.Equal("Cafe", wzc.ConnectedWlanConfig.Name);
		}

		[Fact]
		public void PreferredListConnectsToTheFirstNearbyNetwork()
		{
			Wzc wzc = Refreshed(Interface, Open);
			RawWlanConfig elsewhere = new RawWlanConfig();
			elsewhere.Initialize(new KnownNetwork {Name = "Elsewhere"});

			// Elsewhere is built from a name alone and is first on the list but not nearby, so the
			// join falls to Lobby.
			wzc.SetPreferredNetworkList(new[] {elsewhere, wzc.NearbyNetworks[0]});

			Assert.Equal(new[] {"Elsewhere", "Lobby"}, Names(wzc.PreferredNetworks));
			Assert.Equal("Lobby", wzc.ConnectedWlanConfig.Name);
		}

		[Fact]
		public void DisconnectLeavesNothingConnected()
		{
			Wzc wzc = Refreshed(Interface, Open);
			wzc.SetPreferredNetworkList(wzc.NearbyNetworks);
			Assert.Equal("Lobby", wzc.ConnectedWlanConfig.Name);

			wzc.Disconnect();

			Assert.Equal("", wzc.ConnectedWlanConfig.Name);
			// Disconnect also clears the preferred list.
			Assert.Empty(wzc.PreferredNetworks);
		}

		[Fact]
		public void PopupNotificationsSwitchTheEthmanDriver()
		{
			// The switch is made in the Dll value of the Ethman key: true sets ethman.dll and
			// false sets _ethman.dll.
			Wzc.SetPopupNotifications(true);
			Assert.Equal("ethman.dll", Registry.LocalMachine.OpenSubKey("Drivers\\BuiltIn\\Ethman").GetValue("Dll"));

			Wzc.SetPopupNotifications(false);
			Assert.Equal("_ethman.dll", Registry.LocalMachine.OpenSubKey("Drivers\\BuiltIn\\Ethman").GetValue("Dll"));
		}
	}
}
