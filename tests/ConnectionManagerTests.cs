/*
 * Checks Connection Manager mapping, connection handles and the connection list against a device
 * described in a settings file. Each test first calls UseDevice, which uses Device.Use to write
 * one WLAN interface, its address, one open network and two named destinations. The Guids the
 * tests compare against are the ones written there. Tests that need a live Wi-Fi link go through
 * Connected, which refreshes WZC and joins the only nearby network.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Xunit;
using static WelnoLin.ConnectionManager;

namespace WelnoLin.Tests
{
	public class ConnectionManagerTests
	{
		private static readonly Guid Internet = new Guid("{436EF144-B4FB-4863-A041-8F905A62C572}");
		private static readonly Guid Work = new Guid("{A1182988-0D73-439E-87AD-2A5B369F808B}");

		private static void UseDevice()
		{
			Device.Use("interface WLAN1 Wireless LAN adapter",
			           "address 127.0.0.5",
			           "network Lobby 00:1a:2b:3c:4d:5e -50 1 0 1",
			           "destination Internet " + Internet.ToString("B"),
			           "destination Work " + Work.ToString("B"));
		}

		private static Wzc Connected()
		{
			Wzc wzc = Wzc.GetDefaultWzcInterface();
			wzc.Refresh();
			wzc.ConnectToNetwork(new KnownNetwork(wzc.NearbyNetworks[0]));
			return wzc;
		}

		[Fact]
		public void DestinationsAreMapped()
		{
			UseDevice();
			Guid guid = Guid.Empty;

			Assert.Equal(0, MapURL("http://www.example.com/start", ref guid, 0));
			Assert.Equal(Internet, guid);
			Assert.Equal(0, MapURL("http://intranet/start", ref guid, 0));
			Assert.Equal(Work, guid);
			// MapConRef looks up a destination by name, and a name absent from the settings
			// returns non-zero.
			Assert.Equal(0, MapConRef(RefTypeEnum.ConRefType_NAP, "Internet", ref guid));
			Assert.Equal(Internet, guid);
			Assert.NotEqual(0, MapConRef(RefTypeEnum.ConRefType_NAP, "Elsewhere", ref guid));
		}

		[Fact]
		public void ConnectionsAreEstablishedAndReleased()
		{
			UseDevice();
			IntPtr handle = IntPtr.Zero;
			ConnStatus status = ConnStatus.Unknown;

			Assert.Equal(0, EstablishConnectionSync(new ConnectionInfo(Internet), ref handle, 1000, ref status));
			Assert.Equal(ConnStatus.Connected, status);
			status = ConnStatus.Unknown;
			Assert.Equal(0, GetConnectionStatus(handle, ref status));
			Assert.Equal(ConnStatus.Connected, status);

			IntPtr unknown = IntPtr.Zero;
			// An unknown destination still returns 0 here; the failure shows only as the
			// NoPathToDestination status on the handle.
			Assert.Equal(0, EstablishConnection(new ConnectionInfo(Guid.NewGuid()), ref unknown));
			Assert.Equal(0, GetConnectionStatus(unknown, ref status));
			Assert.Equal(ConnStatus.NoPathToDestination, status);

			Assert.Equal(0, ReleaseConnection(handle, 0));
			// Once released, the handle is no longer known and the status call fails.
			Assert.NotEqual(0, GetConnectionStatus(handle, ref status));
		}

		[Fact]
		public void ConnectionListHoldsTheAdapterAndTheConnections()
		{
			UseDevice();
			Connected();
			IntPtr handle = IntPtr.Zero;
			EstablishConnection(new ConnectionInfo(Work), ref handle);

			List<DetailedConnectionStatus> list = GetConnectionList();

			// There are two entries: the Wi-Fi adapter joined through Connected, then the Work
			// connection. Internet is never established in this test.
			Assert.Equal(2, list.Count);
			Assert.Equal("WLAN1", list[0].AdapterName);
			Assert.Equal("Lobby", list[0].Description);
			Assert.Equal(ConnectionType.NIC, list[0].ConnectionType);
			Assert.Equal(ConnStatus.Connected, list[0].Status);
			Assert.Equal(IPAddress.Parse("127.0.0.5"), list[0].IPAddres);
			Assert.Equal(Work, list[1].DestinationNetwork);
			Assert.Equal(ConnStatus.Connected, list[1].Status);
		}

		[Fact]
		public void CurrentAddressIsTheAdaptersWhileConnected()
		{
			UseDevice();
			Wzc wzc = Connected();
			Assert.Equal(IPAddress.Parse("127.0.0.5"), wzc.GetCurrentIPAddress());

			wzc.Disconnect();

			// After Disconnect the current address falls back to loopback.
			Assert.Equal(IPAddress.Loopback, wzc.GetCurrentIPAddress());
		}
	}
}
