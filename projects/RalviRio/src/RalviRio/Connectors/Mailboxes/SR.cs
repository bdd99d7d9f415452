/*
 * Gives typed access to the mailbox connectors' localized message texts, looked up by key from the
 * embedded resource set. Each SR member passes its own name as the key to
 * MailboxesResourceStrings. Members that take arguments put them into the stored text with
 * string.Format; properties return the text as stored. MailboxesResourceStrings holds the one
 * ResourceManager and the culture setting, and both are static. Every lookup in the process
 * therefore shares that culture, whether it goes through SR.Culture or straight through the nested
 * class.
 */
using System.Resources;

namespace RalviRio.Connectors.Mailboxes;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
///   (The mailboxes' messages; written from the members its callers read, resx/RalviRio.Connectors.Mailboxes.SR.resx.)
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
internal sealed class SR
{
	/// <summary>
	/// A property, so no string.Format pass: the text comes back exactly as stored, and any braces
	/// in it stay literal.
	/// </summary>
	public static string EwsClientAccessThrottlingDetected => MailboxesResourceStrings.GetString("EwsClientAccessThrottlingDetected");

	public static string EwsHttpBasicAuthUnauthorizedException => MailboxesResourceStrings.GetString("EwsHttpBasicAuthUnauthorizedException");

	/// <summary>
	/// Wraps its one argument in an array for the formatting overload, so the stored text may use
	/// only {0}; a {1} in it would throw FormatException.
	/// </summary>
	public static string EwsHttpConnectionFailed(object arg0)
	{
		return MailboxesResourceStrings.GetString("EwsHttpConnectionFailed", new object[] { arg0 });
	}

	public static string EwsHttpOAuth2UnauthorizedException => MailboxesResourceStrings.GetString("EwsHttpOAuth2UnauthorizedException");

	public static string EwsHttpUnknownException(object arg0)
	{
		return MailboxesResourceStrings.GetString("EwsHttpUnknownException", new object[] { arg0 });
	}

	public static string EwsInvalidFolderName(object arg0)
	{
		return MailboxesResourceStrings.GetString("EwsInvalidFolderName", new object[] { arg0 });
	}

	/// <summary>
	/// The three arguments fill {0}, {1} and {2} in this order. Swapping them at a call site swaps
	/// them in the message and raises no error.
	/// </summary>
	public static string EwsResponseException(object arg0, object arg1, object arg2)
	{
		return MailboxesResourceStrings.GetString("EwsResponseException", new object[] { arg0, arg1, arg2 });
	}

	public static string EwsUnexpectedFormatException => MailboxesResourceStrings.GetString("EwsUnexpectedFormatException");

	public static string EwsVersionTooNewException(object arg0)
	{
		return MailboxesResourceStrings.GetString("EwsVersionTooNewException", new object[] { arg0 });
	}

	public static string EwsVersionTooOldException => MailboxesResourceStrings.GetString("EwsVersionTooOldException");

	public static string ExchangeOnlineOAuthTokenRequestFailed(object arg0)
	{
		return MailboxesResourceStrings.GetString("ExchangeOnlineOAuthTokenRequestFailed", new object[] { arg0 });
	}

	public static string FileSystemFileAccessException(object arg0)
	{
		return MailboxesResourceStrings.GetString("FileSystemFileAccessException", new object[] { arg0 });
	}

	public static string FileSystemFolderAccessException(object arg0)
	{
		return MailboxesResourceStrings.GetString("FileSystemFolderAccessException", new object[] { arg0 });
	}

	public static string FileSystemPublicKeyFileMissing(object arg0)
	{
		return MailboxesResourceStrings.GetString("FileSystemPublicKeyFileMissing", new object[] { arg0 });
	}

	public static string GenericAuthenticateError(object arg0)
	{
		return MailboxesResourceStrings.GetString("GenericAuthenticateError", new object[] { arg0 });
	}

	/// <summary>
	/// With two arguments, for example GenericServerError(a, b), the call becomes
	/// string.Format(text, a, b), so the stored text may refer to {0} and {1}.
	/// </summary>
	public static string GenericServerError(object arg0, object arg1)
	{
		return MailboxesResourceStrings.GetString("GenericServerError", new object[] { arg0, arg1 });
	}

