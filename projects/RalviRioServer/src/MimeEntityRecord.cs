/*
 * Records where a MIME entity's header and content are stored, as container and entry numbers with
 * 20-byte hashes, and does the same recursively for its child entities. A record is built from an
 * EmailValidator with validation, built from explicit values, or read back by Deserialize. The
 * content fields are present or absent as a group: a boolean in the stream marks which, and
 * ContentContainer.HasValue decides it when writing. Children are written as a count followed by
 * each child depth first, and null and empty arrays are both written as zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Describes where the header and content of a MIME entity and its children are stored.
/// </summary>
internal sealed class MimeEntityRecord : IEquatable<MimeEntityRecord>
{
	#region Constructors

	/// <summary>
	/// Lets Deserialize create an empty record and fill it through the private setters.
	/// </summary>
	internal MimeEntityRecord()
	{
	}

	public MimeEntityRecord(long headerContainer, int headerEntry, byte[] headerHash, long? contentContainer, int? contentEntry, byte[] contentHash, bool? contentIsDecoded, MimeEntityRecord[] childEntities)
	{
		HeaderContainer = headerContainer;
		HeaderEntry = headerEntry;
		HeaderHash = headerHash;
		ContentContainer = contentContainer;
		ContentEntry = contentEntry;
		ContentHash = contentHash;
		ContentIsDecoded = contentIsDecoded;
		ChildEntities = childEntities;
	}

	public MimeEntityRecord(EmailValidator mimeEntity)
	{
		if (!mimeEntity.HeaderContainer.HasValue)
		{
			throw new ArgumentException("HeaderContainer property must not be null.", "mimeEntity");
		}
		if (!mimeEntity.HeaderEntry.HasValue)
		{
			throw new ArgumentException("HeaderEntry property must not be null.", "mimeEntity");
		}
		HeaderContainer = mimeEntity.HeaderContainer.Value;
		HeaderEntry = mimeEntity.HeaderEntry.Value;
		HeaderHash = ByteArrayUtility.FromString(mimeEntity.HeaderHash);
		// A null hash passes this check, but a hash that is present must be exactly 20 bytes,
		// because Deserialize always reads 20 bytes back.
		if (HeaderHash != null && HeaderHash.Length != 20)
		{
			throw new ArgumentException("Length of HeaderHash invalid.", "mimeEntity");
		}
		ContentContainer = mimeEntity.ContentContainer;
		ContentEntry = mimeEntity.ContentEntry;
		ContentHash = ByteArrayUtility.FromString(mimeEntity.ContentHash);
		if (ContentHash != null && ContentHash.Length != 20)
		{
			throw new ArgumentException("Length of ContentHash invalid.", "mimeEntity");
		}
		// ContentIsDecoded is kept only when content exists, matching Serialize, which reads
		// ContentIsDecoded.Value under the same condition.
		if (ContentContainer.HasValue)
		{
			ContentIsDecoded = mimeEntity.ContentIsDecoded;
		}
		else
		{
			ContentIsDecoded = null;
		}
		// An empty child list is stored as null, the same value Deserialize produces for a zero
		// count, so a round trip compares equal.
		if (mimeEntity.ChildEntities != null && mimeEntity.ChildEntities.Count > 0)
		{
			ChildEntities = new MimeEntityRecord[mimeEntity.ChildEntities.Count];
			for (int i = 0; i < mimeEntity.ChildEntities.Count; i++)
			{
				ChildEntities[i] = new MimeEntityRecord(mimeEntity.ChildEntities[i]);
			}
		}
		else
		{
			ChildEntities = null;
		}
	}

	#endregion

	#region Properties

	public long HeaderContainer { get; private set; }

	public int HeaderEntry { get; private set; }

	public byte[] HeaderHash { get; private set; }

	public long? ContentContainer { get; private set; }

	public int? ContentEntry { get; private set; }

	public byte[] ContentHash { get; private set; }

	public bool? ContentIsDecoded { get; private set; }

	public MimeEntityRecord[] ChildEntities { get; private set; }

	#endregion

	#region Serialization

	public void Serialize(BinaryWriter writer)
	{
		SerializationHelper.WriteVInt64(writer, HeaderContainer);
		SerializationHelper.WriteVInt32(writer, HeaderEntry);
		// The raw bytes are written with no length prefix, so HeaderHash must be non-null and 20
		// bytes long to match the fixed read in Deserialize.
		writer.Write(HeaderHash);
		// This flag tells Deserialize whether the four content fields follow.
		writer.Write(ContentContainer.HasValue);
		if (ContentContainer.HasValue)
		{
			SerializationHelper.WriteVInt64(writer, ContentContainer.Value);
			SerializationHelper.WriteVInt32(writer, ContentEntry.Value);
			writer.Write(ContentHash);
			writer.Write(ContentIsDecoded.Value);
		}
		// For example, a null array and a zero-length array both write a count of 0, and no child
		// data follows.
		if (ChildEntities != null && ChildEntities.Length != 0)
		{
			SerializationHelper.WriteVInt32(writer, ChildEntities.Length);
			for (int i = 0; i < ChildEntities.Length; i++)
			{
				ChildEntities[i].Serialize(writer);
			}
		}
		else
		{
			SerializationHelper.WriteVInt32(writer, 0);
		}
	}

	public static MimeEntityRecord Deserialize(BinaryReader reader)
	{
		var record = new MimeEntityRecord();
		record.HeaderContainer = SerializationHelper.ReadVInt64(reader);
		record.HeaderEntry = SerializationHelper.ReadVInt32(reader);
		record.HeaderHash = reader.ReadBytes(20);
		if (reader.ReadBoolean())
		{
			record.ContentContainer = SerializationHelper.ReadVInt64(reader);
			record.ContentEntry = SerializationHelper.ReadVInt32(reader);
			record.ContentHash = reader.ReadBytes(20);
			record.ContentIsDecoded = reader.ReadBoolean();
		}
		// Each child is read by a recursive call, in the same depth-first order Serialize wrote
		// them. A count of 0 leaves ChildEntities null.
		int childCount = SerializationHelper.ReadVInt32(reader);
		if (childCount != 0)
		{
			record.ChildEntities = new MimeEntityRecord[childCount];
			for (int i = 0; i < childCount; i++)
			{
				record.ChildEntities[i] = Deserialize(reader);
			}
		}
		return record;
	}

	#endregion

	#region IEquatable implementation

	public bool Equals(MimeEntityRecord other)
	{
		if (other == null)
		{
			return false;
		}
		// The nullable fields treat two nulls as equal. Child arrays are compared element by
		// element, and each pair of children is compared with this same method, recursing through
		// the tree.
		return HeaderContainer == other.HeaderContainer
			&& HeaderEntry == other.HeaderEntry
			&& SequenceEqualOrNull(HeaderHash, other.HeaderHash)
			&& ContentContainer == other.ContentContainer
			&& ContentEntry == other.ContentEntry
			&& SequenceEqualOrNull(ContentHash, other.ContentHash)
			&& ContentIsDecoded == other.ContentIsDecoded
			&& SequenceEqualOrNull(ChildEntities, other.ChildEntities);
	}

	/// <summary>
	/// Two nulls are equal and a single null is unequal. For example, null compared with an empty
	/// array gives false, which is why the constructors normalize an empty child list to null.
	/// </summary>
	private bool SequenceEqualOrNull<T>(IEnumerable<T> mine, IEnumerable<T> other)
	{
		if (mine == null && other == null)
		{
			return true;
		}
		if (mine == null || other == null)
		{
			return false;
		}
		return mine.SequenceEqual(other);
	}

	#endregion
}
