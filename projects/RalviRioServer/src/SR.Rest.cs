/// <summary>
/// The REST API's messages, as the REST files outside a namespace call them: forwarded to the REST API's resource classes
/// (RalviRio.RestApi.SR, RalviRio.RestApi.Services.SR). PathNotExisting is in neither: its text is its key made
/// readable (so are the token and password messages of SessionTokenManager, which neither has).
/// </summary>
internal static partial class SR
{
	public static string BodyEmpty => RalviRio.RestApi.SR.BodyEmpty;

	public static string BodyInvalid => RalviRio.RestApi.SR.BodyInvalid;

	public static string LicenseExpired => RalviRio.RestApi.Services.SR.LicenseExpired;

	public static string MessageArchivedOutsideTrial => RalviRio.RestApi.Services.SR.MessageArchivedOutsideTrial;

	public static string ResourceNotFound => RalviRio.RestApi.Services.SR.ResourceNotFound;

	public static string ParameterNotNullOrEmpty(string parameterName) => RalviRio.RestApi.Services.SR.ParameterNotNullOrEmpty(parameterName);

	public static string ParametersMustMatch(string firstName, string secondName) => RalviRio.RestApi.Services.SR.ParametersMustMatch(firstName, secondName);

	public static string PathNotExisting(object path) => string.Format("The path '{0}' does not exist.", path);

	public static string AuthenticationFailed => RalviRio.RestApi.SR.AuthenticationFailed;

	public static string ReferenceTokenExpected => "A reference token is expected.";

	public static string TokenLifeTimeTooShort(int minimum) => string.Format("The token lifetime is too short (at least {0} seconds).", minimum);

	public static string TokenLifeTimeTooLong(int maximum) => string.Format("The token lifetime is too long (at most {0} seconds).", maximum);

	public static string ReferenceTokenExpiredOrUnknown => "The reference token has expired or is unknown.";

	public static string NoPrivilegeToChangeYourPassword => "You have no privilege to change your password.";

	public static string MissingAuthenticationToken => "The authentication token is missing.";
}

namespace RalviRio.RestApi.DataAccess
{
	/// <summary>
	/// The REST data access line's messages (RalviRioMessageService): forwarded to the REST API's resource classes.
	/// </summary>
	internal static class SR
	{
		public static string ParameterNotNullOrEmpty(string parameterName) => RalviRio.RestApi.Services.SR.ParameterNotNullOrEmpty(parameterName);

		public static string InvalidParameterValue2Options(string parameter, string value1, string value2) => RalviRio.RestApi.SR.InvalidParameterValue2Options(parameter, value1, value2);

		public static string InvalidParameterValue3Options(string parameter, string value1, string value2, string value3) => RalviRio.RestApi.SR.InvalidParameterValue3Options(parameter, value1, value2, value3);
	}
}
