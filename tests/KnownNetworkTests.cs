/*
 * Checks three things about KnownNetwork: its binary record round trip, its signal strength
 * history, and how it takes settings from a RawWlanConfig and compares itself. FromConfig fills a
 * RawWlanConfig through Initialize from one KnownNetwork, then constructs a second KnownNetwork
 * from that config. Settings therefore pass through the native layout in both directions.
 */
using System;
using System.IO;
using WelnoLin.WzcStructs;
using Xunit;

namespace WelnoLin.Tests
{
	public class KnownNetworkTests
	{
		private static readonly MacAddress Mac = new MacAddress(new byte[] {0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E});

		private static KnownNetwork FromConfig(string name, AuthenticationMode authenticationMode)
		{
			RawWlanConfig config = new RawWlanConfig();
			config.Initialize(new KnownNetwork
			                  	{
			                  		Name = name,
			                  		MacAddress = Mac,
			                  		AuthenticationMode = authenticationMode,
			                  		InfrastructureMode = InfrastructureMode.AdHoc,
			                  		WepStatus = WepStatus.AES
			                  	});
			return new KnownNetwork(config);
		}

		[Fact]
		public void RecordReadsBackFieldForField()
		{
			KnownNetwork network = FromConfig("Office", AuthenticationMode.WPA2PSK);
			// Every field gets its own distinct value, so two fields swapped in Write or
			// FromReader would fail an assertion.
			network.Keyindex = 2;
			network.KeyData = new byte[] {1, 2, 3};
			network.ConnectionCount = 4;
			network.BytesReceived = 5;
			network.BytesSent = 6;
			network.TotalBytesReceived = 7;
			network.TotalBytesSent = 8;
			network.LastSeen = new DateTime(2024, 5, 6, 7, 8, 9);
			network.LastConnected = new DateTime(2024, 5, 6, 7, 0, 0);
			network.ConnectionDuration = TimeSpan.FromMinutes(9);
			network.TotalConnectionDuration = TimeSpan.FromHours(10);
			network.SignalStrengthSamples = 11;
			network.AverageSignalStrength = -55.5f;
			network.LocationAverages = 12;
			network.Longitude = 4.35;
			network.Latitude = 50.85;

			MemoryStream stream = new MemoryStream();
			network.Write(new BinaryWriter(stream));
			stream.Position = 0;
			KnownNetwork read = KnownNetwork.FromReader(new BinaryReader(stream));

			// FromReader must consume exactly the bytes Write produced, no fewer.
			Assert.Equal(stream.Length, stream.Position);
			Assert.Equal("Office", read.Name);
			Assert.Equal(Mac, read.MacAddress);
			Assert.Equal(AuthenticationMode.WPA2PSK, read.AuthenticationMode);
			Assert.Equal(InfrastructureMode.AdHoc, read.InfrastructureMode);
			Assert.Equal(WepStatus.AES, read.WepStatus);
			Assert.Equal(2, read.Keyindex);
			Assert.Equal(new byte[] {1, 2, 3}, read.KeyData);
			Assert.False(read.Hidden);
			Assert.Equal(4, read.ConnectionCount);
			Assert.Equal(5, read.BytesReceived);
			Assert.Equal(6, read.BytesSent);
			Assert.Equal(7, read.TotalBytesReceived);
			Assert.Equal(8, read.TotalBytesSent);
			Assert.Equal(network.LastSeen, read.LastSeen);
			Assert.Equal(network.LastConnected, read.LastConnected);
			Assert.Equal(network.ConnectionDuration, read.ConnectionDuration);
			Assert.Equal(network.TotalConnectionDuration, read.TotalConnectionDuration);
			Assert.Equal(11, read.SignalStrengthSamples);
			Assert.Equal(-55.5f, read.AverageSignalStrength);
			Assert.Equal(12, read.LocationAverages);
			Assert.Equal(4.35, read.Longitude);
			Assert.Equal(50.85, read.Latitude);
		}

		[Fact]
		public void SignalHistoryKeepsTheLatestSamplesInRange()
		{
			KnownNetwork network = new KnownNetwork();
			Assert.Equal(-100, network.GetStrengthSlidingAverage());

			// With a window of 3, the expected average shows that the samples -100 and 5 are both
			// dropped. Keeping -40 and -60 gives -50, while keeping -100 as well would give
			// -200/3.
			network.AddStrengthSample(-40, 3);
			network.AddStrengthSample(-100, 3);
			network.AddStrengthSample(5, 3);
			network.AddStrengthSample(-60, 3);
			Assert.Equal(-50, network.GetStrengthSlidingAverage());

			network.AddStrengthSample(-80, 3);
			network.AddStrengthSample(0, 3);
			// The sample 0 is kept, and the oldest of -40, -60, -80 and 0 drops out. That leaves
			// -60, -80 and 0, with an average of -140/3.
			Assert.Equal(new sbyte[] {-60, -80, 0}, network.SignalStrengthHistory.ToArray());
			Assert.Equal(-140 / 3f, network.GetStrengthSlidingAverage());
		}

		[Fact]
		public void NetworkTakesItsSettingsFromTheConfig()
		{
			KnownNetwork network = FromConfig("Office", AuthenticationMode.WPAPSK);
			// An empty SSID marks the network as hidden.
			KnownNetwork hidden = FromConfig("", AuthenticationMode.Open);

			Assert.Equal("Office", network.Name);
			Assert.Equal(Mac, network.MacAddress);
			Assert.Equal(AuthenticationMode.WPAPSK, network.AuthenticationMode);
			Assert.Equal(InfrastructureMode.AdHoc, network.InfrastructureMode);
			Assert.Equal(WepStatus.AES, network.WepStatus);
			Assert.False(network.Hidden);
			Assert.True(hidden.Hidden);
			Assert.Equal("[00:1A:2B:3C:4D:5E]", network.GetUniqueKey());
			// Equality ignores the authentication, infrastructure and WEP settings, since a
			// network with only name and MAC set still compares equal. Dropping the MAC makes the
			// two differ.
			Assert.Equal(network, new KnownNetwork {Name = "Office", MacAddress = Mac});
			Assert.NotEqual(network, hidden);
			Assert.NotEqual(network, new KnownNetwork {Name = "Office"});
		}
	}
}
