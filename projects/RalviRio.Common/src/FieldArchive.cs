using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

/// <summary>
/// Holds a number of indexed values and can serialize them to a stream
/// for sending to the remote service.
/// NOT THREAD-SAFE
/// </summary>
internal class FieldArchive : ISerializationArchive, IDisposable
{
    #region Private data

    private const int SIZEOF_WCHAR_BYTE = 2;	// on Windows, character size is 2 bytes

    class ArchiveField : IDisposable
    {
        public MapiPropertyType typeID;
        public uint index;
        public uint length;	// length field, in bytes
        public RalviRio.Core.MSMemoryStream data;

        public void Dispose()
        {
            if (data != null)
            {
                data.Dispose();
                data = null;
            }
        }
    }

    /// <summary> maps an index to a data member </summary>
    private Dictionary<uint, ArchiveField> _fields = new Dictionary<uint, ArchiveField>();

    #endregion
    #region Lifetime

    /// <summary> contructs an empty archive (with no buffer allocated) </summary>
    public FieldArchive()
    {
    }

    /// <summary> constructs an archive from source buffer </summary>
    public FieldArchive(byte[] buffer)
    {
        FromBuffer(buffer);
    }

    /// <summary> constructs an archive from stream </summary>    
    public FieldArchive(Stream stream)
    {
        FromStream(stream);
    }

    #endregion
    #region CArchive pendant methods

    /// <summary>
    /// writes a signed integer to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteInt(uint idx, int val)
    {
        ArchiveField data = new ArchiveField();
        data.typeID = ( MapiPropertyType.MSRC_INT32 );
        data.index = idx;
        data.length = 4;
        data.data = new RalviRio.Core.MSMemoryStream(BitConverter.GetBytes(val));
        AssignField(idx, data);
    }

    /// <summary>
    /// writes a signed short to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteShort(uint idx, short val)
    {
        ArchiveField data = new ArchiveField();
        data.typeID = (MapiPropertyType.MSRC_SHORT);
        data.index = idx;
        data.length = 2;
        data.data = new RalviRio.Core.MSMemoryStream(BitConverter.GetBytes(val));
        AssignField(idx, data);
    }

    /// <summary>
    /// writes a double to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteDouble(uint idx, double val)
    {
        ArchiveField data = new ArchiveField();
        data.typeID = (MapiPropertyType.MSRC_DOUBLE);
        data.index = idx;
        data.length = 8;
        data.data = new RalviRio.Core.MSMemoryStream(BitConverter.GetBytes(val));
        AssignField(idx, data);
    }

    /// <summary>
    /// writes a single precision floating point type to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteFloat(uint idx, float val)
    {
        ArchiveField data = new ArchiveField();
        data.typeID = (MapiPropertyType.MSRC_FLOAT);
        data.index = idx;
        data.length = 4;
        data.data = new RalviRio.Core.MSMemoryStream(BitConverter.GetBytes(val));
        AssignField(idx, data);
    }

    /// <summary>
    /// writes a string to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="str">the value to store</param>
    public virtual void WriteString(uint idx, string str)
    {
        ArchiveField data = new ArchiveField();
        data.typeID = (MapiPropertyType.MSRC_STRING);
        data.index = idx;
        int count = Encoding.Default.GetByteCount( str );
        data.length = Convert.ToUInt32( count ); // this is the length of the string in bytes

        data.data = new RalviRio.Core.MSMemoryStream( count );
        byte[] raw = Encoding.Default.GetBytes( str );
        data.data.Write(raw, 0, raw.Length);

        AssignField(idx, data);
    }

    /// <summary>
    /// writes a wide string to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="str">the value to store</param>
    public virtual void WriteWString(uint idx, string str)
    {
        ArchiveField data = new ArchiveField();
        data.typeID = (MapiPropertyType.MSRC_WSTRING);
        data.index = idx;
        data.length = Convert.ToUInt32( str.Length ) * SIZEOF_WCHAR_BYTE; // this is the length of the string in bytes

        int count = Encoding.Unicode.GetByteCount( str );
        byte[] raw = Encoding.Unicode.GetBytes( str );

        data.data = new RalviRio.Core.MSMemoryStream( count );
        data.data.Write(raw, 0, raw.Length);
        AssignField(idx, data);
    }

