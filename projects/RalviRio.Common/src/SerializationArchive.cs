// The value archive of the client's store proxy: ServerException,
// built in the common library, implements IArchiveSerializable.
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Type tags for the values an archive holds. Each scalar kind N from 1 to 10 has its array kind at
/// N + 10, so MSRC_INT32 = 1 pairs with MSRC_ARRAY_INT32 = 11 and MSRC_ARCHIVE = 10 with
/// MSRC_ARRAY_ARCHIVE = 20.
/// </summary>
internal enum MapiPropertyType
{
    NONE = 0,
    MSRC_INT32 = 1,
    MSRC_INT64 = 2,
    MSRC_SHORT = 3,
    MSRC_DOUBLE = 4,
    MSRC_FLOAT = 5,
    MSRC_STRING = 6,
    MSRC_WSTRING = 7,
    MSRC_BUFFER = 8,
    MSRC_BOOL = 9,
    MSRC_ARCHIVE = 10,
    MSRC_ARRAY_INT32 = 11,
    MSRC_ARRAY_INT64 = 12,
    MSRC_ARRAY_SHORT = 13,
    MSRC_ARRAY_DOUBLE = 14,
    MSRC_ARRAY_FLOAT = 15,
    MSRC_ARRAY_STRING = 16,
    MSRC_ARRAY_WSTRING = 17,
    MSRC_ARRAY_BUFFER = 18,
    MSRC_ARRAY_BOOL = 19,
    MSRC_ARRAY_ARCHIVE = 20
}

/// <summary>
/// Each value is addressed by a uint index that the caller chooses. A reader must ask for the same
/// index, with the read method that matches the write method used, to get the value back. The
/// creator of an archive owns it and disposes it.
/// </summary>
internal interface ISerializationArchive : IDisposable
{
    void WriteInt(uint idx, int val);
    void WriteShort(uint idx, short val);
    void WriteDouble(uint idx, double val);
    void WriteFloat(uint idx, float val);
    void WriteString(uint idx, string str);
    void WriteWString(uint idx, string str);
    void WriteBuffer(uint idx, Stream pBuffer);
    void WriteBuffer(uint idx, Stream pBuffer, long length);
    void WriteBool(uint idx, bool val);
    void WriteInt64(uint idx, long val);
    /// <summary>
    /// Archives nest through WriteArchive and WriteArchiveArray. This is how a compound value, such
    /// as a ServerException's fields, is carried as one entry.
    /// </summary>
    void WriteArchive(uint idx, ISerializationArchive archive);

    void WriteIntArray(uint idx, List<int> val);
    void WriteShortArray(uint idx, List<short> val);
    void WriteDoubleArray(uint idx, List<double> val);
    void WriteFloatArray(uint idx, List<float> val);
    void WriteStringArray(uint idx, List<string> pStrArr);
    void WriteWStringArray(uint idx, List<string> pStrArr);
    void WriteBoolArray(uint idx, List<bool> val);
    void WriteInt64Array(uint idx, List<long> val);
    void WriteArchiveArray(uint idx, List<ISerializationArchive> val);

    int ReadInt(uint idx);
    short ReadShort(uint idx);
    double ReadDouble(uint idx);
    float ReadFloat(uint idx);
    string ReadString(uint idx);
    string ReadWString(uint idx);
    Stream ReadBuffer(uint idx);
    bool ReadBool(uint idx);
    long ReadInt64(uint idx);
    ISerializationArchive ReadArchive(uint idx);

    List<int> ReadIntArray(uint idx);
    List<short> ReadShortArray(uint idx);
    List<double> ReadDoubleArray(uint idx);
    List<float> ReadFloatArray(uint idx);
    List<string> ReadStringArray(uint idx);
    List<string> ReadWStringArray(uint idx);
    List<bool> ReadBoolArray(uint idx);
    List<long> ReadInt64Array(uint idx);
    List<ISerializationArchive> ReadArchiveArray(uint idx);
}

/// <summary>
/// Round-trips a type through an archive. Deserialize must read the same indexes and value types
/// that Serialize wrote.
/// </summary>
internal interface IArchiveSerializable
{
    void Serialize(ISerializationArchive dest);
    void Deserialize(ISerializationArchive source);
}
