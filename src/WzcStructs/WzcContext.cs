using System;
using System.Runtime.InteropServices;

namespace WelnoLin.WzcStructs
{
	/// <summary>
	/// The native WZC_CONTEXT: the service's timers, in milliseconds.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct WzcContext
	{
		private UInt32 _rescanTimeout;
		private UInt32 _mediaConnectTimeout;
		private UInt32 _retryTimeout;
		private UInt32 _failedTimeout;

		/// <summary>
		/// Gets the time after which the service scans again.
		/// </summary>
		public UInt32 RescanTimeout
		{
			get { return _rescanTimeout; }
		}
	}
}
