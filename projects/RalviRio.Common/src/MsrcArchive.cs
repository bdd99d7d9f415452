using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Archive carrying the protocol header fields.
/// Indices in the reserved range can not be written through the public write methods.
/// </summary>
internal sealed class MsrcArchive : FieldArchive
{
    #region Constants
    private const string CURRENT_VERSION = "1.0.0.0";
    private const string IDENTIFIER = "MSRC";
    private const int RESERVED_IDX_FROM = 10000;
    private const int RESERVED_IDX_TO = 20000;

    /// <summary> contains the API protocol identifier </summary>
    public const int IDX_IDENTIFIER = 10000;
    /// <summary> contains the operation code to execute at the remote host </summary>
    public const int IDX_OPCODE = 10001;
    /// <summary> contains the session identifier </summary>
    public const int IDX_SESSIONID = 10002;
    /// <summary> contains the API version string </summary>
    public const int IDX_VERSION = 10003;
    /// <summary> contains the type of the transmitted archive (e.g. request, responses, ..) </summary>
    public const int IDX_TYPE = 10004;
    /// <summary> contains the result value of the operation's execution </summary>
    public const int IDX_RESULT = 10005;
    /// <summary> contains the API exception's error code </summary>
    public const int IDX_EXCEPTION_ERRORCODE = 10006;
    /// <summary> contains the API exception's message </summary>
    public const int IDX_EXCEPTION_MESSAGE = 10007;
    #endregion
    #region Accessors

    /// <summary>
    /// API operation code
    /// </summary>
    public int OpCode
    {
        get
        {
            return base.ReadInt(IDX_OPCODE);
        }
        set
        {
            base.WriteInt(IDX_OPCODE, value);
        }
    }

    /// <summary>
    /// the session ID of the remote client
    /// </summary>
    public string SessionID
    {
        get
        {
            return base.ReadString(IDX_SESSIONID);
        }
        set
        {
            base.WriteString(IDX_SESSIONID, value);
        }
    }

    /// <summary>
    /// the operation type. Must be one of the MSRC_ARC_TYPE_*
    /// </summary>
    public int OperationType
    {
        get
        {
            return base.ReadInt(IDX_TYPE);
        }
        set
        {
            base.WriteInt(IDX_TYPE, value);
        }
    }
    #endregion
    #region Private operators
    private static bool CheckIndex(uint idx)
    {
        // check index
        if (idx == MsrcArchive.IDX_RESULT)
        {
            return true;
        }
        if (idx >= RESERVED_IDX_FROM && idx <= RESERVED_IDX_TO)
        {
            return false;
        }
        return true;
    }
    #endregion
    #region Lifetime

    /// <summary>
    /// default constructor
    /// </summary>
    public MsrcArchive()
    {
        base.WriteString(IDX_IDENTIFIER, IDENTIFIER);
        base.WriteString(IDX_VERSION, CURRENT_VERSION);
        this.OperationType = (int)ArchiveOperationType.MSRC_ARC_TYPE_NOTYPE;
    }

    /// <summary>
    /// constructs an archive from its byte buffer
    /// </summary>
    /// <param name="data">the byte buffer</param>
    public MsrcArchive(Stream data) : base(data) 
    {
    }

