/*
 * The reads and writes the binary records of RalviRio.Common.Types (Job, JobStatus, FileGroupInfo,
 * DirectoryGroupInfo, AuditEvent) share: a leading format version byte or type tag, strings that
 * may be null (a presence flag, then the string) and DateTime values (their 64-bit binary form, kind
 * included).
 */
using System;
using System.IO;

namespace RalviRio.Common
{
    internal static class BinaryRecordExtensions
    {
        /// <summary>
        /// Reads the record's version byte and refuses any other than the expected one.
        /// </summary>
        public static void CheckVersion(this BinaryReader reader, byte expectedVersion)
        {
            byte version = reader.ReadByte();
            if (version != expectedVersion)
            {
                throw new InvalidDataException(string.Format("Unsupported record version {0} (expected {1}).", version, expectedVersion));
            }
        }

        public static void WriteNullString(this BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        public static string ReadNullString(this BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        public static void Write(this BinaryWriter writer, DateTime value)
        {
            writer.Write(value.ToBinary());
        }

        public static DateTime ReadDateTime(this BinaryReader reader)
        {
            return DateTime.FromBinary(reader.ReadInt64());
        }

        public static void WriteDateTime(this BinaryWriter writer, DateTime value)
        {
            writer.Write(value);
        }

        public static void WriteNullableString(this BinaryWriter writer, string value)
        {
            writer.WriteNullString(value);
        }

        public static string ReadNullableString(this BinaryReader reader)
        {
            return reader.ReadNullString();
        }
    }

    /// <summary>
    /// The name of a record's type written before its fields (SerializationHelper's signature), checked when read.
    /// </summary>
    internal static class BinaryTypeTag
    {
        public static void Write(BinaryWriter writer, string tag)
        {
            SerializationHelper.WriteSignature(writer, tag);
        }

        public static void Verify(BinaryReader reader, string tag)
        {
            SerializationHelper.RequireSignature(reader, tag);
        }
    }
}
