using System;

/// <summary>
/// Error reported by the remote service; can be written to and read from an archive
/// </summary>
internal sealed class ServerException : Exception, IArchiveSerializable
{
    #region External interface
    private long _errorCode = 0;
    public long ErrorCode
    {
        get
        {
            return _errorCode;
        }
        set
        {
            _errorCode = value;
        }
    }

    private string _message = string.Empty;

    #endregion
    #region Lifetime
    public ServerException()
    {
    }
    public ServerException(string msg)
    {
        this._message = msg;
    }
    public ServerException(string msg, long errorcode)
    {
        this._message = msg;
        this._errorCode = errorcode;
    }
    public ServerException(long errorcode)
    {
        this._message = string.Format(@"(Errorcode {0})", errorcode);
        this._errorCode = errorcode;
    }

    public void Serialize(ISerializationArchive dest)
    {
        dest.WriteInt64(MsrcArchive.IDX_EXCEPTION_ERRORCODE, _errorCode);
        dest.WriteWString(MsrcArchive.IDX_EXCEPTION_MESSAGE, _message);
    }
    public void Deserialize(ISerializationArchive source)
    {
        _errorCode = source.ReadInt64(MsrcArchive.IDX_EXCEPTION_ERRORCODE);
        _message = source.ReadWString(MsrcArchive.IDX_EXCEPTION_MESSAGE);
    }
    public override string Message
    {
        get
        {
            return this._message;
        }
    }
    #endregion
}
