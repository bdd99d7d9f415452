/*
 * Declares validators for REST API inputs. They cover strings, integers, GUIDs, enum values,
 * folders, user names and passwords, message ids, header hashes, e-mail addresses, message
 * identifier arrays, profile types, cloud ids and server names, and paths. Each method comes in
 * two overloads, one ending with an ApiErrorCode and one without. Every one returns void, so a
 * check gives the caller no value to branch on.
 */
using RalviRio.Common.Interfaces;
using RalviRio.RestApi.Models;

internal interface IStringValidator
{
	/// <summary>
	/// paramName is passed in so the validator can refer to the caller's argument by name.
	/// </summary>
	void ValidateString(string str, string paramName);

	/// <summary>
	/// This overload lets the caller choose the ApiErrorCode; the shorter one leaves the choice to
	/// the implementation.
	/// </summary>
	void ValidateString(string str, string paramName, ApiErrorCode errorCode);

	/// <summary>
	/// The OrNull variants sit beside their plain counterparts for the same kind of input,
	/// throughout the file.
	/// </summary>
	void ValidateStringOrNull(string str, string paramName);

	void ValidateStringOrNull(string str, string paramName, ApiErrorCode errorCode);

	void ValidateFormattedString(string str, string paramName);

	void ValidateFormattedString(string str, string paramName, ApiErrorCode errorCode);

	/// <summary>
	/// Both integer checks take a long, so int arguments widen to long without a cast.
	/// </summary>
	void ValidatePositiveIntegerOrZero(long value, string paramName);

	void ValidatePositiveIntegerOrZero(long value, string paramName, ApiErrorCode errorCode);

	void ValidatePositiveNonZeroInteger(long value, string paramName);

	void ValidatePositiveNonZeroInteger(long value, string paramName, ApiErrorCode errorCode);

	/// <summary>
	/// The GUID arrives as a string, not as a Guid, so its text form is what gets checked.
	/// </summary>
	void ValidateGuid(string value, string paramName);

	void ValidateGuid(string value, string paramName, ApiErrorCode errorCode);

	/// <summary>
	/// The struct constraint admits any value type, so the language itself does not restrict T to
	/// enums.
	/// </summary>
	void ValidateEnumValue<T>(T value, string paramName) where T : struct;

	void ValidateEnumValue<T>(T value, string paramName, ApiErrorCode errorCode) where T : struct;
}

internal interface IFolderValidator
{
	/// <summary>
	/// Folder names arrive as plain strings, with the same paramName and error-code pattern as the
	/// string checks.
	/// </summary>
	void ValidateFolder(string folder, string paramName);

	void ValidateFolder(string folder, string paramName, ApiErrorCode errorCode);

	void ValidateFolderOrNull(string folder, string paramName);

	void ValidateFolderOrNull(string folder, string paramName, ApiErrorCode errorCode);
}

internal interface IUserNameValidator
{
	void ValidateUserName(string userName, string paramName);

	void ValidateUserName(string userName, string paramName, ApiErrorCode errorCode);

	void ValidateUserNameOrNull(string userName, string paramName);

	void ValidateUserNameOrNull(string userName, string paramName, ApiErrorCode errorCode);

	/// <summary>
	/// Password checks live in the user-name validator and follow the same plain and OrNull
	/// pattern.
	/// </summary>
	void ValidatePassword(string password, string paramName);

	void ValidatePassword(string password, string paramName, ApiErrorCode errorCode);

	void ValidatePasswordOrNull(string password, string paramName);

	void ValidatePasswordOrNull(string password, string paramName, ApiErrorCode errorCode);
}

internal interface IMessageValidator
{
	void ValidateMessageID(string messageID, string paramName);

	void ValidateMessageID(string messageID, string paramName, ApiErrorCode errorCode);

	void ValidateMessageIDOrNull(string messageID, string paramName);

	void ValidateMessageIDOrNull(string messageID, string paramName, ApiErrorCode errorCode);

	/// <summary>
	/// Header hashes are passed as strings, so their format rules sit in the implementation.
	/// </summary>
	void ValidateHeaderHash(string headerHash, string paramName);

	void ValidateHeaderHash(string headerHash, string paramName, ApiErrorCode errorCode);

	void ValidateHeaderHashOrNull(string headerHash, string paramName);

	void ValidateHeaderHashOrNull(string headerHash, string paramName, ApiErrorCode errorCode);

	void ValidateEmailAddress(string emailAddress, string paramName);

	void ValidateEmailAddress(string emailAddress, string paramName, ApiErrorCode errorCode);

	void ValidateEmailAddressOrNull(string emailAddress, string paramName);

	void ValidateEmailAddressOrNull(string emailAddress, string paramName, ApiErrorCode errorCode);

	/// <summary>
	/// Checks a whole MessageIdentifier array in one call, rather than one identifier at a time.
	/// </summary>
	void ValidateMessageIdentifiers(MessageIdentifier[] messageIdentifiers, string paramName);

	void ValidateMessageIdentifiers(MessageIdentifier[] messageIdentifiers, string paramName, ApiErrorCode errorCode);
}

internal interface IProfileTypeValidator
{
	/// <summary>
	/// The profile type is a single char, not a string or enum.
	/// </summary>
	void ValidateProfileType(char type, string paramName);

	void ValidateProfileType(char type, string paramName, ApiErrorCode errorCode);
}

internal interface ICloudValidator
{
	/// <summary>
	/// Cloud instance ids and server names each get their own checks, with plain and OrNull
	/// variants.
	/// </summary>
	void ValidateCloudInstanceID(string instanceID, string paramName);

	void ValidateCloudInstanceID(string instanceID, string paramName, ApiErrorCode errorCode);

	void ValidateCloudInstanceIDOrNull(string instanceID, string paramName);

	void ValidateCloudInstanceIDOrNull(string instanceID, string paramName, ApiErrorCode errorCode);

	void ValidateCloudServerName(string serverName, string paramName);

	void ValidateCloudServerName(string serverName, string paramName, ApiErrorCode errorCode);

	void ValidateCloudServerNameOrNull(string serverName, string paramName);

	void ValidateCloudServerNameOrNull(string serverName, string paramName, ApiErrorCode errorCode);
}

internal interface IPathValidator
{
	/// <summary>
	/// Absolute-only and absolute-or-relative checks are separate; pick the one that matches the
	/// paths the caller accepts.
	/// </summary>
	void ValidateAbsolutePath(string path, string paramName);

	void ValidateAbsolutePath(string path, string paramName, ApiErrorCode errorCode);

	void ValidateAbsolutePathOrNull(string path, string paramName);

	void ValidateAbsolutePathOrNull(string path, string paramName, ApiErrorCode errorCode);

	void ValidateAbsoluteOrRelativePath(string path, string paramName);

	void ValidateAbsoluteOrRelativePath(string path, string paramName, ApiErrorCode errorCode);

	void ValidateAbsoluteOrRelativePathOrNull(string path, string paramName);

	void ValidateAbsoluteOrRelativePathOrNull(string path, string paramName, ApiErrorCode errorCode);
}
