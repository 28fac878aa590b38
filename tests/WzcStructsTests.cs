/*
 * Round-trips RadioConfiguration, EapolParameters and MacAddress through their Write and Read
 * methods, then compares their debug or string form. WrittenBy writes each value into memory and
 * hands back a reader positioned at the start.
 */
using System.IO;
using WelnoLin.WzcStructs;
using Xunit;

namespace WelnoLin.Tests
{
	public class WzcStructsTests
	{
		private static BinaryReader WrittenBy(System.Action<BinaryWriter> write)
		{
			MemoryStream stream = new MemoryStream();
			write(new BinaryWriter(stream));
			// Without rewinding, the reader would start at the end of what was written.
			stream.Position = 0;
			return new BinaryReader(stream);
		}

		[Fact]
		public void RadioConfigurationReadsBack()
		{
			RadioConfiguration written = new RadioConfiguration
			                             	{
			                             		BeaconPeriod = 100,
			                             		AtimWindow = 2,
			                             		DsConfig = 2412000,
			                             		FhConfig = new FrequencyHoppingConfiguration(1, 2, 3)
			                             	};
			RadioConfiguration read = new RadioConfiguration();
			read.Read(WrittenBy(written.Write));

			// Size was never set on the written values, so both Size fields read back as 0.
			Assert.Equal("Size=0, BeaconPeriod=100, AtimWindow=2, DsConfig=2412000, " +
			             "FhConfig=[Size=0, HopPattern=1, HopSet=2, DwellTime=3]", read.ToDebugString());
		}

		[Fact]
		public void EapolParametersReadBack()
		{
			EapolParameters written = new EapolParameters
			                          	{
			                          		Enabled8021x = 1,
			                          		EapFlags = EAPFlags.ComputerAuthenticationMode,
			                          		EapType = (EapType) 13,
			                          		AuthData = new RawData(new byte[] {0x0A, 0xFF})
			                          	};
			EapolParameters read = new EapolParameters();
			read.Read(WrittenBy(written.Write));

			Assert.Equal(new byte[] {0x0A, 0xFF}, read.AuthData.Data);
			// EapFlags prints as its number: ComputerAuthenticationMode is 0x40000000, which is
			// 1073741824. Size=2 counts the AuthData bytes.
			Assert.Equal("Enabled8021x=1, EapFlags=1073741824, EapType=13, AuthData=[Size=2, Data=[0A,FF]]",
			             read.ToDebugString());
		}

		[Fact]
		public void MacAddressReadsBack()
		{
			MacAddress written = new MacAddress(new byte[] {0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E});
			MacAddress read = new MacAddress();
			read.Read(WrittenBy(written.Write));

			Assert.Equal(written, read);
			Assert.Equal("[00:1A:2B:3C:4D:5E]", read.ToString());
			// A five-byte, all-zero address counts as empty.
			Assert.True(new MacAddress(new byte[5]).IsEmpty);
		}
	}
}
