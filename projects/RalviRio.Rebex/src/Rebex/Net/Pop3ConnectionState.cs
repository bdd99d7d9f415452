/*
 * An immutable snapshot of a POP3 session: whether the control connection is up, and a native
 * error code. Both values are fixed by the internal constructor. The two read-only properties
 * Connection and Connected return the same flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Rebex.Net
{
	/// <summary>
	/// Represents the state of a POP session as a whole.
	/// </summary>
	/// <remarks>
	/// This class is thread-safe.
	/// </remarks>
	[Serializable]
	[ComVisible(false)]
	public class Pop3ConnectionState
	{
	    private readonly bool _connected;
		/// <summary>
		/// Zero in the shared OK instance; any other value comes from the code that constructs the
		/// state.
		/// </summary>
		private readonly int _errorCode;


		/// <summary>Gets a value indicating whether the control connection is established.</summary>
		/// <value><b>true</b> if the control connection is established; otherwise, <b>false</b>.</value>
		/// <remarks>Note that <b>Connection</b> is not same as the <b>Connected</b> property of TCP socket.</remarks>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public bool Connection {
			get {
				return _connected;
			}
		}

        /// <summary>Gets a value indicating whether the control connection is established.</summary>
        /// <value><b>true</b> if the control connection is established; otherwise, <b>false</b>.</value>
        public bool Connected {
            get {
                return _connected;
            }
        }


        /// <summary>
        /// Gets the native error code, which is POP3 server portability specific.
        /// </summary>
		public int NativeErrorCode {
			get {
				return _errorCode;
			}
		}

		internal	Pop3ConnectionState(bool connected, int errorCode)
		{
		    _connected = connected;
			_errorCode = errorCode;
		}

		/// <summary>
		/// Shared instance for the connected, no-error case. No field can change after
		/// construction, so the one instance can be handed out everywhere.
		/// </summary>
		internal static readonly Pop3ConnectionState OK = new Pop3ConnectionState(true, 0);


	}
}
