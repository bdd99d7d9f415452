/*
 * Reads a few properties from an Outlook .msg compound file in its constructor: the subject from a
 * named substream, then three timestamps and a Unicode flag from the property stream. Values are
 * set only there, and any property not found stays null.
 */
using System;
using System.IO;
using System.Text;

internal sealed class OutlookMsgReader
{
	private static readonly string PropStream = "__properties_version1.0";
	private static readonly string SubjectPropStreamUnicode = "__substg1.0_0037001F";
	private static readonly string SubjectPropStreamAnsi = "__substg1.0_0037001E";

	private bool isUnicode;

	private string subject;

	private DateTime? messageDeliveryTimeUtc;

	private DateTime? lastModificationTimeUtc;

	private DateTime? clientSubmitTimeUtc;

	public bool IsUnicode {
		get {
			return isUnicode;
		}
		private set {
			isUnicode = value;
		}
	}

	public string Subject
	{
		get
		{
			return subject;
		}
		private set
		{
			subject = value;
		}
	}

	public DateTime? MessageDeliveryTimeUtc {
		get {
			return messageDeliveryTimeUtc;
		}
		private set {
			messageDeliveryTimeUtc = value;
		}
	}

	public DateTime? LastModificationTimeUtc {
		get {
			return lastModificationTimeUtc;
		}
		private set {
			lastModificationTimeUtc = value;
		}
	}

	public DateTime? ClientSubmitTimeUtc {
		get {
			return clientSubmitTimeUtc;
		}
		private set {
			clientSubmitTimeUtc = value;
		}
	}

	public OutlookMsgReader(string path)
	{
		using (var cf = new CompoundFileReader(path))
		{
			string[] streamNames = cf.GetStreamNames();
			// The Unicode subject stream is preferred. If neither subject stream exists, Subject
			// stays null.
			if (Array.IndexOf(streamNames, SubjectPropStreamUnicode) != -1)
			{
				using (Stream stream = cf.OpenStreamRead(SubjectPropStreamUnicode))
				using (StreamReader streamReader = new StreamReader(stream, Encoding.Unicode))
				{
					// Trailing NUL characters are removed from the stored string.
					Subject = streamReader.ReadToEnd().TrimEnd('\0');
					IsUnicode = true;
				}
			}
			else if (Array.IndexOf(streamNames, SubjectPropStreamAnsi) != -1)
			{
				using (Stream stream = cf.OpenStreamRead(SubjectPropStreamAnsi))
				using (StreamReader streamReader = new StreamReader(stream, Encoding.Default))
				{
					Subject = streamReader.ReadToEnd().TrimEnd('\0');
				}
			}

			using (Stream stream = cf.OpenStreamRead(PropStream))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				// The first 32 bytes are skipped before the property entries begin.
				reader.ReadBytes(32);

				// Each entry is 16 bytes: a 4-byte tag, 4 flag bytes and an 8-byte value. Tags
				// that are not matched below are ignored.
				while (reader.PeekChar() != -1)
				{
					ulong tag = reader.ReadUInt32();
					uint flags = reader.ReadUInt32();
					byte[] value = reader.ReadBytes(8);

					if (tag == 0x340D0003) // PR_STORE_SUPPORT_MASK
					{
						if ((DecodeUInt32(value) & 0x00040000) == 0x00040000) // STORE_UNICODE_OK
						{
							IsUnicode = true;
						}
					}
					else if (tag == 0x0E060040) // PR_MESSAGE_DELIVERY_TIME
					{
						MessageDeliveryTimeUtc = DecodeDateTime(value);
					}
					else if (tag == 0x00390040) // PR_CLIENT_SUBMIT_TIME
					{
						ClientSubmitTimeUtc = DecodeDateTime(value);
					}
					else if (tag == 0x30080040) // PR_LAST_MODIFICATION_TIME
					{
						LastModificationTimeUtc = DecodeDateTime(value);
					}
				}
			}
		}
	}

	private static DateTime DecodeDateTime(byte[] data)
	{
		// The 8 bytes are read little-endian as a FILETIME, that is 100-ns ticks since 1601 UTC.
		// Bytes 01 00 00 00 00 00 00 00 give one tick past that epoch.
		return DateTime.FromFileTimeUtc(data[0] | (long)data[1] << 8 | (long)data[2] << 16 | (long)data[3] << 24 | (long)data[4] << 32 | (long)data[5] << 40 | (long)data[6] << 48 | (long)data[7] << 56);
	}

	private static uint DecodeUInt32(byte[] data)
	{
		// Uses only the first 4 bytes of the value, read little-endian. Bytes 00 00 04 00 give
		// 0x00040000.
		return data[0] | (uint)data[1] << 8 | (uint)data[2] << 16 | (uint)data[3] << 24;
	}
}