    /// <summary>
    /// writes a memory buffer to the store
    /// IMPORTANT: the entire stream gets loaded into memory.
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="pBuffer">the value to store</param>
    public virtual void WriteBuffer(uint idx, Stream pBuffer)
    {
        ArchiveField data = new ArchiveField();

        data.typeID = (MapiPropertyType.MSRC_BUFFER);
        data.index = idx;
        data.length = Convert.ToUInt32( pBuffer.Length );

        RalviRio.Core.MSMemoryStream mem = new RalviRio.Core.MSMemoryStream( pBuffer.Length );
        pBuffer.Seek(0, SeekOrigin.Begin);
        StreamCopier.Copy( pBuffer, mem, data.length );
        mem.Seek(0, SeekOrigin.Begin);
        data.data = mem;

        AssignField(idx, data);
    }

    public virtual void WriteBuffer(uint idx, Stream buffer, long length)
    {
        RalviRio.Core.MSMemoryStream memory = new RalviRio.Core.MSMemoryStream( length );
        StreamCopier.Copy( buffer, memory, length );
        memory.Seek(0, SeekOrigin.Begin);
        this.WriteBuffer(idx, memory);
    }

    /// <summary>
    /// writes a bool to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteBool(uint idx, bool val)
    {
        ArchiveField data = new ArchiveField();
        data.typeID = (MapiPropertyType.MSRC_BOOL);
        data.index = idx;
        data.length = 1;
        data.data = new RalviRio.Core.MSMemoryStream(BitConverter.GetBytes(val));
        AssignField(idx, data);
    }

    /// <summary>
    /// writes a signed 64-bit value to the archive.
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value</param>
    public virtual void WriteInt64(uint idx, long val)
    {
        ArchiveField data = new ArchiveField();
        data.typeID = (MapiPropertyType.MSRC_INT64);
        data.index = idx;
        data.length = 8;
        data.data = new RalviRio.Core.MSMemoryStream(BitConverter.GetBytes(val));
        AssignField(idx, data);
    }



