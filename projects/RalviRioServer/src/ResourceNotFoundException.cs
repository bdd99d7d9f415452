/*
 * ResourceNotFoundException is an ApiException whose error code is always
 * ApiErrorCode.ResourceNotFound. Its two constructors differ only in whether an inner exception is
 * kept as the cause.
 */
using System;
using RalviRio.Common.Interfaces;

#region Class

/// <summary>
/// Represents an Exception which is thrown when a requested resource does not exist.
/// </summary>
internal sealed class ResourceNotFoundException : ApiException
{
    #region Constructors
    public ResourceNotFoundException(string message) : base(message, ApiErrorCode.ResourceNotFound)
    {

    }

    public ResourceNotFoundException(string message, Exception innerException) : base(message, ApiErrorCode.ResourceNotFound, innerException)
    {
    }
    #endregion
}
#endregion