	public static string GoogleMailTrashFolderNotFound => MailboxesResourceStrings.GetString("GoogleMailTrashFolderNotFound");

	public static string GraphContentConversionFailed(object arg0)
	{
		return MailboxesResourceStrings.GetString("GraphContentConversionFailed", new object[] { arg0 });
	}

	public static string GraphErrorMailItemNotFound(object arg0)
	{
		return MailboxesResourceStrings.GetString("GraphErrorMailItemNotFound", new object[] { arg0 });
	}

	public static string GraphFolderNotFoundExceptionText(object arg0)
	{
		return MailboxesResourceStrings.GetString("GraphFolderNotFoundExceptionText", new object[] { arg0 });
	}

	public static string GraphResponseExceptionText => MailboxesResourceStrings.GetString("GraphResponseExceptionText");

	public static string GraphRetriesExceededServiceThrottledException => MailboxesResourceStrings.GetString("GraphRetriesExceededServiceThrottledException");

	public static string GraphRetriesExceededTenantThrottledException => MailboxesResourceStrings.GetString("GraphRetriesExceededTenantThrottledException");

	public static string GraphThrottlingOccured(object arg0)
	{
		return MailboxesResourceStrings.GetString("GraphThrottlingOccured", new object[] { arg0 });
	}

	public static string GraphUserMailAddressNotUnique(object arg0)
	{
		return MailboxesResourceStrings.GetString("GraphUserMailAddressNotUnique", new object[] { arg0 });
	}

	public static string GraphUserNotFoundExceptionText(object arg0)
	{
		return MailboxesResourceStrings.GetString("GraphUserNotFoundExceptionText", new object[] { arg0 });
	}

	public static string HttpMailboxExchangeAutodiscoverFailed => MailboxesResourceStrings.GetString("HttpMailboxExchangeAutodiscoverFailed");

	public static string ImapCreateFolderError(object arg0, object arg1)
	{
		return MailboxesResourceStrings.GetString("ImapCreateFolderError", new object[] { arg0, arg1 });
	}

	public static string ImapHeadersMissing(object arg0, object arg1)
	{
		return MailboxesResourceStrings.GetString("ImapHeadersMissing", new object[] { arg0, arg1 });
	}

	public static string M365AccessDenied => MailboxesResourceStrings.GetString("M365AccessDenied");

	/// <summary>
	/// Looked up again on every read, nothing is cached in SR. After a Culture change, later reads
	/// return the new language, while values that callers kept stay in the old one.
	/// </summary>
	public static string MailboxRootFolder => MailboxesResourceStrings.GetString("MailboxRootFolder");

	public static string MapiExCancelled => MailboxesResourceStrings.GetString("MapiExCancelled");

	public static string MapiExConnectionToServerUnavailable => MailboxesResourceStrings.GetString("MapiExConnectionToServerUnavailable");

	public static string MapiExFailOneProvider => MailboxesResourceStrings.GetString("MapiExFailOneProvider");

	public static string MapiExGeneric(object arg0)
	{
		return MailboxesResourceStrings.GetString("MapiExGeneric", new object[] { arg0 });
	}

	public static string MapiExLogonFailed => MailboxesResourceStrings.GetString("MapiExLogonFailed");

	public static string MapiExNotFound => MailboxesResourceStrings.GetString("MapiExNotFound");

	public static string MapiExTimeout => MailboxesResourceStrings.GetString("MapiExTimeout");

	/// <summary>
	/// Like the other members that take arguments, this boxes value types such as numbers into the
	/// object array before they are formatted.
	/// </summary>
	public static string MapiUnableToAccessFolder(object arg0, object arg1)
	{
		return MailboxesResourceStrings.GetString("MapiUnableToAccessFolder", new object[] { arg0, arg1 });
	}

	public static string MozillaLocalFoldersNotFound => MailboxesResourceStrings.GetString("MozillaLocalFoldersNotFound");

	public static string MozillaNotAValidMboxFile(object arg0)
	{
		return MailboxesResourceStrings.GetString("MozillaNotAValidMboxFile", new object[] { arg0 });
	}

