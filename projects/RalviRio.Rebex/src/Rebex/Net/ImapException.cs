/*
 * Reports IMAP failures as a NetworkSessionException, keeping an IMAP-specific status and, for
 * server refusals, the ImapResponse. Both values live in the exception's Data dictionary, and
 * every change of the IMAP status also sets the base status through SetStatus, so callers that see
 * only NetworkSessionException get a matching general category.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Rebex.Net
{
	[ComVisible(false)]
	[Serializable]
	public class ImapException : NetworkSessionException
	{
		public ImapExceptionStatus Status
		{
			get
			{
				// Falls back to UnclassifiableError when nothing, or a value of another type, is
				// stored under ImapStatus.
				object o = Data["ImapStatus"];
				if (o is ImapExceptionStatus)
				{
					return (ImapExceptionStatus)o;
				}
				return ImapExceptionStatus.UnclassifiableError;
			}
			// The setter is private, so only constructors change the status, and each write keeps
			// base.Status in step.
			private set
			{
				Data["ImapStatus"] = value;
				SetStatus();
			}
		}

		public ImapResponse Response
		{
			get
			{
				// The as-cast yields null when no response was stored, which is the case for every
				// constructor except those taking an ImapResponse or copying another
				// ImapException.
				return Data["ImapResponse"] as ImapResponse;
			}
			private set
			{
				Data["ImapResponse"] = value;
			}
		}

		// Protected on Serializable Types

		protected ImapException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		// Constructors


		public ImapException() : this("Unclassifiable IMAP error.", null, ImapExceptionStatus.UnclassifiableError)
		{
		}

		public ImapException(string message) : this(message, null, ImapExceptionStatus.UnclassifiableError)
		{
		}

		public ImapException(string message, ImapExceptionStatus status) : this(message, null, status)
		{
		}

		internal ImapException(ImapException e) : base(e.Message, e)
		{
			Status = e.Status;
			Response = e.Response;

			// This must follow the Status assignment, because that setter overwrites base.Status
			// with the mapped value; this line restores the source's own base status, which may
			// differ from the mapping.
			base.Status = ((NetworkSessionException)e).Status;
		}

		public ImapException(string message, Exception innerException) : this(message, innerException, ImapExceptionStatus.UnclassifiableError)
		{
		}

		public ImapException(string message, Exception innerException, ImapExceptionStatus status) : base(message, innerException)
		{
			Status = status;
		}

		/// <summary>
		/// The message is built before the null check runs, so it guards against null itself.
		/// Description is trimmed of spaces and periods at both ends and the raw code is appended;
		/// for example, "Mailbox is full. " with raw code X gives "Mailbox is full (X).".
		/// </summary>
		public ImapException(ImapResponse response) : base(response == null ? "" : (response.Description.Trim(new char[]
		{
			' ',
			'.'
		}) + " (" + response.RawCode + ").")
		)
		{
			if (response == null)
			{
				throw new ArgumentNullException("response");
			}
			SetProtocolErrorInfo(response);
			Status = ImapExceptionStatus.ProtocolError;
		}

		private void SetProtocolErrorInfo(ImapResponse response)
		{
			// ProtocolCode comes from Code.ToString() while the message uses RawCode, so the two
			// texts can differ.
			ProtocolCode = response.Code.ToString();
			ProtocolMessage = response.Description;
			Response = response;
		}

		/// <summary>
		/// The message text comes from NetworkUtil for this socket error, and the socket exception
		/// is kept as InnerException.
		/// </summary>
		internal ImapException(SocketException innerException, ImapExceptionStatus status) : this(NetworkUtil.GetSocketExceptionMessage(innerException), innerException, status)
		{
		}

		// status conversion

		private void SetStatus()
        {
			// Several IMAP statuses share one general status: both name-resolution failures become
			// NameResolutionFailure, ParsingError joins ServerProtocolViolation, and Pending and
			// LoginRequired count as OperationFailure. Any status not listed becomes
			// UnclassifiableError.
			switch (Status)
			{
				case ImapExceptionStatus.ConnectFailure:
					base.Status = NetworkSessionExceptionStatus.ConnectFailure;
					break;
				case ImapExceptionStatus.ConnectionClosed:
					base.Status = NetworkSessionExceptionStatus.ConnectionClosed;
					break;
				case ImapExceptionStatus.SocketError:
					base.Status = NetworkSessionExceptionStatus.SocketError;
					break;
				case ImapExceptionStatus.NameResolutionFailure:
				case ImapExceptionStatus.ProxyNameResolutionFailure:
					base.Status = NetworkSessionExceptionStatus.NameResolutionFailure;
					break;
				case ImapExceptionStatus.ProtocolError:
					base.Status = NetworkSessionExceptionStatus.ProtocolError;
					break;
				case ImapExceptionStatus.OperationAborted:
					base.Status = NetworkSessionExceptionStatus.OperationAborted;
					break;
				case ImapExceptionStatus.UnclassifiableError:
					base.Status = NetworkSessionExceptionStatus.UnclassifiableError;
					break;
				case ImapExceptionStatus.ServerProtocolViolation:
				case ImapExceptionStatus.ParsingError:
					base.Status = NetworkSessionExceptionStatus.ServerProtocolViolation;
					break;
				case ImapExceptionStatus.Timeout:
					base.Status = NetworkSessionExceptionStatus.Timeout;
					break;
				case ImapExceptionStatus.AsyncError:
					base.Status = NetworkSessionExceptionStatus.AsyncError;
					break;
				case ImapExceptionStatus.Pending:
				case ImapExceptionStatus.LoginRequired:
				case ImapExceptionStatus.OperationFailure:
					base.Status = NetworkSessionExceptionStatus.OperationFailure;
					break;
				default:
					base.Status = NetworkSessionExceptionStatus.UnclassifiableError;
					break;
			}
		}
	}
}
