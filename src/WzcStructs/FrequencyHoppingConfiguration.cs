using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The FrequencyHoppingConfiguration
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct FrequencyHoppingConfiguration
	{
		/// <summary>
		/// Sequential layout must match the native structure; four 32-bit fields take 16 bytes.
		/// </summary>
		private UInt32 _size;
		private UInt32 _hopPattern;
		private UInt32 _hopSet;
		private UInt32 _dwellTime;

		/// <summary>
		/// Creates a new instance of <see cref="FrequencyHoppingConfiguration"/>
		/// </summary>
		/// <param name="hopPattern"></param>
		/// <param name="hopSet"></param>
		/// <param name="dwellTime"></param>
		public FrequencyHoppingConfiguration(UInt32 hopPattern, UInt32 hopSet, UInt32 dwellTime)
		{
			// Assigning a fresh default zeroes every field, including _size, before the three
			// values are set.
			this = new FrequencyHoppingConfiguration();
			this._hopPattern = hopPattern;
			this._hopSet = hopSet;
			this._dwellTime = dwellTime;
		}

		/// <summary>
		/// Gets the size of the structure
		/// </summary>
		public UInt32 Size
		{
			// Size is never set by managed code; it is only filled by Read or marshalling.
			get { return _size; }
		}

		/// <summary>
		/// Gets or sets HopPattern.
		/// </summary>
		public UInt32 HopPattern
		{
			get { return _hopPattern; }
			set { this._hopPattern = value; }
		}

		/// <summary>
		/// Gets or sets HopSet.
		/// </summary>
		public UInt32 HopSet
		{
			get { return _hopSet; }
			set { this._hopSet = value; }
		}

		/// <summary>
		/// Gets or sets DwellTime
		/// </summary>
		public UInt32 DwellTime
		{
			get { return _dwellTime; }
			set { this._dwellTime = value; }
		}

		/// <summary>
		/// 	A string dump of the data elements in an instance of FrequencyHoppingConfiguration
		/// </summary>
		/// <returns></returns>
		public string ToDebugString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(string.Format("Size={0}, ", _size));
			sb.Append(string.Format("HopPattern={0}, ", _hopPattern));
			sb.Append(string.Format("HopSet={0}, ", _hopSet));
			sb.Append(string.Format("DwellTime={0}", _dwellTime));
			return sb.ToString();
		}

		/// <summary>
		/// Writes the order of bytes that represent the data of this instance to the provided <see cref="BinaryWriter"/>.
		/// </summary>
		/// <param name="writer"></param>
		/// <remarks>
		/// 	Assumes the field order is UInt32, UInt32, UInt32, UInt32.
		/// <p/>
		///		Derive a class and override this method if the order is different.
		/// </remarks>
		public void Write(BinaryWriter writer)
		{
			// Size is written first even when zero, so the record is always 16 bytes.
			writer.Write(_size);
			writer.Write(_hopPattern);
			writer.Write(_hopSet);
			writer.Write(_dwellTime);
		}

		/// <summary>
		/// Reads the order of bytes from the provided <see cref="BinaryReader"/> to set the data of this instance.
		/// </summary>
		/// <param name="reader"></param>
		/// <remarks>
		/// 	Assumes the field order is UInt32, UInt32, UInt32, UInt32.
		/// <p/>
		///		Derive a class and override this method if the order is different.
		/// </remarks>
		public void Read(BinaryReader reader)
		{
			// Signed reads are cast to uint; values above Int32.MaxValue round-trip bit for bit.
			_size = (uint) reader.ReadInt32();
			_hopPattern = (uint) reader.ReadInt32();
			_hopSet = (uint) reader.ReadInt32();
			_dwellTime = (uint) reader.ReadInt32();
		}
	}
}
