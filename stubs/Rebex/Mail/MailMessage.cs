// Stands in for the high-level mail message of the Rebex mail library (Rebex.Mail: MailMessage, Attachment,
// AttachmentCollection, LinkedResource, MailPriority). The message is kept as a MimeKit message; bodies and
// attachments are read from it and, when changed, written back with MimeKit's BodyBuilder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Mail
{
	public enum MailPriority
	{
		Normal = 0,
		Low = 1,
		High = 2,
	}

	/// <summary>A file attached to a message.</summary>
	public class Attachment
	{
		private byte[] _data;

		public Attachment(Stream content, string fileName) : this(content, fileName, null)
		{
		}

		public Attachment(Stream content, string fileName, string mediaType)
		{
			MemoryStream m = new MemoryStream();
			content.CopyTo(m);
			_data = m.ToArray();
			FileName = fileName;
			ContentType = new ContentType(mediaType ?? MimeKit.MimeTypes.GetMimeType(fileName ?? "file.bin"));
		}

		public Attachment(string path) : this(File.OpenRead(path), Path.GetFileName(path))
		{
		}

		internal Attachment(MimeKit.MimeEntity entity)
		{
			MemoryStream m = new MemoryStream();
			MimeKit.MimePart part = entity as MimeKit.MimePart;
			MimeKit.MessagePart message = entity as MimeKit.MessagePart;
			if (part != null)
			{
				if (part.Content != null)
					part.Content.DecodeTo(m);
				FileName = part.FileName;
			}
			else if (message != null)
			{
				if (message.Message != null)
					message.Message.WriteTo(MimeUtil2.Format, m);
				FileName = entity.ContentDisposition != null ? entity.ContentDisposition.FileName : null;
			}
			_data = m.ToArray();
			ContentType = new ContentType(entity.ContentType);
			ContentId = entity.ContentId == null ? null : new MessageId(entity.ContentId);
		}

		public string FileName { get; set; }

		public string DisplayName { get { return FileName; } }

		public ContentType ContentType { get; set; }

		public MessageId ContentId { get; set; }

		public long Length { get { return _data.Length; } }

		public Stream GetContentStream()
		{
			return new MemoryStream(_data, false);
		}

		public void Save(Stream output)
		{
			output.Write(_data, 0, _data.Length);
		}

		public void Save(string path)
		{
			File.WriteAllBytes(path, _data);
		}

		internal byte[] Data { get { return _data; } }
	}

	/// <summary>An inline resource of an HTML body (an image it shows).</summary>
	public class LinkedResource : Attachment
	{
		public LinkedResource(Stream content, string mediaType) : base(content, null, mediaType)
		{
		}

		internal LinkedResource(MimeKit.MimeEntity entity) : base(entity)
		{
		}
	}

	public class AttachmentCollection : List<Attachment>
	{
	}

	public class LinkedResourceCollection : List<LinkedResource>
	{
	}

	/// <summary>
	/// A mail message with its headers, text and HTML bodies, attachments and linked resources.
	/// </summary>
	public class MailMessage
	{
		private MimeKit.MimeMessage _message;
		private string _bodyText;
		private string _bodyHtml;
		private AttachmentCollection _attachments;
		private LinkedResourceCollection _resources;
		private string _lastText;
		private string _lastHtml;
		private List<Attachment> _lastAttachments;
		private List<LinkedResource> _lastResources;

		public MailMessage()
		{
			_message = MimeMessage.CreateEmpty();
			Split();
		}

		public MailMessage(MimeMessage message)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			_message = Copy(message.Message);
			Split();
		}

		public MimeOptions Options { get; set; }

		/// <summary>The headers as the MIME message view of the same MimeKit message shows them.</summary>
		private MimeMessage Mime { get { return new MimeMessage(_message); } }

		public MimeHeaderCollection Headers { get { return Mime.Headers; } }

		public string Subject
		{
			get { return Mime.Subject; }
			set { Mime.Subject = value; }
		}

		public MailAddressCollection From
		{
			get { return Mime.From; }
			set { Mime.From = value; }
		}

		public MailAddressCollection To
		{
			get { return Mime.To; }
			set { Mime.To = value; }
		}

		public MailAddressCollection CC
		{
			get { return Mime.CC; }
			set { Mime.CC = value; }
		}

		public MailAddressCollection Bcc
		{
			get { return Mime.Bcc; }
			set { Mime.Bcc = value; }
		}

		public MailAddressCollection ReplyTo
		{
			get { return Mime.ReplyTo; }
			set { Mime.ReplyTo = value; }
		}

		public MailAddress Sender
		{
			get { return Mime.Sender; }
			set { Mime.Sender = value; }
		}

		public MailDateTime Date
		{
			get { return Mime.Date; }
			set { Mime.Date = value; }
		}

		public MessageId MessageId
		{
			get { return Mime.MessageId; }
			set { Mime.MessageId = value; }
		}

		public MessageIdCollection InReplyTo
		{
			get { return Mime.InReplyTo; }
		}

		public MailPriority Priority
		{
			get
			{
				switch (_message.Priority)
				{
					case MimeKit.MessagePriority.Urgent: return MailPriority.High;
					case MimeKit.MessagePriority.NonUrgent: return MailPriority.Low;
					default: return MailPriority.Normal;
				}
			}
			set
			{
				_message.Priority = value == MailPriority.High ? MimeKit.MessagePriority.Urgent : value == MailPriority.Low ? MimeKit.MessagePriority.NonUrgent : MimeKit.MessagePriority.Normal;
			}
		}

		public string BodyText
		{
			get { return _bodyText ?? ""; }
			set { _bodyText = value; }
		}

		public string BodyHtml
		{
			get { return _bodyHtml ?? ""; }
			set { _bodyHtml = value; }
		}

		public bool HasBodyText { get { return !string.IsNullOrEmpty(_bodyText); } }

		public bool HasBodyHtml { get { return !string.IsNullOrEmpty(_bodyHtml); } }

		public AttachmentCollection Attachments { get { return _attachments; } }

		public LinkedResourceCollection Resources { get { return _resources; } }

		public void Load(Stream input)
		{
			MimeMessage mime = new MimeMessage();
			mime.Load(input);
			_message = mime.Message;
			Split();
		}

		public void Load(byte[] data)
		{
			using (MemoryStream m = new MemoryStream(data, false))
				Load(m);
		}

		public void Load(string fileName)
		{
			using (FileStream f = File.OpenRead(fileName))
				Load(f);
		}

		public void Save(Stream output)
		{
			Join();
			_message.WriteTo(MimeUtil2.Format, output);
		}

		public void Save(string fileName)
		{
			using (FileStream f = File.Create(fileName))
				Save(f);
		}

		public byte[] ToByteArray()
		{
			using (MemoryStream m = new MemoryStream())
			{
				Save(m);
				return m.ToArray();
			}
		}

		public MimeMessage ToMimeMessage()
		{
			Join();
			return new MimeMessage(Copy(_message));
		}

		private static MimeKit.MimeMessage Copy(MimeKit.MimeMessage message)
		{
			using (MemoryStream m = new MemoryStream())
			{
				message.WriteTo(MimeUtil2.Format, m);
				m.Position = 0;
				return MimeKit.MimeMessage.Load(m);
			}
		}

		/// <summary>Reads the bodies, attachments and resources of the MIME tree.</summary>
		private void Split()
		{
			_bodyText = _message.TextBody;
			_bodyHtml = _message.HtmlBody;
			_attachments = new AttachmentCollection();
			_resources = new LinkedResourceCollection();
			foreach (MimeKit.MimeEntity e in _message.Attachments)
				_attachments.Add(new Attachment(e));
			MimeKit.MimeEntity html = FindHtml(_message.Body);
			foreach (MimeKit.MimeEntity e in _message.BodyParts)
			{
				if (e.IsAttachment || e == html || e is MimeKit.TextPart && (((MimeKit.TextPart)e).IsPlain || ((MimeKit.TextPart)e).IsHtml))
					continue;
				if (e.ContentId != null)
					_resources.Add(new LinkedResource(e));
			}
			_lastText = _bodyText;
			_lastHtml = _bodyHtml;
			_lastAttachments = new List<Attachment>(_attachments);
			_lastResources = new List<LinkedResource>(_resources);
		}

		private static MimeKit.MimeEntity FindHtml(MimeKit.MimeEntity entity)
		{
			foreach (MimeKit.MimeEntity e in EnumerateParts(entity))
			{
				MimeKit.TextPart t = e as MimeKit.TextPart;
				if (t != null && t.IsHtml && !t.IsAttachment)
					return t;
			}
			return null;
		}

		private static IEnumerable<MimeKit.MimeEntity> EnumerateParts(MimeKit.MimeEntity entity)
		{
			if (entity == null)
				yield break;
			MimeKit.Multipart multipart = entity as MimeKit.Multipart;
			if (multipart == null)
			{
				yield return entity;
				yield break;
			}
			foreach (MimeKit.MimeEntity child in multipart)
				foreach (MimeKit.MimeEntity e in EnumerateParts(child))
					yield return e;
		}

		private static bool SameList<T>(List<T> a, List<T> b)
		{
			if (a.Count != b.Count)
				return false;
			for (int i = 0; i < a.Count; i++)
				if (!ReferenceEquals(a[i], b[i]))
					return false;
			return true;
		}

		/// <summary>Writes changed bodies, attachments or resources back into the MIME tree.</summary>
		private void Join()
		{
			if (_bodyText == _lastText && _bodyHtml == _lastHtml && SameList(_lastAttachments, _attachments) && SameList(_lastResources, _resources) && _message.Body != null)
				return;
			MimeKit.BodyBuilder builder = new MimeKit.BodyBuilder();
			if (!string.IsNullOrEmpty(_bodyText))
				builder.TextBody = _bodyText;
			if (!string.IsNullOrEmpty(_bodyHtml))
				builder.HtmlBody = _bodyHtml;
			foreach (LinkedResource r in _resources)
			{
				MimeKit.MimeEntity e = builder.LinkedResources.Add(r.FileName ?? "resource", r.Data, r.ContentType.Inner);
				if (r.ContentId != null)
					e.ContentId = r.ContentId.Id;
			}
			foreach (Attachment a in _attachments)
			{
				MimeKit.MimeEntity e = builder.Attachments.Add(a.FileName ?? "attachment", a.Data, a.ContentType.Inner);
				if (a.ContentId != null)
					e.ContentId = a.ContentId.Id;
			}
			_message.Body = builder.ToMessageBody();
			_lastText = _bodyText;
			_lastHtml = _bodyHtml;
			_lastAttachments = new List<Attachment>(_attachments);
			_lastResources = new List<LinkedResource>(_resources);
		}
	}
}
