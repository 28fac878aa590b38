using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The WlanConfig EAPOL struct
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct EapolParameters
	{
		/// <summary>
		/// Field order and types mirror the native layout; reordering breaks both marshalling and
		/// the Write/Read byte order.
		/// </summary>
		private UInt32 _enabled8021x;
		private UInt32 _eapFlags;
		private UInt32 _eapType;
		private RawData _authData;

		/// <summary>
		/// Indicator of whether or not 802.1X authentication is enabled on the network interface.
		/// </summary>
		public UInt32 Enabled8021x
		{
			get { return _enabled8021x; }
			set { this._enabled8021x = value; }
		}

		/// <summary>
		/// Flags that indicate whether a connection attempt begins in authentication mode or computer authentication mode.
		/// </summary>
		/// <value><see cref="EAPFlags"/></value>
		/// <remarks>
		/// These can be the following values:
		/// 	AuthenticationMode or ComputerAuthenticationMode.
		/// </remarks>
		public EAPFlags EapFlags
		{
			// Casting accepts any 32-bit value, even ones with no named EAPFlags member.
			get { return (EAPFlags) _eapFlags; }
			set { this._eapFlags = (UInt32) value; }
		}

		/// <summary>
		/// Specifies the EAPOL type ID to be used for the EAPOL exchange.
		/// </summary>
		public EapType EapType
		{
			// Unknown type IDs pass through the cast unchanged.
			get { return (EapType) _eapType; }
			set { this._eapType = (UInt32) value; }
		}

		/// <summary>
		/// Authentication data specific to the EAPOL type.
		/// </summary>
		public RawData AuthData
		{
			get { return _authData; }
			set { this._authData = value; }
		}


		/// <summary>
		/// 	A string dump of the data elements in an instance of EapolParameters
		/// </summary>
		/// <returns></returns>
		public string ToDebugString()
		{
			StringBuilder sb = new StringBuilder();
			// Raw numeric values are printed, not enum names, so the output matches the native
			// bytes.
			sb.Append(string.Format("Enabled8021x={0}, ", _enabled8021x));
			sb.Append(string.Format("EapFlags={0}, ", _eapFlags));
			sb.Append(string.Format("EapType={0}, ", _eapType));
			sb.Append(string.Format("AuthData=[{0}]", _authData.ToDebugString()));
			return sb.ToString();
		}

		/// <summary>
		/// Writes the order of bytes that represent the data of this instance to the provided <see cref="BinaryWriter"/>.
		/// </summary>
		/// <param name="writer"></param>
		/// <remarks>
		/// 	Assumes the field order is UInt32, UInt32, UInt32, Data.
		/// <p/>
		///		Derive a class and override this method if the order is different.
		/// </remarks>
		public void Write(BinaryWriter writer)
		{
			writer.Write(_enabled8021x);
			writer.Write(_eapFlags);
			writer.Write(_eapType);
			// RawData writes its size followed by its bytes, so this record's length varies with
			// the auth data.
			_authData.Write(writer);
		}

		/// <summary>
		/// Reads the order of bytes from the provided <see cref="BinaryReader"/> to set the data of this instance.
		/// </summary>
		/// <param name="reader"></param>
		/// <remarks>
		/// 	Assumes the field order is UInt32, UInt32, UInt32, Data(8).
		/// <p/>
		///		Derive a class and override this method if the order is different.
		/// </remarks>
		public void Read(BinaryReader reader)
		{
			// Read must consume fields in exactly the order Write produced them, or every later
			// field shifts.
			_enabled8021x = (UInt32) reader.ReadInt32();
			_eapFlags = (UInt32) reader.ReadInt32();
			_eapType = (UInt32) reader.ReadInt32();
			_authData.Read(reader);
		}
	}
}
