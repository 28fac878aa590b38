/*
 * Keeps what the program knows about one wireless network: settings copied from a RawWlanConfig,
 * traffic and connection counters, location and a short history of signal strength samples.
 * Properties are plain fields, except that assigning WlanConfig copies name, MAC, authentication,
 * infrastructure mode and WEP status from it and marks the network hidden when the name is empty.
 * Identity rests on the MAC address, which drives GetHashCode and GetUniqueKey, while Equals also
 * compares names. Write and Read store and load the persistent fields in one fixed binary order,
 * and FromReader builds a fresh instance from that stream.
 */
using System;
using System.Collections.Generic;
using WelnoLin.WzcStructs;
using System.IO;
using System.Text;

namespace WelnoLin
{
	public class KnownNetwork
	{
		private AuthenticationMode _authenticationMode;
		private float _averageSignalStrength;
		private long _bytesReceived;
		private long _bytesSent;
		private int _connectionCount;
		private TimeSpan _connectionDuration;
		private bool _hidden;
		private byte[] _keyData;
		private double _latitude;
		private int _locationAverages;
		private double _longitude;
		private MacAddress _macAddress;
		private int _signalStrengthSamples;
		/// <summary>
		/// Holds recent strength samples oldest first; AddStrengthSample appends and trims,
		/// GetStrengthSlidingAverage reads, and Write does not store it.
		/// </summary>
		private readonly Queue<sbyte> _signalStrengthHistory = new Queue<sbyte>();
		private long _totalBytesReceived;
		private long _totalBytesSent;
		private TimeSpan _totalConnectionDuration;
		private RawWlanConfig _wlanConfig;
		private InfrastructureMode _infrastructureMode = InfrastructureMode.Infrastructure;
		private int _keyindex = 1;
		private DateTime _lastConnected = DateTime.MinValue;
		private DateTime _lastSeen = DateTime.MinValue;
		private string _name = "";
		private WepStatus _wepStatus = WepStatus.WEPDisabled;

		public KnownNetwork()
		{
		}

		public KnownNetwork(RawWlanConfig wlanConfig)
		{
			this.WlanConfig = wlanConfig;
		}

		public Queue<sbyte> SignalStrengthHistory
		{
			get { return _signalStrengthHistory; }
		}

