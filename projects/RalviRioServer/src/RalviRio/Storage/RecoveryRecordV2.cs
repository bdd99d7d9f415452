/*
 * Holds one archived message's metadata together with its MIME entity tree, and converts it to and
 * from a binary form. Serialize writes a fixed ASCII signature, then the entity, then each field
 * in a fixed order through the variable-length integer encoder. Dates are turned into decimal
 * numbers and flags into an int along the way. Deserialize checks the signature and reads the same
 * fields back in the same order, so the two methods must always change together.
 */
using System;
using System.Text;
using System.IO;

using RalviRio.Common;
using RalviRio.Core;

using dc = RalviRio.Storage.Primitives;

namespace RalviRio.Storage
{
  public sealed class RecoveryRecordV2 : IEquatable<RecoveryRecordV2>
  {
    #region constructors

    public RecoveryRecordV2()
    {
    }

    /// <summary>
    /// Wraps the primitive entity in a Storage.MimeEntity and hands everything to the main
    /// constructor.
    /// </summary>
    public RecoveryRecordV2(dc::MimeEntity mimeEntity, long mid, DateTime archiveDateUtc, DateTime dateUtc, string folder, string messageID, string headerHash, long size, string displaySubject, string displayFromOrTo, Flags flags)
      : this(new Storage.MimeEntity(mimeEntity), mid, archiveDateUtc, dateUtc, folder, messageID, headerHash, size, displaySubject, displayFromOrTo, flags)
    {
    }

    /// <summary>
    /// Stores each argument as given, with no checks, so a null MimeEntity only fails later when
    /// Serialize or Equals touches it.
    /// </summary>
    public RecoveryRecordV2(Storage.MimeEntity mimeEntity, long mid, DateTime archiveDateUtc, DateTime dateUtc, string folder, string messageID, string headerHash, long size, string displaySubject, string displayFromOrTo, Flags flags)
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

    #region properties

    public long Mid { get; set; }

    public MimeEntity MimeEntity { get; set; }

    // the date the message was archived (UTC)
    public DateTime ArchiveDateUtc { get; set; }

    // the message's own date field (UTC)
    public DateTime DateUtc { get; set; }

    public string Folder { get; set; }
    public string MessageID { get; set; }

    public string HeaderHash { get; set; }

    public long Size { get; set; }

    public string DisplaySubject { get; set; }
    public string DisplayFromOrTo { get; set; }

    public Flags Flags { get; set; }

    #endregion

    #region methods

    /// <summary>
    /// Field order here defines the format: signature, entity, Mid, archive date, message date,
    /// Folder, MessageID, HeaderHash, Size, DisplaySubject, DisplayFromOrTo, Flags.
    /// </summary>
    public void Serialize(BinaryWriter bw)
    {
      bw.Write(_signature);
      MimeEntity.Serialize(bw);
      VariableSignedIntegerEncoding.Encode(bw, Mid);
      // Dates go through DateTimeToDecimal before encoding, and Deserialize reverses this with
      // DecimalToDateTime.
      VariableSignedIntegerEncoding.Encode(bw, DateTimeHelper.DateTimeToDecimal(ArchiveDateUtc));
      VariableSignedIntegerEncoding.Encode(bw, DateTimeHelper.DateTimeToDecimal(DateUtc));
      VariableSignedIntegerEncoding.Encode(bw, Folder);
      VariableSignedIntegerEncoding.Encode(bw, MessageID);
      VariableSignedIntegerEncoding.Encode(bw, HeaderHash);
      VariableSignedIntegerEncoding.Encode(bw, Size);
      VariableSignedIntegerEncoding.Encode(bw, DisplaySubject);
      VariableSignedIntegerEncoding.Encode(bw, DisplayFromOrTo);
      // Flags is stored as its int value, and Deserialize reads it with DecodeAsInt and casts it
      // back to the enum.
      VariableSignedIntegerEncoding.Encode(bw, (int)Flags);
    }

    /// <summary>
    /// Reads fields strictly in the order Serialize wrote them; a reordering on either side would
    /// misread every later field.
    /// </summary>
    public static RecoveryRecordV2 Deserialize(BinaryReader reader)
    {
      // check signature
      byte[] bSignature = reader.ReadBytes(_signature.Length);
      // Any byte that differs from the signature throws IOException before any field is read.
      for (int i = 0; i < bSignature.Length; i++)
        if (bSignature[i] != _signature[i])
          throw new IOException("Invalid MessageStored signature.");
      // deserialize fields
      var mimeEntity = MimeEntity.Deserialize(reader);
      long mid = VariableSignedIntegerEncoding.Decode(reader);
      DateTime archiveDateUtc = DateTimeHelper.DecimalToDateTime(VariableSignedIntegerEncoding.Decode(reader));
      DateTime dateUtc = DateTimeHelper.DecimalToDateTime(VariableSignedIntegerEncoding.Decode(reader));
      string folder = VariableSignedIntegerEncoding.DecodeString(reader);
      string messageID = VariableSignedIntegerEncoding.DecodeString(reader);
      string headerHash = VariableSignedIntegerEncoding.DecodeString(reader);
      long size = VariableSignedIntegerEncoding.Decode(reader);
      string displaySubject = VariableSignedIntegerEncoding.DecodeString(reader);
      string displayFromOrTo = VariableSignedIntegerEncoding.DecodeString(reader);
      Flags flags = (Storage.Flags)VariableSignedIntegerEncoding.DecodeAsInt(reader);
      return new RecoveryRecordV2(mimeEntity, mid, archiveDateUtc, dateUtc, folder, messageID, headerHash, size, displaySubject, displayFromOrTo, flags);
    }

    /// <summary>
    /// Compares every field; dates are compared through DateTimeToTimestamp rather than as DateTime
    /// values, so they count as equal whenever those timestamps match.
    /// </summary>
    public bool Equals(RecoveryRecordV2 other)
    {
      if (other == null)
        return false;
      // MimeEntity is compared last and with its own Equals, so a null entity on this instance
      // throws instead of returning false.
      return Mid == other.Mid
        && DateTimeHelper.DateTimeToTimestamp(ArchiveDateUtc) == DateTimeHelper.DateTimeToTimestamp(other.ArchiveDateUtc)
        && DateTimeHelper.DateTimeToTimestamp(DateUtc) == DateTimeHelper.DateTimeToTimestamp(other.DateUtc)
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

    #region private

    /// <summary>
    /// The 13 ASCII bytes of "MessageStored", written first by Serialize and checked first by
    /// Deserialize.
    /// </summary>
    static readonly byte[] _signature = Encoding.ASCII.GetBytes("MessageStored");

    #endregion
  }
}
