/*
 * Validates a named property against the definition of each message part (the whole message, HTML
 * body, plain-text body, archive information and header information) and names the argument
 * concerned.
 */
using RalviRio.Common.Interfaces;

namespace RalviRio.RestApi.Managers.Interfaces
{
  public interface IMessageValidationManager
  {
    /// <summary>
    /// Each part has a plain overload and one taking an ApiErrorCode, so the caller can pick the
    /// code reported when a check fails; only the message itself also has a plural form.
    /// </summary>
    void ValidateMessageDefinition(string propertyName, string argumentName);
    void ValidateMessageDefinition(string propertyName, string argumentName, ApiErrorCode code);

    void ValidateMessageDefinitions(string propertyName, string argumentName);
    void ValidateMessageDefinitions(string propertyName, string argumentName, ApiErrorCode code);

    void ValidateHtmlMessageBodyDefinition(string propertyName, string argumentName);
    void ValidateHtmlMessageBodyDefinition(string propertyName, string argumentName, ApiErrorCode code);

    void ValidatePlainTextMessageBodyDefinition(string propertyName, string argumentName);
    void ValidatePlainTextMessageBodyDefinition(string propertyName, string argumentName, ApiErrorCode code);

    void ValidateArchiveInformationDefinition(string propertyName, string argumentName);
    void ValidateArchiveInformationDefinition(string propertyName, string argumentName, ApiErrorCode code);

    void ValidateHeaderInformationDefinition(string propertyName, string argumentName);
    void ValidateHeaderInformationDefinition(string propertyName, string argumentName, ApiErrorCode code);
  }
}
