/*
 * Event data objects for the IMAP session: the text of a response read or a command sent, a state
 * change, transfer progress, and a solicited or unsolicited notification. Each one only stores its
 * constructor arguments for read-only access and does not validate them.
 */
using System;
using System.Runtime.InteropServices;

namespace Rebex.Net
{
	[ComVisible(false)]
	[Serializable]
	public class ImapResponseReadEventArgs : EventArgs
	{
		public string Response => _response;

		public ImapResponseReadEventArgs(string response)
		{
			_response = response;
		}

		private string _response;
	}

	[ComVisible(false)]
	[Serializable]
	public class ImapCommandSentEventArgs : EventArgs
	{
		public string Command => _command;

		public ImapCommandSentEventArgs(string command)
		{
			_command = command;
		}

		private string _command;
	}

	[ComVisible(false)]
	[Serializable]
	public class ImapStateChangedEventArgs : EventArgs
	{
		public ImapState OldState => _oldState;

		public ImapState NewState => _newState;

		public ImapStateChangedEventArgs(ImapState oldState, ImapState newState)
		{
			_oldState = oldState;
			_newState = newState;
		}

		private ImapState _oldState;
		private ImapState _newState;
	}

	[ComVisible(false)]
	[Serializable]
	public class ImapTransferProgressEventArgs : EventArgs
	{
		public ImapTransferProgressEventArgs(ImapTransferState state, long bytesTransferred, long bytesSinceLastEvent, long bytesTotal)
		{
			_state = state;
			// When state is the enum's zero value the byte counts are not stored, so all three
			// read as 0 whatever was passed.
			if (state != 0)
			{
				_bytesTransferred = bytesTransferred;
				_bytesSinceLastEvent = bytesSinceLastEvent;
				_bytesTotal = bytesTotal;
			}
		}

		public ImapTransferState State => _state;

		public long BytesTransferred => _bytesTransferred;

		public long BytesSinceLastEvent => _bytesSinceLastEvent;

		public long BytesTotal => _bytesTotal;

		private ImapTransferState _state;
		private long _bytesTransferred;
		private long _bytesSinceLastEvent;
		private long _bytesTotal;
	}

	[ComVisible(false)]
	[Serializable]
	public class ImapNotificationEventArgs : EventArgs
	{
		public ImapNotification Notification => _notification;

		public ImapResponse Response => _response;

		public int Line => _line;

		public bool Solicited => _solicited;

		public int Number
		{
			get
			{
				// This is computed on every read rather than stored: it takes the Parameters of
				// the response line at index Line and converts them with ImapTools.ToInt32,
				// passing 0 as the second argument. A null Response makes this throw
				// NullReferenceException.
				return ImapTools.ToInt32(_response.GetLinesInternal()[_line].Parameters, 0);
			}
		}

		public ImapNotificationEventArgs(ImapNotification notification, ImapResponse response, int line, bool solicited)
		{
			_notification = notification;
			_response = response;
			_line = line;
			_solicited = solicited;
		}

		private readonly ImapNotification _notification;
		private readonly ImapResponse _response;
		private readonly int _line;
		private readonly bool _solicited;
	}
}
