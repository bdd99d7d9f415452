/*
 * Holds an immutable snapshot of an IMAP connection: whether it is connected and the native error
 * code reported by the server. Both fields are set once by the internal constructor. Connection
 * and Connected read the same flag. The shared OK instance stands for a connected state with error
 * code 0.
 */
#region Using directives

using Rebex.Mime;
using System;
using System.Runtime.InteropServices;

#endregion

namespace Rebex.Net
{
	/// <summary>
	/// Contains a state of the current IMAP connection.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class ImapConnectionState
	{
		/// <summary>
		/// One shared instance; it is safe to reuse because both fields are readonly.
		/// </summary>
		internal static readonly ImapConnectionState OK = new ImapConnectionState(true, 0);

		private readonly bool _connected;
		private readonly int _errorCode;

		/// <summary>
		/// Gets a value indicating whether connection is connected.
		/// </summary>
		/// [OBSOLETE] This property is obsolete, use \ref Connected "Connected" instead.
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		[System.ComponentModel.Browsable(false)]
		public bool Connection
		{
			get
			{
				return _connected;
			}
		}

		/// <summary>
		/// Gets a value indicatinh whether connection is connected.
		/// </summary>
		public bool Connected
		{
			get
			{
				return _connected;
			}
		}

		/// <summary>
		/// Gets native error code reported by server.
		/// </summary>
		public int NativeErrorCode
		{
			get
			{
				return _errorCode;
			}
		}

		internal ImapConnectionState(bool connected, int errorCode)
		{
			_connected = connected;
			_errorCode = errorCode;
		}
	}
}