	public static string MozillaProfileNotFound(object arg0)
	{
		return MailboxesResourceStrings.GetString("MozillaProfileNotFound", new object[] { arg0 });
	}

	public static string MozillaUnableToWriteFolders(object arg0)
	{
		return MailboxesResourceStrings.GetString("MozillaUnableToWriteFolders", new object[] { arg0 });
	}

	public static string OutlookComAuthorizationFailed => MailboxesResourceStrings.GetString("OutlookComAuthorizationFailed");

	public static string OutlookComRefreshTokenRequestFailed(object arg0)
	{
		return MailboxesResourceStrings.GetString("OutlookComRefreshTokenRequestFailed", new object[] { arg0 });
	}

	public static string WebDavAuthHttpsRequired => MailboxesResourceStrings.GetString("WebDavAuthHttpsRequired");

	public static string WebDavAuthIncorrectServerData(object arg0)
	{
		return MailboxesResourceStrings.GetString("WebDavAuthIncorrectServerData", new object[] { arg0 });
	}

	public static string WebDavAuthMailboxNotFound => MailboxesResourceStrings.GetString("WebDavAuthMailboxNotFound");

	public static string WebDavAuthUnauthorized => MailboxesResourceStrings.GetString("WebDavAuthUnauthorized");

	public static string WebDavAuthUnauthorizedFBA => MailboxesResourceStrings.GetString("WebDavAuthUnauthorizedFBA");

	/// <summary>
	/// The argument is turned into text by string.Format, which calls its ToString with the
	/// thread's current culture.
	/// </summary>
	public static string WebDavAuthUnexpectedStatusCode(object arg0)
	{
		return MailboxesResourceStrings.GetString("WebDavAuthUnexpectedStatusCode", new object[] { arg0 });
	}

	/// <summary>
	/// Forwards to the nested class's static field. Setting it here changes the culture for every
	/// lookup in the process, not just for the calling thread.
	/// </summary>
	public static global::System.Globalization.CultureInfo Culture
	{
		get
		{
			return MailboxesResourceStrings.Culture;
		}
		set
		{
			MailboxesResourceStrings.Culture = value;
		}
	}

