using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The Radio Configuration structure
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct RadioConfiguration
	{
		/// <summary>
		/// Field order mirrors the native structure, with the hopping configuration nested at the
		/// end.
		/// </summary>
		private UInt32 _size;
		private UInt32 _beaconPeriod;
		private UInt32 _atimWindow;
		private UInt32 _dsConfig;
		private FrequencyHoppingConfiguration _fhConfig;

		/// <summary>
		/// Gets structure's size in bytes.
		/// </summary>
		public UInt32 Size
		{
			// Read-only; populated only by Read or from native memory.
			get { return _size; }
		}

		/// <summary>
		/// Gets or sets BeaconPeriod.
		/// </summary>
		public UInt32 BeaconPeriod
		{
			get { return _beaconPeriod; }
			set { this._beaconPeriod = value; }
		}

		/// <summary>
		/// Gets or sets AtimWindow.
		/// </summary>
		public UInt32 AtimWindow
		{
			get { return _atimWindow; }
			set { this._atimWindow = value; }
		}

		/// <summary>
		/// Gets or sets DsConfig.
		/// </summary>
		public UInt32 DsConfig
		{
			get { return _dsConfig; }
			set { this._dsConfig = value; }
		}

		/// <summary>
		/// Gets or sets FhConfig.
		/// </summary>
		public FrequencyHoppingConfiguration FhConfig
		{
			get { return _fhConfig; }
			set { this._fhConfig = value; }
		}

		/// <summary>
		/// 	A string dump of the data elements in an instance of RadioConfiguration
		/// </summary>
		/// <returns></returns>
		public string ToDebugString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(string.Format("Size={0}, ", _size));
			sb.Append(string.Format("BeaconPeriod={0}, ", _beaconPeriod));
			sb.Append(string.Format("AtimWindow={0}, ", _atimWindow));
			sb.Append(string.Format("DsConfig={0}, ", _dsConfig));
			// The nested structure's dump is wrapped in brackets to keep its fields apart from
			// these.
			sb.Append(string.Format("FhConfig=[{0}]", _fhConfig.ToDebugString()));
			return sb.ToString();
		}

		/// <summary>
		/// Writes the order of bytes that represent the data of this instance to the provided <see cref="BinaryWriter"/>.
		/// </summary>
		/// <param name="writer"></param>
		/// <remarks>
		/// 	Assumes the field order is UInt32, UInt32, UInt32, UInt32, Struct.
		/// <p/>
		///		Derive a class and override this method if the order is different.
		/// </remarks>
		public void Write(BinaryWriter writer)
		{
			// Writes 16 bytes here plus 16 from the nested structure, 32 in all.
			writer.Write(_size);
			writer.Write(_beaconPeriod);
			writer.Write(_atimWindow);
			writer.Write(_dsConfig);
			_fhConfig.Write(writer);
		}

		/// <summary>
		/// Reads the order of bytes from the provided <see cref="BinaryReader"/> to set the data of this instance.
		/// </summary>
		/// <param name="reader"></param>
		/// <remarks>
		/// 	Assumes the field order is UInt32, UInt32, UInt32, UInt32, Struct.
		/// <p/>
		///		Derive a class and override this method if the order is different.
		/// </remarks>
		public void Read(BinaryReader reader)
		{
			_size = (uint) reader.ReadInt32();
			_beaconPeriod = (uint) reader.ReadInt32();
			_atimWindow = (uint) reader.ReadInt32();
			_dsConfig = (uint) reader.ReadInt32();
			// The nested structure reads its own four fields, so it must come last as in Write.
			_fhConfig.Read(reader);
		}
	}
}
