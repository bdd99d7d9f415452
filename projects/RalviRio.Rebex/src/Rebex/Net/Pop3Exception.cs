/*
 * Defines the error raised by POP3 operations. It carries a POP3-specific status alongside the
 * general status of its network-session base class. The POP3 status lives in the exception's Data
 * dictionary under the key "Pop3Status", and every write to it runs SetStatus, which maps it onto
 * the base status so code catching the base type sees a matching category. Most constructors
 * funnel into the three-argument one, which defaults the status to UnclassifiableError. The copy
 * constructor wraps the source as its inner exception and copies both statuses.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Rebex.Net
{
	/// <summary>
	/// Represents the exception that thrown when an error is occured during POP3 transfer.
	/// </summary>
	[ComVisible(false), Serializable()]
	public class Pop3Exception : NetworkSessionException
	{
		/// <summary>
		/// Gets the status code for this exception.
		/// </summary>
		/// <value>The status code.</value>
		new public Pop3ExceptionStatus Status {
			get {
				// When the entry is missing or holds a value of another type, the getter reports
				// UnclassifiableError instead of failing.
				object info = Data["Pop3Status"];
				if (info is Pop3ExceptionStatus)
					return (Pop3ExceptionStatus)info;
				return Pop3ExceptionStatus.UnclassifiableError;
			}
			private set {
				Data["Pop3Status"] = value;
				// Keeps the base-class status in step with the POP3 status. The setter is private,
				// so only the constructors here change it.
				SetStatus();
			}
		}


		//--- constructors ---------------------------------------------------------------------

		/// <summary>Initializes a new instance of the <see cref="Pop3Exception"/> class.</summary>
		/// <param name="info">The data for serialized object.</param>
		/// <param name="context">Serialization context.</param>
		protected	Pop3Exception(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="Pop3Exception"/> class.
		/// </summary>
		public	Pop3Exception() : this("Unclassifiable POP3 error.", null, Pop3ExceptionStatus.UnclassifiableError)
		{
		}


		/// <summary>Initializes a new instance of the <see cref="Pop3Exception"/> class.</summary>
		/// <param name="message">The message.</param>
		public	Pop3Exception(string message) : this(message, null, Pop3ExceptionStatus.UnclassifiableError)
		{
		}


		/// <summary>Initializes a new instance of the <see cref="Pop3Exception"/> class.</summary>
		/// <param name="message">The message.</param>
		/// <param name="status">The status.</param>
		public	Pop3Exception(string message, Pop3ExceptionStatus status)
			: this(message, null, status)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="Pop3Exception"/> class.</summary>
		/// <param name="e">The error to copy information from.</param>
		internal	Pop3Exception(Pop3Exception e)
			: base(e.Message, e)
		{
			// Setting Status first runs SetStatus, which overwrites the base status with the
			// mapped value. The next line then replaces that with the source's own base status, so
			// the source's base status is kept rather than recomputed.
			Status = e.Status;
			base.Status = ((NetworkSessionException)e).Status;
		}

		/// <summary>Initializes a new instance of the <see cref="Pop3Exception"/> class.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public	Pop3Exception(string message, Exception innerException) 
			: this(message, innerException, Pop3ExceptionStatus.UnclassifiableError)
		{
		}


		/// <summary>Initializes a new instance of the <see cref="Pop3Exception"/> class.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		/// <param name="status">The status.</param>
		public	Pop3Exception(string message, Exception innerException, Pop3ExceptionStatus status) : base(message, innerException)
		{
			Status = status;
		}

		/// <summary>Initializes a new instance of the <see cref="Pop3Exception"/> class.</summary>
		/// <param name="innerException">The inner exception.</param>
		/// <param name="status">The status.</param>
		internal	Pop3Exception(SocketException innerException, Pop3ExceptionStatus status) : this(NetworkUtil.GetSocketExceptionMessage(innerException), innerException, status)
		{
		}


		//--- methods --------------------------------------------------------------------------

		private void SetStatus()
		{
			// Translates the POP3 status into the closest base-class category. Most values map
			// one-to-one, both kinds of name-resolution failure share one category, and Pending,
			// LoginRequired and OperationFailure all become OperationFailure. Any value not
			// listed, such as an out-of-range number cast to the enum, falls to
			// UnclassifiableError.
			NetworkSessionExceptionStatus n;
			switch (Status) {
				case Pop3ExceptionStatus.ConnectFailure: n = NetworkSessionExceptionStatus.ConnectFailure; break;
				case Pop3ExceptionStatus.ConnectionClosed: n = NetworkSessionExceptionStatus.ConnectionClosed; break;
				case Pop3ExceptionStatus.SocketError: n = NetworkSessionExceptionStatus.SocketError; break;
				case Pop3ExceptionStatus.NameResolutionFailure: case Pop3ExceptionStatus.ProxyNameResolutionFailure: n = NetworkSessionExceptionStatus.NameResolutionFailure; break;
				case Pop3ExceptionStatus.ProtocolError: n = NetworkSessionExceptionStatus.ProtocolError; break;
				case Pop3ExceptionStatus.OperationAborted: n = NetworkSessionExceptionStatus.OperationAborted; break;
				case Pop3ExceptionStatus.UnclassifiableError: n = NetworkSessionExceptionStatus.UnclassifiableError; break;
				case Pop3ExceptionStatus.ServerProtocolViolation: n = NetworkSessionExceptionStatus.ServerProtocolViolation; break;
				case Pop3ExceptionStatus.Timeout: n = NetworkSessionExceptionStatus.Timeout; break;
				case Pop3ExceptionStatus.AsyncError: n = NetworkSessionExceptionStatus.AsyncError; break;
				case Pop3ExceptionStatus.Pending:
				case Pop3ExceptionStatus.LoginRequired:
				case Pop3ExceptionStatus.OperationFailure:
					n = NetworkSessionExceptionStatus.OperationFailure;
					break;
				default: n = NetworkSessionExceptionStatus.UnclassifiableError; break;
			}
			base.Status = n;
		}


	}//class Pop3Exception

}//namespace Rebex.Net
