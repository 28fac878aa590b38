using System;
using System.IO;

namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The MacAddress of a wireless interface
	/// </summary>
	public struct MacAddress
	{
		/// <summary>
		/// Six single bytes stand for the six octets; the struct has no StructLayout, so it is not
		/// passed directly to native code.
		/// </summary>
		private byte _b0;
		private byte _b1;
		private byte _b2;
		private byte _b3;
		private byte _b4;
		private byte _b5;

		/// <summary>
		/// Initialize an instance of <see cref="MacAddress"/>
		/// </summary>
		/// <param name="bytes"></param>
		/// <exception cref="ArgumentNullException">Throws argument null if byte array is null.</exception>
		/// <remarks>If the byte array is not 6 bytes long, the address is empty.</remarks>
		public MacAddress(byte[] bytes)
		{
			if (bytes == null) throw new ArgumentNullException();
			// Any length other than 6 yields the all-zero address rather than an exception.
			if (bytes.Length == 6)
			{
				_b0 = bytes[0];
				_b1 = bytes[1];
				_b2 = bytes[2];
				_b3 = bytes[3];
				_b4 = bytes[4];
				_b5 = bytes[5];
				return;
			}
			_b0 = _b1 = _b2 = _b3 = _b4 = _b5 = 0;
		}

		/// <summary>
		/// Gets the 6 byte mac address.
		/// </summary>
		public byte[] Bytes
		{
			// A new array each call, so callers cannot change the stored bytes through it.
			get { return new[] {_b0, _b1, _b2, _b3, _b4, _b5}; }
		}

		/// <summary>
		/// Gets a <see cref="Boolean"/> indicating whether this instance is empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return _b0 == 0 && _b1 == 0 && _b2 == 0 && _b3 == 0 && _b4 == 0 && _b5 == 0; }
		}

		/// <summary>
		/// 	Returns a <see cref="System.String"/> that represents the current <see cref="MacAddress"/>.
		/// </summary>
		/// <returns>
		/// 	A <see cref="System.String"/> that represents the current <see cref="MacAddress"/>.
		/// </returns>
		public override string ToString()
		{
			// For example bytes 0,26,43,60,77,94 print as [00:1A:2B:3C:4D:5E].
			return string.Format("[{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}]", _b0, _b1, _b2, _b3, _b4, _b5);
		}


		/// <summary>
		/// 	Determines whether the specified <see cref="System.Object"/>, is equal to this instance.
		/// </summary>
		/// <param name="obj"> The <see cref="System.Object"/> to compare with this instance.</param>
		/// <returns>
		/// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		/// <exception cref="T:System.NullReferenceException">The <paramref name="obj"/> parameter is null.</exception>
		public override bool Equals(object obj)
		{
			// A null obj throws NullReferenceException here rather than returning false.
			if (obj.GetType() != typeof(MacAddress))
				return false;
			return Equals((MacAddress) obj);
		}


		/// <summary>
		/// 	Determines whether the specified <see cref="MacAddress"/>, is equal to this instance.
		/// </summary>
		/// <param name="obj"> The <see cref="MacAddress"/> to compare with this instance.</param>
		/// <returns>
		/// 	<c>true</c> if the specified <see cref="MacAddress"/> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(MacAddress obj)
		{
			return obj._b0 == _b0 && obj._b1 == _b1 && obj._b2 == _b2 && obj._b3 == _b3 && obj._b4 == _b4 &&
			       obj._b5 == _b5;
		}

		/// <summary>
		/// 	Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// 	A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
		    // Value-type default hashing; equal addresses must still produce equal hashes, since
		    // Equals compares all six bytes.
		    return base.GetHashCode();
		}

		#region image of structure

		//    typedef struct _NDIS_802_11_MAC_ADDRESS
		//    {
		//        UCHAR           Octet[6];
		//    } NDIS_802_11_MAC_ADDRESS;

		#endregion

		/// <summary>
		/// Writes the order of bytes that represent the data of this instance to the provided <see cref="BinaryWriter"/>.
		/// </summary>
		/// <param name="writer"></param>
		/// <remarks>
		/// 	Assumes the field order is Byte, Byte, Byte, Byte, Byte, Byte.
		/// <p/>
		///		Derive a class and override this method if the order is different.
		/// </remarks>
		public void Write(BinaryWriter writer)
		{
			// Always exactly six bytes, matching what Read consumes.
			writer.Write(Bytes);
		}

		/// <summary>
		/// Reads the order of bytes from the provided <see cref="BinaryReader"/> to set the data of this instance.
		/// </summary>
		/// <param name="reader"></param>
		/// <remarks>
		/// 	Assumes the field order is Byte, Byte, Byte, Byte, Byte, Byte.
		/// <p/>
		///		Derive a class and override this method if the order is different.
		/// </remarks>
		public void Read(BinaryReader reader)
		{
			_b0 = reader.ReadByte();
			_b1 = reader.ReadByte();
			_b2 = reader.ReadByte();
			_b3 = reader.ReadByte();
			_b4 = reader.ReadByte();
			_b5 = reader.ReadByte();
		}
	}
}
