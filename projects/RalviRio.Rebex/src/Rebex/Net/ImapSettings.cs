/*
 * Holds IMAP client options on top of SslSettings. IgnoreUnparsableHeaders,
 * IgnoreUnparsableSignatures and UsePeekForGetMessage are stored as bits in one ImapOptions flag
 * field. ToOptions and SetOptions read and replace that field as a whole. The remaining switches
 * are plain auto-properties outside that field, so ToOptions never reflects them. The constructor
 * allows any TLS version and turns on inbox-name normalization. Clone makes a memberwise copy
 * whose reference counter starts from zero.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace Rebex.Net
{
	/// <summary>
	/// Specifies IMAP client behavior.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class ImapSettings : SslSettings
	{
		/// <summary>
		/// Initializes a new instance of <see cref="ImapSettings"/> class.
		/// </summary>
		public ImapSettings()
		{
			// These defaults match the documented ones; the flag-backed properties default to
			// false because _options starts at zero.
			this.SslAllowedVersions = TlsVersion.Any;
			this.NormalizeInboxName = true;
		}

		/// <summary>
		/// Bit field behind the three flag-backed properties; SetOptions replaces it wholesale,
		/// overwriting all three at once.
		/// </summary>
		private ImapOptions _options;

		internal ImapOptions ToOptions()
		{
			return _options;
		}

		internal void SetOptions(ImapOptions options)
		{
			_options = options;
		}

		private bool GetOption(ImapOptions option)
		{
			// True only when every bit of option is set, so a multi-bit value that only partly
			// matches reads as false.
			return (_options & option) == option;
		}

		/// <summary>
		/// Sets or clears just the given bits and leaves all other bits unchanged.
		/// </summary>
		private void SetOption(ImapOptions option, bool value)
		{
			if (value)
			{
				_options |= option;
			}
			else
			{
				_options &= ~option;
			}
		}


		/// <summary>
		/// Creates a copy of the current setting object.
		/// </summary>
		/// <returns>Copy of this instance.</returns>
		public ImapSettings Clone()
		{
			// MemberwiseClone copies every field shallowly, including those of SslSettings;
			// ReferenceCounter is then zeroed so the copy does not inherit the original's count.
			ImapSettings copy = (ImapSettings)MemberwiseClone();
			copy.ReferenceCounter = 0;
			return copy;
		}


		/// <summary>
		/// Gets or sets a value indicating whether client should ignore MIME headers that cannot be
		/// parsed.
		/// </summary>
		/// <value>Options values. Default value is <b>false</b>.</value>
		public bool IgnoreUnparsableHeaders
		{
			get
			{
				return GetOption(ImapOptions.IgnoreUnparsableHeaders);
			}
			set
			{
				SetOption(ImapOptions.IgnoreUnparsableHeaders, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to normalize IMAP INBOX name. IMAP4 specification
		/// says the Inbox name is case-insensitive (i.e. <b>INBOX</b>, <b>inbox</b>, <b>iNbOx</b>).
		/// However, this is the only case-insensitive folder on IMAP4 server.
		/// To avoid troubles when comparing e.g. two folder names for equality, this setting
		/// normalizes the Inbox to <b>INBOX</b> notation before sending command to server.
		/// </summary>
		/// <value>Options values. Default value is <b>true</b>.</value>
		public bool NormalizeInboxName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether client should ignore MIME signatures (S/MIME
		/// or OpenPGP) that cannot be parsed.
		/// </summary>
		/// <value>Options values. Default value is <b>false</b>.</value>
		public bool IgnoreUnparsableSignatures
		{
			get
			{
				return GetOption(ImapOptions.IgnoreUnparsableSignatures);
			}
			set
			{
				SetOption(ImapOptions.IgnoreUnparsableSignatures, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use PEEK in GetMessage instead of FETCH.
		/// </summary>
		/// <value>Options values. Default value is <b>false</b>.</value>
		public bool UsePeekForGetMessage
		{
			get
			{
				return GetOption(ImapOptions.UsePeekForGetMessage);
			}
			set
			{
				SetOption(ImapOptions.UsePeekForGetMessage, value);
			}
		}

		/// <summary>
		/// Gets or sets value indicating whether to disable Status command on select
		/// folder.
		/// </summary>
		public bool DisableStatusOnSelectFolder { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether events should be raised in the same thread.
		/// </summary>
		public bool RaiseEventsFromCurrentThread { get; set; }

		/// <summary>
		/// Gets or sets a value indicating that a KEY-check will be performed whenever possible.
		/// </summary>
		public bool EnableKeywordCheck { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to use large buffers for uploading and downloading messages.
		/// </summary>
		[NoUwp]
		public bool UseLargeBuffers { get; set; }

		/// <summary>
		/// Excluded from serialization, so a deserialized instance starts with 0.
		/// </summary>
		[NonSerialized]
		internal int ReferenceCounter;
	}
}
