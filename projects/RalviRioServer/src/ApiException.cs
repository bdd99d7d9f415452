/*
 * ApiException is the base error type for this REST layer. It pairs a message with an
 * ApiErrorCode, which is set once in the constructor and cannot be changed afterwards, and it can
 * optionally wrap an inner exception.
 */
#region using directives

using System;

using RalviRio.Common.Interfaces;
#endregion

#region Class

internal class ApiException : Exception
{
    #region Constructors

    public ApiException(string message, ApiErrorCode errorCode) : base(message)
    {
        this.ErrorCode = errorCode;
    }

    public ApiException(string message, ApiErrorCode errorCode, Exception innerException) : base(message, innerException)
    {
        this.ErrorCode = errorCode;
    }
    #endregion

    #region Properties
    public ApiErrorCode ErrorCode { get; private set; }
    #endregion
}
#endregion
