/*
 * Holds POP3 session settings on top of the SSL settings of its base class. Most switches are bits
 * of one Pop3Options flags field, read and written through GetOption and SetOption. ToOptions and
 * SetOptions hand the same field over whole. Two further switches are plain auto-properties
 * outside the flags. The constructor allows any TLS version, and Clone makes a memberwise copy
 * whose reference counter starts again at zero.
 */
using System;
using System.Runtime.InteropServices;

namespace Rebex.Net
{
	/// <summary>
	/// Provides settings for POP transfers.
	/// </summary>
	[Serializable()]
	[ComVisible(false)]
	public class Pop3Settings : SslSettings
	{
		/// <summary>
		/// Backs every flag property. It starts with no bits set unless SetOptions supplies a
		/// value, and the constructor does not change it.
		/// </summary>
		Pop3Options _options;

		/// <summary>
		/// Not serialized and reset to 0 by Clone, so the count belongs to one instance and never
		/// carries over to its copies.
		/// </summary>
		[NonSerialized()]
		internal int ReferenceCounter;


		/// <summary>
		/// Initializes a new instance of the <see cref="Pop3Settings"/> class.
		/// </summary>
		public Pop3Settings()
		{
			// Sets the base-class property so that every TLS version is allowed unless the caller
			// narrows it.
			SslAllowedVersions = TlsVersion.Any;
		}


		/// <summary>
		/// These read and replace the whole flags value at once, bypassing the individual
		/// properties.
		/// </summary>
		internal Pop3Options ToOptions() { return _options; }
		internal void SetOptions(Pop3Options options) { _options = options; }


		bool GetOption(Pop3Options option)
		{
			// All bits of option must be set; for a single-bit flag this simply tests that bit.
			return ((_options & option) == option);
		}

		void SetOption(Pop3Options option, bool value)
		{
			// OR sets the bits and AND with the complement clears them, leaving every other flag
			// untouched. Example: with flags A and B set, SetOption(A, false) leaves only B.
			if (value) _options |= option;
			else _options &= ~option;
		}

		/// <summary>
		/// Clones this <see cref="Pop3Settings"/> instance.
		/// </summary>
		/// <returns>A copy of this instance.</returns>
		public Pop3Settings Clone()
		{
			// MemberwiseClone copies every field shallowly, including the flags and the base-class
			// state; only the counter is reset afterwards.
			Pop3Settings n = (Pop3Settings)MemberwiseClone();
			n.ReferenceCounter = 0;
			return n;
		}

