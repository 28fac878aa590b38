/*
 * Wraps the Connection Manager functions exported by CellCore.dll through P/Invoke, so callers can
 * map URLs and connection references to destination network GUIDs, open, query and release
 * connections, and list the status of all known connections. Most public static methods pass their
 * arguments straight to the native entry point and return its integer result code unchanged,
 * leaving error handling to the caller. GetConnectionList does more: it sizes and fills an
 * unmanaged buffer, walks the linked records in it, turns each into a managed
 * DetailedConnectionStatus (with an IP address formatted by WSAAddressToString), and frees the
 * buffer before returning.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;

namespace WelnoLin
{
	public class ConnectionManager
	{
		// http://msdn.microsoft.com/en-us/library/aa915608.aspx
		[StructLayout(LayoutKind.Sequential)]
		public class ConnectionInfo
		{
			/// <summary>
			/// Sequential layout marshals the fields in declaration order, so this order is the
			/// native structure layout; reordering, adding or removing fields changes what the
			/// native side reads.
			/// </summary>
			public int Size;
			public Param Params;
			public Proxy Flags;
			public Priority Priority;
			public int Exclusive;
			public int Disabled;
			public Guid DestNet = Guid.Empty;
			public IntPtr Handle = IntPtr.Zero;
			public uint Msg;
			public int LParam;
			public uint MaxCost;
			public uint MinRcvBw;
			public uint MaxConnLatency;
			public ConnectionInfo()
			{
				// The native API reads the structure's byte size from this first field;
				// Marshal.SizeOf gives the marshalled size of the whole class, not the managed
				// object size.
				this.Size = Marshal.SizeOf(typeof(ConnectionInfo));
			}
			public ConnectionInfo(Guid destination, Priority priority, Proxy proxy)
				: this()
			{
				this.DestNet = destination;
				// Only the destination GUID is flagged as supplied; MaxCost, MinRcvBw and
				// MaxConnLatency stay zero and their Param bits stay clear.
				this.Params = Param.GuidDestNet;
				this.Priority = priority;
				this.Flags = proxy;
			}
			/// <summary>
			/// Chained constructors fill defaults: a destination alone gets UserInteractive
			/// priority and NoProxy, and every path runs this() first so Size is always set.
			/// </summary>
			public ConnectionInfo(Guid destination, Priority priority) : this(destination, priority, Proxy.NoProxy)
			{
			}
			public ConnectionInfo(Guid destination)
				: this(destination, Priority.UserInteractive)
			{
			}
		}

		// http://msdn.microsoft.com/en-us/library/aa915599.aspx
		public enum RefTypeEnum
		{
			ConRefType_NAP,
			ConRefType_PROXY
		}

		// http://msdn.microsoft.com/en-us/library/aa915601.aspx
		public enum ConnStatus
		{
			/// <summary>
			/// Members without an explicit value count up from the previous one: Suspended is 17,
			/// ConnectionFailed 33, NoPathWithProperty 44, WaitingForResource 65 and
			/// WaitingConnectionAbort 129.
			/// </summary>
			Unknown = 0,
			Connected = 16,
			Suspended,
			Disconnected = 32,
			ConnectionFailed,
			ConnectionCanceled,
			ConnectionDisabled,
			NoPathToDestination,
			WaitingForPath,
			WaitingForPhone,
			PhoneOff,
			ExclusiveConflict,
			NoResources,
			ConnectionLinkFailed,
			AuthenticationFailed,
			NoPathWithProperty,
			WaitingConnection = 64,
			WaitingForResource,
			WaitingForNetwork,
			WaitingDisconnection = 128,
			WaitingConnectionAbort
		}

		// http://msdn.microsoft.com/en-us/library/aa915603.aspx
		[Flags]
		public enum Proxy
		{
			NoProxy = 0,
			Http = 1,
			Wap = 2,
			Socks4 = 4,
			Socks5 = 8
		}

		// http://msdn.microsoft.com/en-us/library/aa915604.aspx
		[Flags]
		public enum Param
		{
			GuidDestNet = 1,
			MaxCost = 2,
			MinRcvBw = 4,
			MaxConnLatency = 8
		}

		// http://msdn.microsoft.com/en-us/library/aa915606.aspx
		public enum Priority
		{
			LowPriorityBackground = 8,
			HighPriorityBackground = 512,
			UserInteractive = 32768
		}

		// http://msdn.microsoft.com/en-us/library/aa915599.aspx
		static public  int MapURL(string url, ref Guid networkGuid, int passZero)
		{
			return ConnMgrMapURL(url, ref networkGuid, passZero);
		}

		/// <summary>
		/// Unlike EstablishConnectionSync it takes no timeout or status argument; the handle it
		/// fills is what GetConnectionStatus and ReleaseConnection later take.
		/// </summary>
		static public  int EstablishConnection(ConnectionInfo connectionInfo, ref IntPtr connectionHandle)
		{
			return ConnMgrEstablishConnection(connectionInfo, ref connectionHandle);
		}

		// http://msdn.microsoft.com/en-us/library/aa915600.aspx
		static public  int EstablishConnectionSync(ConnectionInfo connectionInfo, ref IntPtr connectionHandle, uint dwTimeout, ref ConnStatus dwConnStatus)
		{
			return ConnMgrEstablishConnectionSync(connectionInfo, ref connectionHandle, dwTimeout, ref dwConnStatus);
		}

		// http://msdn.microsoft.com/en-us/library/aa915602.aspx
		static public  int ReleaseConnection(IntPtr connectionHandle, int cache)
		{
			return ConnMgrReleaseConnection(connectionHandle, cache);
		}

		// http://msdn.microsoft.com/en-us/library/aa915607.aspx
		static public  int GetConnectionStatus(IntPtr connectionHandle, ref ConnStatus connStatus)
		{
			return ConnMgrConnectionStatus(connectionHandle, ref connStatus);
		}

		// http://msdn.microsoft.com/en-us/library/aa915599.aspx
		static public  int MapConRef(RefTypeEnum e, string szConRef, ref Guid pGUID)
		{
			return ConnMgrMapConRef(e, szConRef, ref pGUID);
		}

		// http://msdn.microsoft.com/en-us/library/aa917013.aspx
		public class DestinationInfo
		{
			public Guid Guid;
			/// <summary>
			/// ByValTStr embeds the description as a fixed block of 128 characters inside the
			/// structure rather than as a pointer; longer text is cut to fit.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public  string szDescription;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SystemTime
		{
			/// <summary>
			/// Field order and 16-bit widths follow the Win32 SYSTEMTIME structure so it can sit
			/// inside RawDetailedConnectionStatus; DayOfWeek is carried but ToDateTime ignores it.
			/// </summary>
			public short Year;
			public short Month;
			public short DayOfWeek;
			public short Day;
			public short Hour;
			public short Minute;
			public short Second;
			public short Milliseconds;
			/// <summary>
			/// Converts the SystemTime structure to a System.DateTime.
			/// If Year is 0, then DateTime.MinValue is returned.
			/// </summary>
			public DateTime ToDateTime()
			{
				// Any non-zero year is passed to the DateTime constructor as is, so out-of-range
				// fields such as Month 0 make it throw.
				if (this.Year == 0)
					return DateTime.MinValue;
				else
					return new DateTime(this.Year, this.Month, this.Day, this.Hour, this.Minute, this.Second, this.Milliseconds);
			}
		}

		// http://msdn.microsoft.com/en-us/library/aa928245.aspx
		static public  List<DetailedConnectionStatus> GetConnectionList()
		{
			List<DetailedConnectionStatus> list = new List<DetailedConnectionStatus>();
			IntPtr buffer = IntPtr.Zero;
			// Starting with size 0 and a zero buffer makes the first query only report the needed
			// byte count in size; its return code is not checked.
			uint size = 0;

			// see how much data we have to get
			ConnMgrQueryDetailedStatus(buffer, ref size);
			try
			{
				// allocate the buffer
				buffer = Marshal.AllocCoTaskMem((int)size);
				// ...and get the buffer
				int result = ConnMgrQueryDetailedStatus(buffer, ref size);
				// Only the second call's result is checked; a non-zero code throws, and the
				// finally block still frees the buffer.
				if (result != 0)
					throw new ApplicationException(string.Format("ConnMgrQueryDetailedStatus failed ({0})", result));

				// go through all results until we get a NULL pointer
				IntPtr serviceInfoPointer = buffer;
				// Records are chained through their Next fields and the walk stops at a zero
				// pointer, so the number of entries comes from the chain, not from size.
				while (serviceInfoPointer != IntPtr.Zero)
				{
					RawDetailedConnectionStatus rawDetailedConnectionStatus = new RawDetailedConnectionStatus();
					// PtrToStructure fills the existing class instance and copies the LPWStr
					// fields into managed strings, which is why the results stay valid after the
					// buffer is freed below.
					Marshal.PtrToStructure(serviceInfoPointer, rawDetailedConnectionStatus);
					list.Add(rawDetailedConnectionStatus.ToDetailedConnectionStatus());
					serviceInfoPointer = rawDetailedConnectionStatus.Next;
				}
			}
			finally
			{
				// cleanup
				if (buffer != IntPtr.Zero)
					Marshal.FreeCoTaskMem(buffer);
			}
			return list;
		}

		// http://msdn.microsoft.com/en-us/library/aa929282.aspx
		[StructLayout(LayoutKind.Sequential)]
		internal class RawDetailedConnectionStatus
		{
			public IntPtr Next;
			public uint Version;
			public uint Params;
			public ConnectionType ConnectionType;
			public uint ConnectionSubtype;
			public uint Flags;
			public uint Secure;
			public Guid DestinationNetwork;
			public Guid SourceNetwork;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Description;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string AdapterName;
			public ConnStatus Status;
			public SystemTime LastConnectionTime;
			public uint SignalQuality;
			public uint IPAddresPointer;
			/// <summary>
			/// Copies every field except Next, converting LastConnectionTime through
			/// SystemTime.ToDateTime and the address through GetIPAddress, either of which can
			/// throw.
			/// </summary>
			public DetailedConnectionStatus ToDetailedConnectionStatus()
			{
				DetailedConnectionStatus detailedConnectionStatus = new DetailedConnectionStatus();
				detailedConnectionStatus.AdapterName = AdapterName;
				detailedConnectionStatus.ConnectionSubtype = ConnectionSubtype;
				detailedConnectionStatus.ConnectionType = ConnectionType;
				detailedConnectionStatus.Description = Description;
				detailedConnectionStatus.DestinationNetwork = DestinationNetwork;
				detailedConnectionStatus.Flags = Flags;
				detailedConnectionStatus.IPAddres = GetIPAddress(IPAddresPointer);
				detailedConnectionStatus.LastConnectionTime = LastConnectionTime.ToDateTime();
				detailedConnectionStatus.Params = Params;
				detailedConnectionStatus.Secure = Secure;
				detailedConnectionStatus.SignalQuality = SignalQuality;
				detailedConnectionStatus.SourceNetwork = SourceNetwork;
				detailedConnectionStatus.Status = Status;
				detailedConnectionStatus.Version = Version;
				return detailedConnectionStatus;
			}
		}

		public class DetailedConnectionStatus
		{
			public uint Version;
			public uint Params;
			public ConnectionType ConnectionType;
			public uint ConnectionSubtype;
			public uint Flags;
			public uint Secure;
			public Guid DestinationNetwork;
			public Guid SourceNetwork;
			public string Description;
			public string AdapterName;
			public ConnStatus Status;
			public DateTime LastConnectionTime;
			public uint SignalQuality;
			public IPAddress IPAddres;
		}

		// http://msdn.microsoft.com/en-us/library/aa915593.aspx
		public enum ConnectionType : uint
		{
			Unknown,
			Cellular,
			NIC,
			Bluetooth,
			Modem,
			VPN,
			Proxy,
			PC,
		}


		/// <summary>
		/// SetLastError lets callers read the native error through Marshal.GetLastWin32Error after
		/// a failed call through the public wrappers above.
		/// </summary>
		[DllImport("CellCore.dll", EntryPoint="ConnMgrMapURL", SetLastError=true)]
		static extern int ConnMgrMapURL(string url, ref Guid networkGuid, int passZero);

		[DllImport("CellCore.dll", EntryPoint="ConnMgrEstablishConnection", SetLastError=true)]
		static extern int ConnMgrEstablishConnection(ConnectionInfo info, ref IntPtr connectionHandle);

		[DllImport("CellCore.dll", EntryPoint="ConnMgrEstablishConnectionSync", SetLastError=true)]
		static extern int ConnMgrEstablishConnectionSync(ConnectionInfo connectionInfo, ref IntPtr connectionHandle, uint dwTimeout, ref ConnStatus dwConnStatus);

		[DllImport("CellCore.dll", EntryPoint="ConnMgrReleaseConnection", SetLastError=true)]
		static extern int ConnMgrReleaseConnection(IntPtr connectionHandle, int cache);

		[DllImport("CellCore.dll", EntryPoint="ConnMgrConnectionStatus", SetLastError=true)]
		static extern int ConnMgrConnectionStatus(IntPtr connectionHandle, ref ConnStatus connStatus);

		[DllImport("CellCore.dll", EntryPoint="ConnMgrMapConRef", SetLastError=true)]
		static extern int ConnMgrMapConRef(RefTypeEnum e, string szConRef, ref Guid pGUID);

		[DllImport("cellcore.dll", EntryPoint="ConnMgrEnumDestinations", SetLastError=true)]
		internal static extern int ConnMgrEnumDestinations(int nIndex, IntPtr pDestinationInfo);

		[DllImport("cellcore.dll", EntryPoint = "ConnMgrQueryDetailedStatus", SetLastError = true)]
		internal static extern int ConnMgrQueryDetailedStatus(IntPtr pStatusBuffer, ref uint pcBufferSize);

		// http://msdn.microsoft.com/en-us/library/aa908782.aspx
		[DllImport("ws2.dll", EntryPoint = "WSAAddressToString", SetLastError = true)]
		internal static extern int WSAAddressToString(uint lpsaAddress, uint dwAddressLength, IntPtr lpProtocolInfo, StringBuilder lpszAddressString, ref uint lpdwAddressStringLength);
		
		/// <summary>
		/// Turns the native address block into an IPAddress; a zero pointer returns
		/// IPAddress.Loopback instead of calling the native formatter.
		/// </summary>
		private static IPAddress GetIPAddress(uint ipAddressPointer)
		{
			if (ipAddressPointer == (IntPtr.Zero).ToInt32())
				return IPAddress.Loopback;

			// The address handed to WSAAddressToString starts four bytes past the block start,
			// only that one address is formatted, and 128 is passed as its length.
			uint pointer = ipAddressPointer + 4;
			StringBuilder stringbuilder = new StringBuilder(250);
			// capacity tells the native call how many characters the builder holds, 250 here, and
			// the call updates it.
			uint capacity = (uint)stringbuilder.Capacity;

			int result = WSAAddressToString(pointer, 128, IntPtr.Zero, stringbuilder, ref capacity);

			if (result != 0)
				throw new ApplicationException("WSAAddressToString call failed");
			
			return IPAddress.Parse(stringbuilder.ToString());
		}
	}
}