		public RawWlanConfig WlanConfig
		{
			get { return _wlanConfig; }
			set
			{
				_wlanConfig = value;
				// Later changes to Name, MacAddress and the other copied properties do not flow
				// back into _wlanConfig.
				_name = _wlanConfig.Name;
				Hidden = string.IsNullOrEmpty(_name);
				_macAddress = _wlanConfig.MacAddress;
				_authenticationMode = _wlanConfig.AuthenticationMode;
				_infrastructureMode = _wlanConfig.InfrastructureMode;
				_wepStatus = _wlanConfig.WepStatus;
			}
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public MacAddress MacAddress
		{
			get { return _macAddress; }
			set { _macAddress = value; }
		}

		public AuthenticationMode AuthenticationMode
		{
			get { return _authenticationMode; }
			set { _authenticationMode = value; }
		}

		public WepStatus WepStatus
		{
			get { return _wepStatus; }
			set { _wepStatus = value; }
		}

		public InfrastructureMode InfrastructureMode
		{
			get { return _infrastructureMode; }
			set { _infrastructureMode = value; }
		}

		public int Keyindex
		{
			get { return _keyindex; }
			set { _keyindex = value; }
		}

		public byte[] KeyData
		{
			get { return _keyData; }
			set { _keyData = value; }
		}

		public bool Hidden
		{
			get { return _hidden; }
			set { _hidden = value; }
		}

		public int ConnectionCount
		{
			get { return _connectionCount; }
			set { _connectionCount = value; }
		}

		public long BytesReceived
		{
			get { return _bytesReceived; }
			set { _bytesReceived = value; }
		}

		public long BytesSent
		{
			get { return _bytesSent; }
			set { _bytesSent = value; }
		}

		public long TotalBytesReceived
		{
			get { return _totalBytesReceived; }
			set { _totalBytesReceived = value; }
		}

		public long TotalBytesSent
		{
			get { return _totalBytesSent; }
			set { _totalBytesSent = value; }
		}

		public DateTime LastSeen
		{
			get { return _lastSeen; }
			set { _lastSeen = value; }
		}

		public DateTime LastConnected
		{
			get { return _lastConnected; }
			set { _lastConnected = value; }
		}

		public TimeSpan ConnectionDuration
		{
			get { return _connectionDuration; }
			set { _connectionDuration = value; }
		}

		public TimeSpan TotalConnectionDuration
		{
			get { return _totalConnectionDuration; }
			set { _totalConnectionDuration = value; }
		}

		public double Longitude
		{
			get { return _longitude; }
			set { _longitude = value; }
		}

		public double Latitude
		{
			get { return _latitude; }
			set { _latitude = value; }
		}

		public int LocationAverages
		{
			get { return _locationAverages; }
			set { _locationAverages = value; }
		}

		public int SignalStrengthSamples
		{
			get { return _signalStrengthSamples; }
			set { _signalStrengthSamples = value; }
		}

		public float AverageSignalStrength
		{
			get { return _averageSignalStrength; }
			set { _averageSignalStrength = value; }
		}

		public bool EverConnected
		{
			// DateTime.MinValue is the never-connected marker, which is also what a freshly
			// constructed instance holds.
			get { return _lastConnected != DateTime.MinValue; }
		}

		bool _isSaved = false;
		public bool IsSaved
		{
			get { return _isSaved; }
			set { _isSaved = value; }
		}

		bool _isNearby = false;
		public bool IsNearby
		{
			get { return _isNearby; }
			set { _isNearby = value; }
		}

		public float GetStrengthSlidingAverage()
		{
			// -100 is returned for an empty history, the same value AddStrengthSample refuses to
			// store.
			if (_signalStrengthHistory.Count == 0)
			{
				return -100;
			}
			float result = 0;
			foreach (sbyte v in _signalStrengthHistory)
				result += v;

			// Plain mean of the queued samples: -40, -50 and -60 give -50.
			return result / _signalStrengthHistory.Count;
		}

		public void AddStrengthSample(int strength, int maxSamples)
		{
			// Only values from -99 to 0 are stored; -100 and below, or positive readings, are
			// dropped without error, and trimming still runs.
			if (strength > -100 && strength <= 0)
				_signalStrengthHistory.Enqueue((sbyte)strength);

			// Oldest samples leave first: with maxSamples 3 and -50, -55, -60 queued, adding -70
			// leaves -55, -60, -70; a maxSamples of 0 empties the queue.
			while (_signalStrengthHistory.Count > maxSamples)
				_signalStrengthHistory.Dequeue();
		}

		public override bool Equals(object obj)
		{
			KnownNetwork otherNetwork = obj as KnownNetwork;
			if (otherNetwork == null)
			{
				return false;
			}

			// Equality uses name and MAC; GetHashCode uses the MAC, so equal networks hash alike.
			if (otherNetwork.Name == Name &&
				_macAddress.Equals(otherNetwork.MacAddress))
			{
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return _macAddress.GetHashCode();
		}

		public static string GetUniqueKey(KnownNetwork network)
		{
			// Two networks with the same MAC but different names share this key even though Equals
			// treats them as different.
			return network.MacAddress.ToString();
		}

		public string GetUniqueKey()
		{
			return GetUniqueKey(this);
		}

		public void Write(BinaryWriter writer)
		{
			// The int overload writes 223 as four bytes at the head of the record; Read takes
			// these four bytes back as version.
			writer.Write(223);
			writer.Write((uint)_authenticationMode);
			writer.Write((uint)_infrastructureMode);
			writer.Write((uint)_wepStatus);
			byte[] tempArray = new byte[32];
			Array.Clear(tempArray, 0, 32);
			// The name is ASCII, zero-padded to 32 bytes, with its character count written before
			// it; a name longer than 32 characters makes Array.Copy throw.
			Array.Copy(Encoding.ASCII.GetBytes(_name), tempArray, _name.Length);

			writer.Write(_name.Length);
			writer.Write(tempArray);

			writer.Write(_macAddress.Bytes);
			writer.Write(_keyindex);
			tempArray = new byte[64];
			Array.Clear(tempArray, 0, 64);
			// KeyData must be non-null and at most 64 bytes; its length precedes a zero-padded
			// 64-byte block, as with the name.
			Array.Copy(_keyData, tempArray, _keyData.Length);
			writer.Write(_keyData.Length);
			writer.Write(tempArray);
			writer.Write(_hidden);
			writer.Write(_connectionCount);
			writer.Write(_bytesReceived);
			writer.Write(_bytesSent);
			writer.Write(_totalBytesReceived);
			writer.Write(_totalBytesSent);
			// Dates and durations are stored as tick counts, which Read turns back with the
			// DateTime and TimeSpan constructors.
			writer.Write(_lastSeen.Ticks);
			writer.Write(_lastConnected.Ticks);
			writer.Write(_connectionDuration.Ticks);
			writer.Write(_totalConnectionDuration.Ticks);
			writer.Write(_signalStrengthSamples);
			writer.Write(_averageSignalStrength);
			writer.Write(_locationAverages);
			writer.Write(_longitude);
			writer.Write(_latitude);
		}

		public void Read(BinaryReader reader)
		{
			// Fields must be read in exactly the order Write produces them; the version value only
			// advances the stream and does not alter parsing.
			int version = reader.ReadInt32();
			// Enums written as uint are read back as Int32; both take four bytes.
			_authenticationMode = (AuthenticationMode)reader.ReadInt32();
			_infrastructureMode = (InfrastructureMode)reader.ReadInt32();
			_wepStatus = (WepStatus)reader.ReadInt32();
			int nameLength = reader.ReadInt32();
			byte[] tempArray = reader.ReadBytes(32);
			_name = Encoding.ASCII.GetString(tempArray, 0, nameLength);


			// Six MAC bytes are read, so the layout only lines up when Write's MacAddress.Bytes is
			// six bytes long.
			_macAddress = new MacAddress(reader.ReadBytes(6));
			_keyindex = reader.ReadInt32();
			int keyDataLength = reader.ReadInt32();
			_keyData = reader.ReadBytes(keyDataLength);
			// Skips the padding after the key so the next field lines up: a 13-byte key is read,
			// then 51 padding bytes are skipped.
			reader.ReadBytes(64 - keyDataLength);
			_hidden = reader.ReadBoolean();
			_connectionCount = reader.ReadInt32();
			_bytesReceived = reader.ReadInt64();
			_bytesSent = reader.ReadInt64();
			_totalBytesReceived = reader.ReadInt64();
			_totalBytesSent = reader.ReadInt64();
			_lastSeen = new DateTime(reader.ReadInt64());
			_lastConnected = new DateTime(reader.ReadInt64());
			_connectionDuration = new TimeSpan(reader.ReadInt64());
			_totalConnectionDuration = new TimeSpan(reader.ReadInt64());
			_signalStrengthSamples = reader.ReadInt32();
			_averageSignalStrength = reader.ReadSingle();
			_locationAverages = reader.ReadInt32();
			_longitude = reader.ReadDouble();
			_latitude = reader.ReadDouble();
		}

		public static KnownNetwork FromReader(BinaryReader reader)
		{
			// The signal history, IsSaved and IsNearby are not in the stream, so they keep their
			// defaults: an empty queue and false.
			KnownNetwork result = new KnownNetwork();
			result.Read(reader);
			return result;
		}
	}
}
