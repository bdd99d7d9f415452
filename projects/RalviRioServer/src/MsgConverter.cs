using System;
using System.IO;

using MimeKit;
using MimeKit.Tnef;

/// <summary>
/// Messages the mail model can't show or index as they stand: those that carry their body and attachments in an
/// Outlook TNEF part (winmail.dat, application/ms-tnef), which the archive keeps as sent. MakeParsableForDisplayOrIndex
/// gives the same message with each TNEF part replaced by the body and attachments it holds.
/// </summary>
internal static partial class MsgConverter
{
	public static bool IsParsableForDisplayOrIndex(EmailValidator mimeEntity)
	{
		if (IsTnef(mimeEntity.ContentType))
		{
			return false;
		}

		foreach (var child in mimeEntity.ChildEntities)
		{
			if (!IsParsableForDisplayOrIndex(child))
			{
				return false;
			}
		}

		return true;
	}

	public static EmailValidator MakeParsableForDisplayOrIndex(Stream message)
	{
		message.Seek(0, SeekOrigin.Begin);
		var mime = MimeMessage.Load(message);
		mime.Body = Expand(mime.Body);

		using (var converted = new MemoryStream())
		{
			mime.WriteTo(FormatOptions.Default, converted);
			converted.Seek(0, SeekOrigin.Begin);
			return new MimeParser().Parse(converted, false);
		}
	}

	private static bool IsTnef(string contentType)
	{
		return string.Equals(contentType, "application/ms-tnef", StringComparison.OrdinalIgnoreCase)
			|| string.Equals(contentType, "application/vnd.ms-tnef", StringComparison.OrdinalIgnoreCase);
	}

	private static MimeEntity Expand(MimeEntity entity)
	{
		switch (entity)
		{
			case TnefPart tnef:
				return tnef.ConvertToMessage().Body;
			case Multipart multipart:
				for (int i = 0; i < multipart.Count; i++)
				{
					multipart[i] = Expand(multipart[i]);
				}
				return multipart;
			case MessagePart messagePart when messagePart.Message?.Body != null:
				messagePart.Message.Body = Expand(messagePart.Message.Body);
				return messagePart;
			default:
				return entity;
		}
	}
}
