/*
 * Carries one progress report of a POP3 transfer: the transfer state, the running byte total and
 * the bytes added since the previous report. The constructor keeps the byte counts only when the
 * state is not the enum's default value. For the default state both counts stay zero whatever the
 * caller passed.
 */
using System;
using System.Runtime.InteropServices;

namespace Rebex.Net
{
	/// <summary>
	/// Provides data for <see cref="Pop3.TransferProgress"/> event.
	/// </summary>
	[ComVisible(false), Serializable()]
	public class Pop3TransferProgressEventArgs : EventArgs
	{
		private Pop3TransferState _state;
		private long _bytesTransferred;
		/// <summary>
		/// Stored as int but returned through a long property, so the value widens on read and one
		/// report can carry at most int.MaxValue bytes.
		/// </summary>
		private int _bytesSinceLastEvent;


		/// <summary>
		/// Gets the state of transfer.
		/// </summary>
		/// <value>State of transfer.</value>
		public Pop3TransferState State {
			get {
				return _state;
			}
		}


		/// <summary>
		/// Gets the total number of bytes transferred so far.
		/// </summary>
		/// <value>The total number of bytes transferred.</value>
		public long BytesTransferred {
			get {
				return _bytesTransferred;
			}
		}


		/// <summary>
		/// Gets the number of transferred bytes since the last event.
		/// </summary>
		/// <value>The number of bytes transferred since the last event.</value>
		public long BytesSinceLastEvent {
			get {
				return _bytesSinceLastEvent;
			}
		}


		/// <summary>Initializes a new instance of the <see cref="Pop3TransferProgressEventArgs"/> class.</summary>
		/// <param name="state">The state.</param>
		/// <param name="bytesTransferred">The bytes transferred so far.</param>
		/// <param name="bytesSinceLastEvent">The bytes transferred since last event.</param>
		public	Pop3TransferProgressEventArgs(Pop3TransferState state, long bytesTransferred, int bytesSinceLastEvent)
		{
			_state = state;
			// Example: a report built with the default state, 5000 and 200 yields BytesTransferred
			// 0 and BytesSinceLastEvent 0. With any other state it yields 5000 and 200.
			if (state != default(Pop3TransferState)) {
				_bytesTransferred = bytesTransferred;
				_bytesSinceLastEvent = bytesSinceLastEvent;
			}
		}

	}//class Pop3TransferProgressEventArgs

}//namespace Rebex.Net