    /// <summary>
    /// reads a signed integer from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual int ReadInt(uint idx)
    {
        int res;
        if (_fields.ContainsKey(idx))
        {
            res = BitConverter.ToInt32(_fields[idx].data.ToArray(), 0);
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a signed short from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual short ReadShort(uint idx)
    {
        short res;
        if (_fields.ContainsKey(idx))
        {
            res = BitConverter.ToInt16(_fields[idx].data.ToArray(), 0);
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a double from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual double ReadDouble(uint idx)
    {
        double res;
        if (_fields.ContainsKey(idx))
        {
            res = BitConverter.ToDouble(_fields[idx].data.ToArray(), 0);
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a single-precision floating point type
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual float ReadFloat(uint idx)
    {
        float res;
        if (_fields.ContainsKey(idx))
        {
            res = BitConverter.ToSingle(_fields[idx].data.ToArray(), 0);
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a string from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual string ReadString(uint idx)
    {
        string res;
        if (_fields.ContainsKey(idx))
        {
            res = Encoding.Default.GetString( _fields[idx].data.ToArray(), 0, Convert.ToInt32( _fields[idx].length ) );
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a 16-bit string from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual string ReadWString(uint idx)
    {
        string res;
        if (_fields.ContainsKey(idx))
        {
            res = Encoding.Unicode.GetString( _fields[ idx ].data.ToArray(), 0, Convert.ToInt32( _fields[idx].length ) );
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a memory buffer from the store
    /// CAUTION: creates a new memory block
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual Stream ReadBuffer(uint idx)
    {
        RalviRio.Core.MSMemoryStream res = null;
        if (_fields.ContainsKey(idx))
        {
            res = new RalviRio.Core.MSMemoryStream( (long)_fields[ idx ].length );
			_fields[ idx ].data.Seek( 0, SeekOrigin.Begin );
			StreamCopier.Copy( _fields[ idx ].data, res, _fields[ idx ].length );
            res.Seek(0, SeekOrigin.Begin);
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a bool from the store
    /// </summary>
    /// <param name="idx">the index to read</param>
    /// <returns></returns>
    public virtual bool ReadBool(uint idx)
    {
        bool res;
        if (_fields.ContainsKey(idx))
        {
            res = BitConverter.ToBoolean(_fields[idx].data.ToArray(), 0);
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// Reads a 64-bit value from the archive.
    /// </summary>
    /// <param name="idx">the index of the value to read.</param>
    public virtual long ReadInt64(uint idx)
    {
        long res;
        if (_fields.ContainsKey(idx))
        {
            res = BitConverter.ToInt64(_fields[idx].data.ToArray(), 0);
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// stores an integer array to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteIntArray(uint idx, List<int> val)
    {
        FieldArchive pTmpArchive = new FieldArchive();
        try
        {
            pTmpArchive.WriteInt64(0, val.Count);

            uint arrayIndex = 1;
            foreach (int item in val)
            {
                pTmpArchive.WriteInt(arrayIndex, item);
                arrayIndex++;
            }
            WriteArchiveInternal(idx, pTmpArchive, MapiPropertyType.MSRC_ARRAY_INT32);
        }
        finally
        {
            pTmpArchive.Dispose();
        }
    }

    /// <summary>
    /// stores a short array to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteShortArray(uint idx, List<short> val)
    {
        FieldArchive pTmpArchive = new FieldArchive();
        try
        {
            pTmpArchive.WriteInt64(0, val.Count);

            uint arrayIndex = 1;
            foreach (short item in val)
            {
                pTmpArchive.WriteShort(arrayIndex, item);
                arrayIndex++;
            }
            WriteArchiveInternal(idx, pTmpArchive, MapiPropertyType.MSRC_ARRAY_SHORT);
        }
        finally
        {
            pTmpArchive.Dispose();
        }
    }

    /// <summary>
    /// stores a double array to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteDoubleArray(uint idx, List<double> val)
    {
        FieldArchive pTmpArchive = new FieldArchive();
        try
        {
            pTmpArchive.WriteInt64(0, val.Count);

            uint arrayIndex = 1;
            foreach (double item in val)
            {
                pTmpArchive.WriteDouble(arrayIndex, item);
                arrayIndex++;
            }
            WriteArchiveInternal(idx, pTmpArchive, MapiPropertyType.MSRC_ARRAY_DOUBLE);
        }
        finally
        {
            pTmpArchive.Dispose();
        }
    }

    /// <summary>
    /// stores a float array to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteFloatArray(uint idx, List<float> val)
    {
        FieldArchive pTmpArchive = new FieldArchive();
        try
        {
            pTmpArchive.WriteInt64(0, val.Count);

            uint arrayIndex = 1;
            foreach (float item in val)
            {
                pTmpArchive.WriteFloat(arrayIndex, item);
                arrayIndex++;
            }
            WriteArchiveInternal(idx, pTmpArchive, MapiPropertyType.MSRC_ARRAY_FLOAT);
        }
        finally
        {
            pTmpArchive.Dispose();
        }
    }

    /// <summary>
    /// stores a string array to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="pStrArr">the value to store</param>
    public virtual void WriteStringArray(uint idx, List<string> pStrArr)
    {
        FieldArchive pTmpArchive = new FieldArchive();
        try
        {
            pTmpArchive.WriteInt64(0, pStrArr.Count);

            uint arrayIndex = 1;
            foreach (string str in pStrArr)
            {
                pTmpArchive.WriteString(arrayIndex, str);
                arrayIndex++;
            }
            WriteArchiveInternal(idx, pTmpArchive, MapiPropertyType.MSRC_ARRAY_STRING);
        }
        finally
        {
            pTmpArchive.Dispose();
        }
    }

    /// <summary>
    /// stores a wide string array to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="pStrArr">the value to store</param>
    public virtual void WriteWStringArray(uint idx, List<string> pStrArr)
    {
        FieldArchive pTmpArchive = new FieldArchive();
        try
        {
            pTmpArchive.WriteInt64(0, pStrArr.Count);

            uint arrayIndex = 1;
            foreach (string str in pStrArr)
            {
                pTmpArchive.WriteWString(arrayIndex, str);
                arrayIndex++;
            }
            WriteArchiveInternal(idx, pTmpArchive, MapiPropertyType.MSRC_ARRAY_WSTRING);
        }
        finally
        {
            pTmpArchive.Dispose();
        }
    }

    /// <summary>
    /// stores a bool array to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteBoolArray(uint idx, List<bool> val)
    {
        FieldArchive pTmpArchive = new FieldArchive();
        try
        {
            pTmpArchive.WriteInt64(0, val.Count);

            uint arrayIndex = 1;
            foreach (bool item in val)
            {
                pTmpArchive.WriteBool(arrayIndex, item);
                arrayIndex++;
            }
            WriteArchiveInternal(idx, pTmpArchive, MapiPropertyType.MSRC_ARRAY_BOOL);
        }
        finally
        {
            pTmpArchive.Dispose();
        }
    }

    /// <summary>
    /// stores a 64-bit value array to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="val">the value to store</param>
    public virtual void WriteInt64Array(uint idx, List<long> val)
    {
        FieldArchive pTmpArchive = new FieldArchive();
        try
        {
            pTmpArchive.WriteInt64(0, val.Count);

            uint arrayIndex = 1;
            foreach (long item in val)
            {
                pTmpArchive.WriteInt64(arrayIndex, item);
                arrayIndex++;
            }
            WriteArchiveInternal(idx, pTmpArchive, MapiPropertyType.MSRC_ARRAY_INT64);
        }
        finally
        {
            pTmpArchive.Dispose();
        }
    }

    /// <summary>
    /// reads a int array from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual List<int> ReadIntArray(uint idx)
    {
        List<int> res = new List<int>();
        if (_fields.ContainsKey(idx))
        {
            FieldArchive tmp = new FieldArchive(_fields[idx].data);
            try
            {
                uint numItems = Convert.ToUInt32(tmp.ReadInt64(0));
                for (uint i = 0; i < numItems; i++)
                {
                    res.Add(tmp.ReadInt(i + 1));
                }
            }
            finally
            {
                tmp.Dispose();
            }
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a short array from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual List<short> ReadShortArray(uint idx)
    {
        List<short> res = new List<short>();
        if (_fields.ContainsKey(idx))
        {
            FieldArchive tmp = new FieldArchive(_fields[idx].data);
            try
            {
                uint numItems = Convert.ToUInt32(tmp.ReadInt64(0));
                for (uint i = 0; i < numItems; i++)
                {
                    res.Add(tmp.ReadShort(i + 1));
                }
            }
            finally
            {
                tmp.Dispose();
            }
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a double array from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual List<double> ReadDoubleArray(uint idx)
    {
        List<double> res = new List<double>();
        if (_fields.ContainsKey(idx))
        {
            FieldArchive tmp = new FieldArchive(_fields[idx].data);
            try
            {
                uint numItems = Convert.ToUInt32(tmp.ReadInt64(0));
                for (uint i = 0; i < numItems; i++)
                {
                    res.Add(tmp.ReadDouble(i + 1));
                }
            }
            finally
            {
                tmp.Dispose();
            }
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a float array from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual List<float> ReadFloatArray(uint idx)
    {
        List<float> res = new List<float>();
        if (_fields.ContainsKey(idx))
        {
            FieldArchive tmp = new FieldArchive(_fields[idx].data);
            try
            {
                uint numItems = Convert.ToUInt32(tmp.ReadInt64(0));
                for (uint i = 0; i < numItems; i++)
                {
                    res.Add(tmp.ReadFloat(i + 1));
                }
            }
            finally
            {
                tmp.Dispose();
            }
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a string array from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual List<string> ReadStringArray(uint idx)
    {
        List<string> res = new List<string>();
        if (_fields.ContainsKey(idx))
        {
            FieldArchive tmp = new FieldArchive(_fields[idx].data);
            try
            {
                uint numItems = Convert.ToUInt32(tmp.ReadInt64(0));
                for (uint i = 0; i < numItems; i++)
                {
                    res.Add(tmp.ReadString(i + 1));
                }
            }
            finally
            {
                tmp.Dispose();
            }
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a wide string array from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual List<string> ReadWStringArray(uint idx)
    {
        List<string> res = new List<string>();
        if (_fields.ContainsKey(idx))
        {
            FieldArchive tmp = new FieldArchive(_fields[idx].data);
            try
            {
                uint numItems = Convert.ToUInt32(tmp.ReadInt64(0));
                for (uint i = 0; i < numItems; i++)
                {
                    res.Add(tmp.ReadWString(i + 1));
                }
            }
            finally
            {
                tmp.Dispose();
            }
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// reads a bool array from the store
    /// </summary>
    /// <param name="idx">the index of the value to be read</param>
    public virtual List<bool> ReadBoolArray(uint idx)
    {
        List<bool> res = new List<bool>();
        if (_fields.ContainsKey(idx))
        {
            FieldArchive tmp = new FieldArchive(_fields[idx].data);
            try
            {
                uint numItems = Convert.ToUInt32(tmp.ReadInt64(0));
                for (uint i = 0; i < numItems; i++)
                {
                    res.Add(tmp.ReadBool(i + 1));
                }
            }
            finally
            {
                tmp.Dispose();
            }
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// Reads an 64-bit integer array from the archive.
    /// </summary>
    /// <param name="idx">the index of the value to read.</param>
    public virtual List<long> ReadInt64Array(uint idx)
    {
        List<long> res = new List<long>();
        if (_fields.ContainsKey(idx))
        {
            FieldArchive tmp = new FieldArchive(_fields[idx].data);
            try
            {
                uint numItems = Convert.ToUInt32(tmp.ReadInt64(0));
                for (uint i = 0; i < numItems; i++)
                {
                    res.Add(tmp.ReadInt64(i + 1));
                }
            }
            finally
            {
                tmp.Dispose();
            }
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }


    /// <summary>
    /// Writes an archive to the data container.
    /// </summary>
    /// <param name="idx">the index of the object.</param>
    /// <param name="archive">the archive to be written.</param>
    public virtual void WriteArchive(uint idx, ISerializationArchive archive)
    {
        WriteArchiveInternal(idx, archive, MapiPropertyType.MSRC_ARCHIVE);
    }

    /// <summary>
    /// Reads an archive from the data container.
    /// </summary>
    /// <param name="idx">the index of the object.</param>
    public virtual ISerializationArchive ReadArchive(uint idx)
    {
        ISerializationArchive res = null;
        if (_fields.ContainsKey(idx))
        {
            res = new FieldArchive(_fields[idx].data);
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }

    /// <summary>
    /// Writes an array of archives to the data container.
    /// </summary>
    /// <param name="idx">the index of the object.</param>
    /// <param name="val">the archives to be written.</param>
    public virtual void WriteArchiveArray(uint idx, List<ISerializationArchive> val)
    {
        FieldArchive tmpArchive = new FieldArchive();
        try
        {
            tmpArchive.WriteInt64(0, val.Count);

            uint arrayIndex = 1;
            foreach (ISerializationArchive item in val)
            {
                tmpArchive.WriteArchive(arrayIndex, item);
                arrayIndex++;
            }

            WriteArchiveInternal(idx, tmpArchive, MapiPropertyType.MSRC_ARRAY_ARCHIVE);
        }
        finally
        {
            tmpArchive.Dispose();
        }
    }

    /// <summary>
    /// Reads an archive array from the data container.
    /// </summary>
    /// <param name="idx">the index of the object.</param>
    public virtual List<ISerializationArchive> ReadArchiveArray(uint idx)
    {
        List<ISerializationArchive> res = new List<ISerializationArchive>();
        if (_fields.ContainsKey(idx))
        {
            FieldArchive tmp = new FieldArchive(_fields[idx].data);
            try
            {
                uint numItems = Convert.ToUInt32(tmp.ReadInt64(0));

                for (uint i = 0; i < numItems; i++)
                {
                    res.Add(tmp.ReadArchive(i + 1));
                }
            }
            finally
            {
                tmp.Dispose();
            }
        }
        else
        {
            throw new UnknownIndexException(idx);
        }
        return res;
    }
    #endregion
    #region External interface

    /// <summary>
    /// calculates the buffer size of the final result archive in bytes.
    /// </summary>
    public uint GetResultingBufferSize()
    {
        uint sum = 0;
        uint headerSize = 4 + 4 + 4;

        foreach (ArchiveField item in _fields.Values)
        {
            sum += headerSize;
            sum += item.length;
        }

        return sum;
    }

    /// <summary>
    /// copies the complete archive to the destination buffer. Caution: the caller is responsible for
    /// creating a buffer of the required size!
    /// </summary>
    public uint CopyToStream(Stream dest)
    {
        if (dest == null)
        {
            throw new ArgumentNullException("strm");
        }
        if (!dest.CanWrite)
        {
            throw new ArgumentException("Destination stream is not writeable");
        }

        string tmp;
        if (!CheckValidity(out tmp))
        {
            throw new InvalidArchiveException( tmp );
        }

        uint sum = this.GetResultingBufferSize();

        foreach (ArchiveField item in _fields.Values)
        {
            byte[] lpdwValueSize = BitConverter.GetBytes(Convert.ToInt32(item.typeID));
            dest.Write(lpdwValueSize, 0, lpdwValueSize.Length);

            lpdwValueSize = BitConverter.GetBytes(item.index);
            dest.Write(lpdwValueSize, 0, lpdwValueSize.Length);

            lpdwValueSize = BitConverter.GetBytes(item.length);
            dest.Write(lpdwValueSize, 0, lpdwValueSize.Length);

			item.data.Seek( 0, SeekOrigin.Begin );
			StreamCopier.Copy( item.data, dest, item.length );
        }

        return sum;
    }

    protected virtual bool CheckValidity(out string msg)
    {
        msg = string.Empty;
        return true;
    }

    /// <summary>
    /// Tells whether the archive contains a field at the given index
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public bool ContainsIndex(uint idx)
    {
        return _fields.ContainsKey(idx);
    }

    /// <summary>
    /// Copies the byte buffer to a stream and gets its array back
    /// </summary>
    /// <returns></returns>
    public byte[] ToByteArray()
    {
        MemoryStream strm = new MemoryStream(Convert.ToInt32(this.GetResultingBufferSize()));
        this.CopyToStream(strm);
        return strm.GetBuffer();
    }
    #endregion
    #region Private functions

    /// <summary>
    /// constructs an archive from source buffer
    /// </summary>
    private void FromBuffer(byte[] buffer)
    {
        MemoryStream strm = new MemoryStream(buffer);
        this.FromStream(strm);
    }

    /// <summary>
    /// constructs an archive from stream
    /// </summary>    
    private void FromStream(Stream source)
    {
        ClearFieldData();

        int offset = 0;
        byte[] dwSize = new byte[8];

        source.Seek(0, SeekOrigin.Begin);
        long length = source.Length;

        while ( offset < length )
        {
            ArchiveField item = new ArchiveField();

            // first, type ID
            if (source.Read(dwSize, 0, 4) <= 0)
            {
                break; // fancy end of buffer
            }
            int dwTypeID = BitConverter.ToInt32(dwSize, 0);

            if (!Enum.IsDefined(typeof(MapiPropertyType), dwTypeID))
            {
                try
                {
                    ClearFieldData();
                }
                catch
                {
                }
                throw new Exception("Received unknown type ID.");
            }

            item.typeID = (MapiPropertyType)dwTypeID;
            offset += 4;

            // second, item index
            if (source.Read(dwSize, 0, 4) <= 0)
            {
                break;
            }
            item.index = BitConverter.ToUInt32(dwSize, 0);
            offset += 4;

            // third, element size
            if (source.Read(dwSize, 0, 4) <= 0)
            {
                break;
            }
            item.length = BitConverter.ToUInt32(dwSize, 0);
            offset += 4;

            // check: suspiciously high length
            if (item.length + offset > length)
            {
                try
                {
                    ClearFieldData();
                }
                catch
                {
                }
                throw new IOException("Item length exceeds available bytes.");
            }

            // now start to resore the original data
            RalviRio.Core.MSMemoryStream data = new RalviRio.Core.MSMemoryStream( item.length );
			StreamCopier.Copy( source, data, item.length );
            item.data = data;
            item.data.Seek(0, SeekOrigin.Begin);

            _fields[ item.index ] = item;

            offset += Convert.ToInt32(item.length);
        }
    }

    /// <summary>
    /// writes a nested archive to the store
    /// </summary>
    /// <param name="idx">the index for random access</param>
    /// <param name="archive">the value to store</param>
    /// <param name="type">the type of the resulting object</param>
    private void WriteArchiveInternal(uint idx, ISerializationArchive archive, MapiPropertyType type)
    {
        FieldArchive casted = archive as FieldArchive;
        ArchiveField data = new ArchiveField();

        data.index = idx;
        data.data = new RalviRio.Core.MSMemoryStream( casted.GetResultingBufferSize() );
        casted.CopyToStream(data.data);
        data.length = Convert.ToUInt32( data.data.Length );
        data.typeID = type;

        AssignField(idx, data);
    }

    /// <summary>
    /// internal method that checks the field index and assigns a new data item
    /// </summary>
    private void AssignField(uint idx, ArchiveField item)
    {
        if (this._fields.ContainsKey(idx))
        {
            if (this._fields[idx] != null)
            {
                this._fields[idx].Dispose();
            }
        }
        this._fields[idx] = item;
    }
    #endregion

    public void Dispose()
    {
        ClearFieldData();
    }

    private void ClearFieldData()
    {
        foreach (ArchiveField item in _fields.Values)
        {
            if (item != null)
            {
                item.Dispose();
            }
        }
        _fields.Clear();
    }
}