		/// <summary>
		/// Gets or sets a value indicating whether headers with non-parsable wrapped lines should be ignored (by default <b>true</b>).
		/// </summary>
		/// <value><b>true</b> to ignore non-parsable headers; <b>false</b> to throw exception when such header is retrieved.</value>
		/// <remarks>Some badly composed messages contain headers which can not be parsed by <see cref="MailConverter"/> o
		/// <see cref="Pop3"/> class. Though most of mailers can successfully handle such message, they can not be imported into the
		/// Post Office if this flag is not set. If set, all headers with wrapped lines beginning with a character that is not a whitespace
		/// or a printable US-ASCII character, are ignored.</remarks>
		public bool IgnoreUnparsableHeaders {
			get {
				return GetOption(Pop3Options.IgnoreUnparsableHeaders);
			}
			set {
				// Each setter changes only its own bit through SetOption. The other flag
				// properties below follow the same pattern.
				SetOption(Pop3Options.IgnoreUnparsableHeaders, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether attached signatures with unparsable headers should be ignored (by default <b>false</b>).
		/// </summary>
		/// <value><b>true</b> to ignore attachment signatures with unparsable headers; <b>false</b> to throw exception when such signature is retrieved.</value>
		/// <remarks>Some badly composed messages contain attached Message-like signatures which can not be parsed by <see cref="MailConverter"/> or
		/// <see cref="Pop3"/> class.</remarks>
		public bool IgnoreUnparsableSignatures {
			get {
				return GetOption(Pop3Options.IgnoreUnparsableSignatures);
			}
			set {
				SetOption(Pop3Options.IgnoreUnparsableSignatures, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether duplicate UIDs should be allowed in the result of <see cref="Pop3.ListMessages()"/>.
		/// </summary>
		/// <value><b>true</b> to allow duplicate UIDs; <b>false</b> to throw exception when duplicate UID is listed.</value>
		/// <remarks>If this property is set to <b>true</b> and the server sent duplicate UIDs, <see cref="Pop3.Remove"/> command could remove wrong message.
		/// Moreover, not all operations are permitted when the message list contains duplicate UIDs - <see cref="Pop3.RetrieveMessageObject(Pop3MessageInfo)"/> method
		/// and overloaded methods, <see cref="Pop3.RetrieveMessageStream(Pop3MessageInfo,  Stream)"/> and overloaded methods, 
		/// <see cref="Pop3.RetrieveRawMessage(Pop3MessageInfo)"/>, <see cref="Pop3.RetrieveRawMessageToFile(Pop3MessageInfo,  string)"/> and 
		/// <see cref="Pop3.RetrieveRawMessageToStream(Pop3MessageInfo,  Stream)"/> methods will retrieve wrong message when 
		/// <see cref="Pop3MessageInfo"/> object with duplicate UID is passed as a parameter.</remarks>
		public bool DoNotAllowDuplicateUniqueIds {
			get {
				return GetOption(Pop3Options.DoNotAllowDuplicateUniqueIds);
			}
			set {
				SetOption(Pop3Options.DoNotAllowDuplicateUniqueIds, value);
			}
		}

		/// <summary>
		/// Gets or sets a value which suppresses the errors when the server returns actual data instead of ending them with <b>.CRLF</b>.
		/// </summary>
		public bool IgnoreInvalidEndings {
			get {
				return GetOption(Pop3Options.IgnoreInvalidEndings);
			}
			set {
				SetOption(Pop3Options.IgnoreInvalidEndings, value);
			}
		}

		/// <summary>
		/// Gets or sets a value which disables custom workaround for GMail POP unpredictability (by default <b>false</b>).
		/// </summary>
		/// <value><b>true</b> to disable GMail workaround; otherwise <b>false</b>.</value>
		/// <remarks>GMail's POP implementation has problems when communicating on a fast connection. The problem is
		/// that the server sometimes doesn't respond to <b>RETR</b> command and next POP command causes communication error.
		/// To workaround this issue, when the workaround is enabled, <b>RetrieveMessage</b> and <b>RetrieveRawMessage</b> methods
		/// acts in following way. If there are more than 12 messages left, substitutes missing response with <b>LIST</b> command. If there are
		/// less than 12 messages, <b>RETR</b> command is sent in a loop until response or timeout.
		/// If timeout is reached, <b>RETR</b> command is sent once again to be sure.</remarks>
		public bool DisableGmailRetrieveWorkaround {
			get {
				return GetOption(Pop3Options.DisableGmailRetrieveWorkaround);
			}
			set {
				SetOption(Pop3Options.DisableGmailRetrieveWorkaround, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the events should be raised using <see cref="System.Windows.Forms.Control.BeginInvoke(Delegate)"/>.
		/// </summary>
		/// <value>
		/// 	<b>true</b> to raise events from current thread; otherwise, <b>false</b> to raise using <see cref="System.Windows.Forms.Control.BeginInvoke(Delegate)"/>.
		/// </value>
		public bool RaiseEventsFromCurrentThread { get; set; }

		/// <summary>
		/// Gets or sets a bool value which disables APOP authentication.
		/// </summary>
		/// <value>
		///   <c>true</c> to use PLAIN/USER authentication even if APOP is advertised by the server as supported; otherwise, <b>false</b>.
		/// </value>
		public bool DisableApopAuthentication { get; set; }
	}
}
