/*
 * Two immutable event-data carriers for the POP3 client. One wraps the text of a server reply as
 * it was read, and the other wraps the text of a command as it was sent. Each stores the string
 * passed to its constructor and returns it unchanged through a read-only property. Nothing is
 * validated, so a null or empty string passes through as given.
 */
using System;
using System.Runtime.InteropServices;

namespace Rebex.Net
{
	/// <summary>
	/// Provides data for <see cref="Pop3.ResponseRead"/> event.
	/// </summary>
	[ComVisible(false), Serializable()]
	public class Pop3ResponseReadEventArgs : EventArgs
	{
		/// <summary>
		/// Written only by the constructor and never changed, so every handler of one event sees
		/// the same string.
		/// </summary>
		private string _response;


		/// <summary>
		/// Gets the response string received from the server.
		/// </summary>
		/// <value>The response string received from the server.</value>
		/// <remarks>
		/// String returned by this property consists of single line received, usually
		/// marked with <b>+OK</b> or <b>-ERR</b> and next lines of multiline
		/// response, CRLFs included. It does not contain closing sequence <b>CRLF.CRLF</b>.
		/// If <see cref="Pop3.State"/> is <b>SendingCommand</b>, response is empty.
		/// </remarks>
		public string Response {
			get {
				return _response;
			}
		}


		/// <summary>Initializes a new instance of the <see cref="Pop3ResponseReadEventArgs"/> class.</summary>
		/// <param name="response">The string received as response.</param>
		public	Pop3ResponseReadEventArgs(string response)
		{
			_response = response;
		}

	}//class Pop3ResponseReadEventArgs


	/// <summary>
	/// Provides data for <see cref="Pop3.CommandSent"/> event.
	/// </summary>
	[ComVisible(false), Serializable()]
	public class Pop3CommandSentEventArgs : EventArgs
	{
		/// <summary>
		/// Like the reply field, this is assigned once by the constructor and exposed without
		/// change.
		/// </summary>
		private string _command;


		/// <summary>
		/// Gets the command string sent to the server.
		/// </summary>
		/// <value>The command string sent to the server.</value>
		public string Command {
			get {
				return _command;
			}
		}


		/// <summary>Initializes a new instance of the <see cref="Pop3CommandSentEventArgs"/> class.</summary>
		/// <param name="command">The string sent as command.</param>
		public	Pop3CommandSentEventArgs(string command)
		{
			_command = command;
		}

	}//class Pop3CommandSentEventArgs

}//namespace Rebex.Net
