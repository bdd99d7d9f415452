/*
 * Mirrors a native handle as two pointer-sized words laid out in declaration order, so it can be
 * passed to unmanaged calls. When both words are zero there is no handle, which is the state
 * SetToInvalid restores.
 */
using System;
using System.Runtime.InteropServices;

namespace Rebex.Security.Authentication
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct SSPIHandle
	{
		private IntPtr _handleHigh;
		private IntPtr _handleLow;

		public bool IsZero
		{
			get { return (_handleHigh == IntPtr.Zero && _handleLow == IntPtr.Zero); }
		}

		internal void SetToInvalid()
		{
			_handleHigh = IntPtr.Zero;
			_handleLow = IntPtr.Zero;
		}

		public override string ToString()
		{
			return _handleHigh + ":" + _handleLow;
		}
	}
}
