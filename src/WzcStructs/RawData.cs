using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// This is a generic data container structure used by the WzcStructs
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct RawData
	{
		/// <summary>
		/// Size comes before the pointer to match the native length-plus-pointer layout.
		/// </summary>
		private UInt32 _size;
		private IntPtr _pointer;

		/// <summary>
		/// Create a new instance of <see cref="RawData"/>
		/// </summary>
		/// <param name="size"></param>
		/// <param name="pointer"></param>
		public RawData(uint size, IntPtr pointer)
		{
			_size = size;
			_pointer = pointer;
		}

		/// <summary>
		/// Create a new instance of <see cref="RawData"/>
		/// </summary>
		/// <param name="bytes"></param>
		public RawData(byte[] bytes)
		{
			_size = (uint) bytes.Length;
			// Allocated memory is owned by this value; nothing here frees it, and copies of the
			// struct share the same pointer.
			_pointer = Marshal.AllocHGlobal((int) _size);
			Marshal.Copy(bytes, 0, _pointer, (int) _size);
		}

		/// <summary>
		/// Gets the size of this instance.
		/// </summary>
		public uint Size
		{
			get { return _size; }
		}

		/// <summary>
		/// The native pointer to the allocated memory.
		/// </summary>
		public IntPtr Pointer
		{
			get { return _pointer; }
		}

		/// <summary>
		/// Gets the data as a byte[]
		/// </summary>
		public byte[] Data
		{
			get
			{
				// A zero size or null pointer yields an empty array, never null.
				if (_size <= 0 || _pointer == IntPtr.Zero)
				{
					return new byte[0];
				}

				byte[] bytes = new byte[_size];
				Marshal.Copy(_pointer, bytes, 0, (int) _size);
				return bytes;
			}
			set
			{
				if (value == null)
				{
					// Null is treated as empty, giving a zero-byte allocation.
					value = new byte[0];
				}
				_size = (uint) value.Length;
				// Each set allocates a new block and replaces the pointer without freeing the old
				// one.
				_pointer = Marshal.AllocHGlobal((int) _size);
				Marshal.Copy(value, 0, _pointer, (int) _size);
			}
		}

		/// <summary>
		/// 	A string dump of the elements in an instance of RawData
		/// </summary>
		/// <returns></returns>
		public string ToDebugString()
		{
			return string.Format("Size={0}, Data={1}", _size, Helper.ByteArrayToString(Data));
		}

		/// <summary>
		/// Writes the order of bytes that represent the data of this instance to the provided <see cref="BinaryWriter"/>.
		/// </summary>
		/// <param name="writer"></param>
		/// <remarks>
		/// 	First the size of the data is written, and then the data bytes.
		/// <p/>
		///		Derive a class and override this method if the order is different.
		/// </remarks>
		public void Write(BinaryWriter writer)
		{
			writer.Write(_size);
			// The size prefix is uint but Read takes it back as Int32.
			writer.Write(Data);
		}

		/// <summary>
		/// Reads the order of bytes from the provided <see cref="BinaryReader"/> to set the data of this instance.
		/// </summary>
		/// <param name="reader"></param>
		/// <remarks>
		/// 	First the size of the data is assigned, then the data is read from the reader.
		/// <p/>
		///		Derive a class and override this method if the order is different.
		/// </remarks>
		public void Read(BinaryReader reader)
		{
			// If the stream ends early ReadBytes returns fewer bytes, and Data takes the shorter
			// length.
			int size = reader.ReadInt32();
			Data = reader.ReadBytes(size);
		}
	}
}
