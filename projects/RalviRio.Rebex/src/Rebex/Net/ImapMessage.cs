/*
 * Pairs a message summary with the raw bytes downloaded for it. ToArray hands out a clone, so
 * callers cannot alter the stored bytes through it. CopyTo writes the stored bytes as they are.
 * ToMailMessage and ToMimeMessage parse a new object from those bytes on every call, so repeated
 * calls repeat the parse. The internal constructor rejects null arguments and keeps the given
 * array without copying it.
 */
#region Using directives

using Rebex.Mail;
using Rebex.Mime;
using System;
using System.IO;
using System.Runtime.InteropServices;

#endregion

namespace Rebex.Net
{
	/// <summary>
	/// Message received from server.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class ImapMessage
	{
		/// <summary>
		/// Gets envelope/summary of this message.
		/// </summary>
		public ImapMessageInfo Info { get; private set; }

		private readonly byte[] _rawData;

		/// <summary>
		/// Gets copy of raw message data.
		/// </summary>
		/// <returns>A copy of the message data.</returns>
		public byte[] ToArray()
		{
			return (byte[])_rawData.Clone();
		}

		/// <summary>
		/// Copies raw message data to <paramref name="output"/> stream.
		/// </summary>
		/// <param name="output">An instance of <see cref="Stream"/> onto which to copy the message.</param>
		public void CopyTo(Stream output)
		{
			output.Write(_rawData, 0, _rawData.Length);
		}

		/// <summary>
		/// Gets a representation of MIME message as <see cref="MailMessage"/> object.
		/// </summary>
		/// <returns>The message as a <see cref="MailMessage"/> object.</returns>
		public MailMessage ToMailMessage()
		{
			MailMessage message = new MailMessage();
			message.Load(_rawData);
			return message;
		}

		/// <summary>
		/// Gets a representation of MIME message as <see cref="MimeMessage"/> object.
		/// </summary>
		/// <returns>The message as a <see cref="MimeMessage"/> object.</returns>
		public MimeMessage ToMimeMessage()
		{
			MimeMessage message = new MimeMessage();
			// Wraps the existing array in a non-writable stream instead of copying it; the stream
			// is disposed once Load returns.
			using (MemoryStream stream = new MemoryStream(_rawData, false))
			{
				message.Load(stream);
			}
			return message;
		}

		internal ImapMessage(ImapMessageInfo info, byte[] data)
		{
			if (info == null)
				throw new ArgumentNullException("info");
			if (data == null)
				throw new ArgumentNullException("data");

			this.Info = info;
			// The array is stored as given, so whoever built this object still shares it.
			_rawData = data;
		}
	}
}
