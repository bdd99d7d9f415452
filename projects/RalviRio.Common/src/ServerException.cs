/*
 * Carries an error from the remote service as a message and a long error code, and moves it across
 * a connection in two ways. The static Serialize and Deserialize pair writes the exception's type
 * name, message and a number through a BinaryWriter, and the reader rebuilds a fixed set of
 * exception types by matching that name. The instance Serialize and Deserialize pair stores only
 * the code and message, under two fixed archive indices. Message is overridden to return the
 * private _message, so every constructor sets that field.
 */
using System;
using System.IO;
using RalviRio.Common.Interfaces;

/// <summary>
/// Error reported by the remote service; can be written to and read from an archive
/// </summary>
internal class ServerException : Exception, IArchiveSerializable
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
        // With no text given, the message is built from the code, e.g. 42 becomes "(Errorcode
        // 42)".
        this._message = string.Format(@"(Errorcode {0})", errorcode);
        this._errorCode = errorcode;
    }
    public ServerException(string msg, ApiErrorCode errorcode)
        : this(msg, (long)errorcode)
    {
    }
    /// <summary>
    /// The message goes to the base as well, which keeps InnerException, but Message still reads
    /// _message.
    /// </summary>
    public ServerException(string msg, Exception innerException)
        : base(msg, innerException)
    {
        this._message = msg;
    }

    /// <summary>
    /// Writes an error for the remote side: the exception's type name, its message and a number (the error
    /// code, or the seconds of a LoginDelayedException).
    /// </summary>
    public static void Serialize(BinaryWriter writer, Exception ex)
    {
        // Exceptions of any other type are written with 0 as their number.
        long number = 0;
        if (ex is ServerException)
        {
            number = ((ServerException)ex).ErrorCode;
        }
        else if (ex is UserErrorException)
        {
            number = (long)((UserErrorException)ex).ErrorCode;
        }
        else if (ex is LoginDelayedException)
        {
            // The delay shares the number slot; Deserialize casts it back to int for
            // LoginDelayedException.
            number = ((LoginDelayedException)ex).DelayedBySeconds;
        }
        // The order type name, message, number must match the read order in Deserialize.
        SerializationHelper.WriteString(writer, ex.GetType().Name);
        SerializationHelper.WriteString(writer, ex.Message);
        writer.Write(number);
    }

    /// <summary>
    /// Reads an error written by Serialize: the login, access, licence and availability errors and the
    /// cancellation as themselves, any other as ServerException.
    /// </summary>
    public static Exception Deserialize(BinaryReader reader)
    {
        string typeName = SerializationHelper.ReadString(reader);
        string message = SerializationHelper.ReadString(reader);
        long number = reader.ReadInt64();
        // Cases compare against GetType().Name as written by Serialize, so they match on the
        // simple class name only.
        switch (typeName)
        {
            case nameof(ServerLoginFailedException):
                return new ServerLoginFailedException(message);
            case nameof(LoginDelayedException):
                return new LoginDelayedException(message, (int)number);
            case nameof(LoginDisabledBySafeModeException):
                return new LoginDisabledBySafeModeException(message);
            case nameof(ServerCancelledException):
                // The cancellation is rebuilt without its message; the text that was read is
                // dropped.
                return new ServerCancelledException();
            case nameof(ServerAccessDeniedException):
                return new ServerAccessDeniedException(message);
            case nameof(ServerAbortException):
                return new ServerAbortException(message);
            case nameof(ServerLicenseException):
                return new ServerLicenseException(message);
            case nameof(ServerUnavailableException):
                return new ServerUnavailableException(message);
            case nameof(ServerArchivingNotPossibleException):
                return new ServerArchivingNotPossibleException(message);
            default:
                // Any unmatched name, including ServerException and UserErrorException, comes back
                // as ServerException with the number as its code.
                return new ServerException(message, number);
        }
    }

    public void Serialize(ISerializationArchive dest)
    {
        // Pairs with Deserialize below: the same two indices, written as Int64 and wide string,
        // must be read back with the same types.
        dest.WriteInt64(MsrcArchive.IDX_EXCEPTION_ERRORCODE, _errorCode);
        dest.WriteWString(MsrcArchive.IDX_EXCEPTION_MESSAGE, _message);
    }
    public void Deserialize(ISerializationArchive source)
    {
        _errorCode = source.ReadInt64(MsrcArchive.IDX_EXCEPTION_ERRORCODE);
        // On a FieldArchive, a missing index throws UnknownIndexException here.
        _message = source.ReadWString(MsrcArchive.IDX_EXCEPTION_MESSAGE);
    }
    public override string Message
    {
        get
        {
            // The parameterless constructor leaves this as the empty string.
            return this._message;
        }
    }
    #endregion
}
