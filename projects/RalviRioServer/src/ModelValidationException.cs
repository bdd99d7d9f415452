/*
 * ModelValidationException is an ApiException whose code is always
 * ApiErrorCode.ModelValidationFailed. It also carries the ModelStateDictionary that failed, so the
 * per-field errors stay available to whoever catches it.
 */
using System.Web.Http.ModelBinding;
using RalviRio.Common.Interfaces;

#region Class

/// <summary>
/// Represents an Exception which is thrown in case of an invalid Model.
/// </summary>
internal sealed class ModelValidationException : ApiException
{
    #region Constructors
    public ModelValidationException(string message, ModelStateDictionary modelState) : base(message, ApiErrorCode.ModelValidationFailed)
    {
        ModelState = modelState;
    }
    #endregion

    #region Properties
    public ModelStateDictionary ModelState { get; private set; }
    #endregion
}
#endregion
