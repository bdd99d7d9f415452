/*
 * Defines a container of typed values addressed by uint index. Each type has a write and a read,
 * plus list variants, and the reader has to use the same index and type as the writer. Archives
 * can nest through WriteArchive and ReadArchive, and through lists of archives. The container is
 * disposable.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal interface IArchive : IDisposable
{
    void WriteInt(uint idx, int val);
    void WriteShort(uint idx, short val);
    void WriteDouble(uint idx, double val);
    void WriteFloat(uint idx, float val);
    void WriteString(uint idx, string str);
    /// <summary>
    /// String and WString are separate method pairs, and each has its own read counterpart below.
    /// </summary>
    void WriteWString(uint idx, string str);
    void WriteBuffer(uint idx, Stream pBuffer);
    /// <summary>
    /// This overload takes an explicit length, while the one above takes only the stream.
    /// </summary>
    void WriteBuffer(uint idx, Stream pBuffer, long length);
    void WriteBool(uint idx, bool val);
    void WriteInt64(uint idx, long val);
    /// <summary>
    /// Stores a whole archive under one index, so structures can nest.
    /// </summary>
    void WriteArchive(uint idx, IArchive archive);
    void WriteIntArray(uint idx, List<int> val);
    void WriteShortArray(uint idx, List<short> val);
    void WriteDoubleArray(uint idx, List<double> val);
    void WriteFloatArray(uint idx, List<float> val);
    void WriteStringArray(uint idx, List<string> pStrArr);
    void WriteWStringArray(uint idx, List<string> pStrArr);
    void WriteBoolArray(uint idx, List<bool> val);
    void WriteInt64Array(uint idx, List<long> val);
    void WriteArchiveArray(uint idx, List<IArchive> val);
    int ReadInt(uint idx);
    short ReadShort(uint idx);
    double ReadDouble(uint idx);
    float ReadFloat(uint idx);
    string ReadString(uint idx);
    string ReadWString(uint idx);
    /// <summary>
    /// Reads return a single Stream, however the buffer was written.
    /// </summary>
    Stream ReadBuffer(uint idx);
    bool ReadBool(uint idx);
    long ReadInt64(uint idx);
    IArchive ReadArchive(uint idx);
    List<int> ReadIntArray(uint idx);
    List<short> ReadShortArray(uint idx);
    List<double> ReadDoubleArray(uint idx);
    List<float> ReadFloatArray(uint idx);
    List<string> ReadStringArray(uint idx);
    List<string> ReadWStringArray(uint idx);
    List<bool> ReadBoolArray(uint idx);
    List<long> ReadInt64Array(uint idx);
    List<IArchive> ReadArchiveArray(uint idx);
}
