/*
 * Exception that carries a numeric MAPI client error code in a settable property.
 */
using System;

internal sealed class MapiClientException
    : System.Exception
{
    private long _errorCode;

    public long ErrorCode
    {
        get { return _errorCode; }
        set { _errorCode = value; }
    }
}
