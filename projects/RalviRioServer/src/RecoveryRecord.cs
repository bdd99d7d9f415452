using System;
using System.IO;
using System.Text;

/// <summary>
/// Recovery record of a message in a file group's content containers (the format before the recovery record store,
/// which writes <see cref="ArchivedMessageRecord"/>): the message's MIME entity tree with its date, folder, Message-ID,
/// header hash and read/sent flags. The Firebird upgrade writes one per message; recovery scans the containers for them.
/// Layout: the signature "MSRR0", the MIME entity record, then the fields below in order.
/// </summary>
internal sealed class RecoveryRecord
{
	private static readonly byte[] Signature = Encoding.ASCII.GetBytes("MSRR0");

	public RecoveryRecord(MimeEntityRecord mimeEntity, DateTime dateUtc, string folder, string messageID, string headerHash, bool isRead, bool isSent, bool mimeEntityHashesReliable)
	{
		MimeEntity = mimeEntity;
		DateUtc = dateUtc;
		Folder = folder;
		MessageID = messageID;
		HeaderHash = headerHash;
		IsRead = isRead;
		IsSent = isSent;
		MimeEntityHashesReliable = mimeEntityHashesReliable;
	}

	public MimeEntityRecord MimeEntity { get; }
	public DateTime DateUtc { get; }
	public string Folder { get; }
	public string MessageID { get; }
	public string HeaderHash { get; }
	public bool IsRead { get; }
	public bool IsSent { get; }
	public bool MimeEntityHashesReliable { get; }

	/// <summary>Records of this format were written before header hashes could come from MAPI properties.</summary>
	public bool HeaderHashMapi => false;

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(Signature);
		MimeEntity.Serialize(writer);
		SerializationHelper.WriteVInt64(writer, DateTimeSerializer.ToBinaryUtc(DateUtc));
		SerializationHelper.WriteString(writer, Folder);
		SerializationHelper.WriteString(writer, MessageID);
		SerializationHelper.WriteString(writer, HeaderHash);
		writer.Write(IsRead);
		writer.Write(IsSent);
		writer.Write(MimeEntityHashesReliable);
	}

	public static RecoveryRecord Deserialize(BinaryReader reader)
	{
		byte[] signature = reader.ReadBytes(Signature.Length);
		for (int i = 0; i < Signature.Length; i++)
		{
			if (signature.Length != Signature.Length || signature[i] != Signature[i])
			{
				throw new IOException("Unexpected recovery record format.");
			}
		}
		var mimeEntity = MimeEntityRecord.Deserialize(reader);
		DateTime dateUtc = DateTimeSerializer.FromBinaryUtc(SerializationHelper.ReadVInt64(reader));
		string folder = SerializationHelper.ReadString(reader);
		string messageID = SerializationHelper.ReadString(reader);
		string headerHash = SerializationHelper.ReadString(reader);
		bool isRead = reader.ReadBoolean();
		bool isSent = reader.ReadBoolean();
		bool reliable = reader.ReadBoolean();
		return new RecoveryRecord(mimeEntity, dateUtc, folder, messageID, headerHash, isRead, isSent, reliable);
	}
}