    /// <summary>
    /// checks whether the API version match.
    /// </summary>
    public bool CheckVersion()
    {
        return ReadString(IDX_VERSION).Equals(CURRENT_VERSION);
    }
    #endregion
    #region Overwritten CArchive methods
    public override void WriteInt(uint idx, int val)
    {
        if (!CheckIndex(idx))
        {
            throw new ReservedIndexException(idx);
        }
        base.WriteInt(idx, val);
    }
    public override void WriteShort(uint idx, short val)
    {
        if (!CheckIndex(idx))
        {
            throw new ReservedIndexException(idx);
        }
        base.WriteShort(idx, val);
    }
    public override void WriteDouble(uint idx, double val)
    {
        if (!CheckIndex(idx))
        {
            throw new ReservedIndexException(idx);
        }
        base.WriteDouble(idx, val);
    }
    public override void WriteFloat(uint idx, float val)
    {
        if (!CheckIndex(idx))
        {
            throw new ReservedIndexException(idx);
        }
        base.WriteFloat(idx, val);
    }
    public override void WriteString(uint idx, string str)
    {
        if (!CheckIndex(idx))
        {
            throw new ReservedIndexException(idx);
        }
        base.WriteString(idx, str);
    }
    public override void WriteWString(uint idx, string str)
    {
        if (!CheckIndex(idx))
        {
            throw new ReservedIndexException(idx);
        }
        base.WriteWString(idx, str);
    }
    public override void WriteBuffer(uint idx, Stream pBuffer)
    {
        if (!CheckIndex(idx))
        {
            throw new ReservedIndexException(idx);
        }
        base.WriteBuffer(idx, pBuffer);
    }
    public override void WriteBool(uint idx, bool val)
    {
        if (!CheckIndex(idx))
        {
            throw new ReservedIndexException(idx);
        }
        base.WriteBool(idx, val);
    }
    public override void WriteInt64(uint idx, long val)
    {
        if (!CheckIndex(idx))
        {
            throw new ReservedIndexException(idx);
        }
        base.WriteInt64(idx, val);
    }
    public override void WriteArchive(uint idx, ISerializationArchive archive)
    {
        if (CheckIndex(idx))
        {
            base.WriteArchive(idx, archive);
        }
    }
    public override void WriteArchiveArray(uint idx, System.Collections.Generic.List<ISerializationArchive> val)
    {
        if (CheckIndex(idx))
        {
            base.WriteArchiveArray(idx, val);
        }
    }
    public override void WriteIntArray(uint idx, System.Collections.Generic.List<int> val)
    {
        if (CheckIndex(idx))
        {
            base.WriteIntArray(idx, val);
        }
    }
    public override void WriteShortArray(uint idx, System.Collections.Generic.List<short> val)
    {
        if (CheckIndex(idx))
        {
            base.WriteShortArray(idx, val);
        }
    }
    public override void WriteDoubleArray(uint idx, System.Collections.Generic.List<double> val)
    {
        if (CheckIndex(idx))
        {
            base.WriteDoubleArray(idx, val);
        }
    }
    public override void WriteFloatArray(uint idx, System.Collections.Generic.List<float> val)
    {
        if (CheckIndex(idx))
        {
            base.WriteFloatArray(idx, val);
        }
    }
    public override void WriteStringArray(uint idx, System.Collections.Generic.List<string> pStrArr)
    {
        if (CheckIndex(idx))
        {
            base.WriteStringArray(idx, pStrArr);
        }
    }
    public override void WriteWStringArray(uint idx, System.Collections.Generic.List<string> pStrArr)
    {
        if (CheckIndex(idx))
        {
            base.WriteWStringArray(idx, pStrArr);
        }
    }
    public override void WriteBoolArray(uint idx, System.Collections.Generic.List<bool> val)
    {
        if (CheckIndex(idx))
        {
            base.WriteBoolArray(idx, val);
        }
    }
    public override void WriteInt64Array(uint idx, System.Collections.Generic.List<long> val)
    {
        if (CheckIndex(idx))
        {
            base.WriteInt64Array(idx, val);
        }
    }
    /// <summary>
    /// An archive is valid when it contains the identifier, opcode, session ID and version fields.
    /// </summary>
    protected override bool CheckValidity(out string msg)
    {
        msg = string.Empty;
        return ContainsIndex(IDX_IDENTIFIER) && ContainsIndex(IDX_OPCODE) && ContainsIndex(IDX_SESSIONID) && ContainsIndex(IDX_VERSION);
    }
    #endregion
}
