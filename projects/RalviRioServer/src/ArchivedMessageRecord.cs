/*
 * Holds the data needed to recover one archived message and converts it to and from a binary
 * stream. Serialize writes a five-byte ASCII signature, then the nested MIME entity tree, then the
 * scalar fields in a fixed order. Deserialize checks the signature and reads the same fields in
 * the same order, so the two methods must change together. Equality compares every field, with
 * dates compared through DateTimeSerializer.Serialize and the entity tree through
 * MimeEntityRecord.Equals.
 */
using System;
using System.IO;
using System.Text;

/// <summary>
/// Recovery information of an archived message.
/// </summary>
internal sealed class ArchivedMessageRecord : IEquatable<ArchivedMessageRecord>
{
	#region Member variables

	/// <summary>
	/// Written at the start of every serialized record so that Deserialize can reject a stream that
	/// does not begin with these bytes.
	/// </summary>
	private static readonly byte[] Signature = Encoding.ASCII.GetBytes("MSRR1");

	#endregion

	#region Constructors

	/// <summary>
	/// Leaves every property at its default, so MimeEntity is null until set; Serialize and Equals
	/// both dereference it.
	/// </summary>
	public ArchivedMessageRecord()
	{
	}

	/// <summary>
	/// Converts the entity to a MimeEntityRecord first, and that conversion throws
	/// ArgumentException when the header location is missing or a hash has the wrong length.
	/// </summary>
	public ArchivedMessageRecord(EmailValidator mimeEntity, long mid, DateTime archiveDateUtc, DateTime dateUtc, string folder, string messageID, string headerHash, long size, string displaySubject, string displayFromOrTo, MessageFlags flags)
		: this(new MimeEntityRecord(mimeEntity), mid, archiveDateUtc, dateUtc, folder, messageID, headerHash, size, displaySubject, displayFromOrTo, flags)
	{
	}

	public ArchivedMessageRecord(MimeEntityRecord mimeEntity, long mid, DateTime archiveDateUtc, DateTime dateUtc, string folder, string messageID, string headerHash, long size, string displaySubject, string displayFromOrTo, MessageFlags flags)
	{
		MimeEntity = mimeEntity;
		Mid = mid;
		ArchiveDateUtc = archiveDateUtc;
		DateUtc = dateUtc;
		Folder = folder;
		MessageID = messageID;
		HeaderHash = headerHash;
		Size = size;
		DisplaySubject = displaySubject;
		DisplayFromOrTo = displayFromOrTo;
		Flags = flags;
	}

	#endregion

	#region Properties

	public long Mid { get; set; }

	public MimeEntityRecord MimeEntity { get; set; }

	public DateTime ArchiveDateUtc { get; set; }

	public DateTime DateUtc { get; set; }

	public string Folder { get; set; }

	public string MessageID { get; set; }

	public string HeaderHash { get; set; }

	public long Size { get; set; }

	public string DisplaySubject { get; set; }

	public string DisplayFromOrTo { get; set; }

	public MessageFlags Flags { get; set; }

	#endregion

	#region Serialization

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(Signature);
		// The entity tree comes before the scalar fields, and Deserialize reads it at the same
		// position.
		MimeEntity.Serialize(writer);
		SerializationHelper.WriteVInt64(writer, Mid);
		// Dates are stored as 64-bit values from ToBinaryUtc and restored with FromBinaryUtc.
		SerializationHelper.WriteVInt64(writer, DateTimeSerializer.ToBinaryUtc(ArchiveDateUtc));
		SerializationHelper.WriteVInt64(writer, DateTimeSerializer.ToBinaryUtc(DateUtc));
		SerializationHelper.WriteString(writer, Folder);
		SerializationHelper.WriteString(writer, MessageID);
		SerializationHelper.WriteString(writer, HeaderHash);
		SerializationHelper.WriteVInt64(writer, Size);
		SerializationHelper.WriteString(writer, DisplaySubject);
		SerializationHelper.WriteString(writer, DisplayFromOrTo);
		// The flags are stored as their int value, and Deserialize casts that int back to
		// MessageFlags.
		SerializationHelper.WriteVInt32(writer, (int)Flags);
	}

	public static ArchivedMessageRecord Deserialize(BinaryReader reader)
	{
		// Each byte read is compared with the signature, and a mismatch throws IOException before
		// any other field is consumed.
		byte[] signature = reader.ReadBytes(Signature.Length);
		for (int i = 0; i < signature.Length; i++)
		{
			if (signature[i] != Signature[i])
			{
				throw new IOException("Unexpected recovery record format.");
			}
		}
		var mimeEntity = MimeEntityRecord.Deserialize(reader);
		long mid = SerializationHelper.ReadVInt64(reader);
		DateTime archiveDateUtc = DateTimeSerializer.FromBinaryUtc(SerializationHelper.ReadVInt64(reader));
		DateTime dateUtc = DateTimeSerializer.FromBinaryUtc(SerializationHelper.ReadVInt64(reader));
		string folder = SerializationHelper.ReadString(reader);
		string messageID = SerializationHelper.ReadString(reader);
		string headerHash = SerializationHelper.ReadString(reader);
		long size = SerializationHelper.ReadVInt64(reader);
		string displaySubject = SerializationHelper.ReadString(reader);
		string displayFromOrTo = SerializationHelper.ReadString(reader);
		var flags = (MessageFlags)SerializationHelper.ReadVInt32(reader);
		return new ArchivedMessageRecord(mimeEntity, mid, archiveDateUtc, dateUtc, folder, messageID, headerHash, size, displaySubject, displayFromOrTo, flags);
	}

	#endregion

	#region IEquatable implementation

	public bool Equals(ArchivedMessageRecord other)
	{
		if (other == null)
		{
			return false;
		}
		// Dates are compared by their serialized form rather than by DateTime equality.
		// MimeEntity.Equals is called on this instance's entity, so it must not be null.
		return Mid == other.Mid
			&& DateTimeSerializer.Serialize(ArchiveDateUtc) == DateTimeSerializer.Serialize(other.ArchiveDateUtc)
			&& DateTimeSerializer.Serialize(DateUtc) == DateTimeSerializer.Serialize(other.DateUtc)
			&& Folder == other.Folder
			&& MessageID == other.MessageID
			&& HeaderHash == other.HeaderHash
			&& Flags == other.Flags
			&& Size == other.Size
			&& DisplaySubject == other.DisplaySubject
			&& DisplayFromOrTo == other.DisplayFromOrTo
			&& MimeEntity.Equals(other.MimeEntity);
	}

	#endregion
}