	/// <summary>
	/// Holds the state that all SR members share: the ResourceManager and the override culture.
	/// Both are static and are set up the first time this class is used.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	public class MailboxesResourceStrings
	{
		/// <summary>
		/// Each constant's value is its own name, which is the same key the matching SR member
		/// passes as a literal. Renaming a resource means changing the resx entry, the SR member
		/// and this constant together.
		/// </summary>
		public const string EwsClientAccessThrottlingDetected = "EwsClientAccessThrottlingDetected";

		public const string EwsHttpBasicAuthUnauthorizedException = "EwsHttpBasicAuthUnauthorizedException";

		public const string EwsHttpConnectionFailed = "EwsHttpConnectionFailed";

		public const string EwsHttpOAuth2UnauthorizedException = "EwsHttpOAuth2UnauthorizedException";

		public const string EwsHttpUnknownException = "EwsHttpUnknownException";

		public const string EwsInvalidFolderName = "EwsInvalidFolderName";

		public const string EwsResponseException = "EwsResponseException";

		public const string EwsUnexpectedFormatException = "EwsUnexpectedFormatException";

		public const string EwsVersionTooNewException = "EwsVersionTooNewException";

		public const string EwsVersionTooOldException = "EwsVersionTooOldException";

		public const string ExchangeOnlineOAuthTokenRequestFailed = "ExchangeOnlineOAuthTokenRequestFailed";

		public const string FileSystemFileAccessException = "FileSystemFileAccessException";

		public const string FileSystemFolderAccessException = "FileSystemFolderAccessException";

		public const string FileSystemPublicKeyFileMissing = "FileSystemPublicKeyFileMissing";

		public const string GenericAuthenticateError = "GenericAuthenticateError";

		public const string GenericServerError = "GenericServerError";

		public const string GoogleMailTrashFolderNotFound = "GoogleMailTrashFolderNotFound";

		public const string GraphContentConversionFailed = "GraphContentConversionFailed";

		public const string GraphErrorMailItemNotFound = "GraphErrorMailItemNotFound";

		public const string GraphFolderNotFoundExceptionText = "GraphFolderNotFoundExceptionText";

		public const string GraphResponseExceptionText = "GraphResponseExceptionText";

		public const string GraphRetriesExceededServiceThrottledException = "GraphRetriesExceededServiceThrottledException";

		public const string GraphRetriesExceededTenantThrottledException = "GraphRetriesExceededTenantThrottledException";

		public const string GraphThrottlingOccured = "GraphThrottlingOccured";

		public const string GraphUserMailAddressNotUnique = "GraphUserMailAddressNotUnique";

		public const string GraphUserNotFoundExceptionText = "GraphUserNotFoundExceptionText";

		public const string HttpMailboxExchangeAutodiscoverFailed = "HttpMailboxExchangeAutodiscoverFailed";

		public const string ImapCreateFolderError = "ImapCreateFolderError";

		public const string ImapHeadersMissing = "ImapHeadersMissing";

		public const string M365AccessDenied = "M365AccessDenied";

		public const string MailboxRootFolder = "MailboxRootFolder";

		public const string MapiExCancelled = "MapiExCancelled";

		public const string MapiExConnectionToServerUnavailable = "MapiExConnectionToServerUnavailable";

		public const string MapiExFailOneProvider = "MapiExFailOneProvider";

		public const string MapiExGeneric = "MapiExGeneric";

		public const string MapiExLogonFailed = "MapiExLogonFailed";

		public const string MapiExNotFound = "MapiExNotFound";

		public const string MapiExTimeout = "MapiExTimeout";

		public const string MapiUnableToAccessFolder = "MapiUnableToAccessFolder";

		public const string MozillaLocalFoldersNotFound = "MozillaLocalFoldersNotFound";

		public const string MozillaNotAValidMboxFile = "MozillaNotAValidMboxFile";

		public const string MozillaProfileNotFound = "MozillaProfileNotFound";

		public const string MozillaUnableToWriteFolders = "MozillaUnableToWriteFolders";

		public const string OutlookComAuthorizationFailed = "OutlookComAuthorizationFailed";

		public const string OutlookComRefreshTokenRequestFailed = "OutlookComRefreshTokenRequestFailed";

		public const string WebDavAuthHttpsRequired = "WebDavAuthHttpsRequired";

		public const string WebDavAuthIncorrectServerData = "WebDavAuthIncorrectServerData";

		public const string WebDavAuthMailboxNotFound = "WebDavAuthMailboxNotFound";

		public const string WebDavAuthUnauthorized = "WebDavAuthUnauthorized";

		public const string WebDavAuthUnauthorizedFBA = "WebDavAuthUnauthorizedFBA";

		public const string WebDavAuthUnexpectedStatusCode = "WebDavAuthUnexpectedStatusCode";

		/// <summary>
		/// Looks for the manifest resource named after this base name in the assembly that holds
		/// SR, and for satellite assemblies for other cultures. A culture without its own entry
		/// falls back to the neutral texts.
		/// </summary>
		private static ResourceManager resourceManager = new ResourceManager("RalviRio.Connectors.Mailboxes.SR", typeof(SR).Assembly);

		/// <summary>
		/// Null means "no override": ResourceManager.GetString then uses the calling thread's
		/// CurrentUICulture.
		/// </summary>
		private static global::System.Globalization.CultureInfo _culture = null;

		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return _culture;
			}
			set
			{
				_culture = value;
			}
		}

		/// <summary>
		/// Returns null for a key with no entry in the neutral resources. The typed properties pass
		/// that null on to their callers.
		/// </summary>
		public static string GetString(string key)
		{
			return resourceManager.GetString(key, _culture);
		}

		public static string GetString(string key, object[] args)
		{
			// The text is chosen by _culture, but the arguments are formatted with the thread's
			// CurrentCulture, because no format provider is passed. A key with no entry gives a
			// null format string, which makes string.Format throw ArgumentNullException.
			return string.Format(resourceManager.GetString(key, _culture), args);
		}
	}
}
