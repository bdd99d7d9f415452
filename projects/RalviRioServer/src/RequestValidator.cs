using RalviRio.Common.Interfaces;
using RalviRio.RestApi.Models;
using RalviRio.RestApi.Managers;
using System;

/// <summary>
/// Provides common validation methods for service methods. Helps adhering to "fail early" principle.
/// </summary>
internal sealed class RequestValidator : IStringValidator, IFolderValidator, IUserNameValidator, IMessageValidator, IProfileTypeValidator, ICloudValidator, IPathValidator
{
	private void CallValidate(Action call, ApiErrorCode errorCode)
	{
		if (call == null)
		{
			throw new ArgumentNullException("call");	// DEVNOTE: Don't localize, internal error.
		}

	    try
	    {
			call();
	    }
		catch (ArgumentNullException e)
		{
			throw new ApiException(SR.ValidationFieldRequired(e.ParamName), errorCode, e);
		}
		catch (ArgumentOutOfRangeException e)
		{
			throw new ApiException(SR.ValidationRange(e.ParamName), errorCode, e);
		}
		catch (Exception e)
		{
			throw new ApiException(e.Message, errorCode, e);
		}
	}

	/// <summary>
	/// Validates a string value. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="str">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateString(string str, string paramName)
	{
        ValidateString(str, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates a string value. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="str">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateString(string str, string paramName, ApiErrorCode errorCode)
	{
	    CallValidate(() => ArgumentValidator.String(str, paramName), errorCode);
	}

	/// <summary>
	/// Validates a string value. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="str">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateStringOrNull(string str, string paramName)
	{
        ValidateStringOrNull(str, paramName, ApiErrorCode.BadRequest);
	}

	/// <summary>
	/// Validates a string value. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="str">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateStringOrNull(string str, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.StringOrNull(str, paramName), errorCode);
    }

	/// <summary>
	/// Validates a formatted string value. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="str">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateFormattedString(string str, string paramName)
	{
        ValidateFormattedString(str, paramName, ApiErrorCode.BadRequest);
	}

	/// <summary>
	/// Validates a formatted string value. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="str">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateFormattedString(string str, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.FormattedString(str, paramName), errorCode);
    }

	/// <summary>
	/// Validates an archive folder path. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="folder">Folder path to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateFolder(string folder, string paramName)
	{
        ValidateFolder(folder, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates an archive folder path. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="folder">Folder path to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateFolder(string folder, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.Folder(folder, paramName), errorCode);
    }

	/// <summary>
	/// Validates an archive folder path. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="folder">Folder path to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateFolderOrNull(string folder, string paramName)
	{
        ValidateFolderOrNull(folder, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates an archive folder path. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="folder">Folder path to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateFolderOrNull(string folder, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.FolderOrNull(folder, paramName), errorCode);
    }

	/// <summary>
	/// Validates user name format. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="userName">User name string to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateUserName(string userName, string paramName)
	{
        ValidateUserName(userName, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates user name format. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="userName">User name string to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateUserName(string userName, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.UserName(userName, paramName), errorCode);
    }

	/// <summary>
	/// Validates user name format. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="userName">User name string to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateUserNameOrNull(string userName, string paramName)
	{
        ValidateUserNameOrNull(userName, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates user name format. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="userName">User name string to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateUserNameOrNull(string userName, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.UserNameOrNull(userName, paramName), errorCode);
    }

	/// <summary>
	/// Validates Message ID format. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="messageID">The Message ID value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateMessageID(string messageID, string paramName)
	{
        ValidateMessageID(messageID, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates Message ID format. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="messageID">The Message ID value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateMessageID(string messageID, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.MessageID(messageID, paramName), errorCode);
    }

	/// <summary>
	/// Validates Message ID format. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="messageID">The Message ID value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateMessageIDOrNull(string messageID, string paramName)
	{
        ValidateMessageIDOrNull(messageID, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates Message ID format. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="messageID">The Message ID value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateMessageIDOrNull(string messageID, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.MessageIDOrNull(messageID, paramName), errorCode);
    }

	/// <summary>
	/// Validates header hash format. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="headerHash">Value of the header hash to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateHeaderHash(string headerHash, string paramName)
	{
        ValidateHeaderHash(headerHash, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates header hash format. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="headerHash">Value of the header hash to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateHeaderHash(string headerHash, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.HeaderHash(headerHash, paramName), errorCode);
    }

	/// <summary>
	/// Validates header hash format. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="headerHash">Value of the header hash to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateHeaderHashOrNull(string headerHash, string paramName)
	{
        ValidateHeaderHashOrNull(headerHash, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates header hash format. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="headerHash">Value of the header hash to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateHeaderHashOrNull(string headerHash, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.HeaderHashOrNull(headerHash, paramName), errorCode);
    }

	/// <summary>
	/// Validates email address format. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="emailAddress">Value of the email address to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateEmailAddress(string emailAddress, string paramName)
	{
        ValidateEmailAddress(emailAddress, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates email address format. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="emailAddress">Value of the email address to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateEmailAddress(string emailAddress, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.EmailAddress(emailAddress, paramName), errorCode);
    }

	/// <summary>
	/// Validates email address format. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="emailAddress">Value of the email address to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateEmailAddressOrNull(string emailAddress, string paramName)
	{
        ValidateEmailAddressOrNull(emailAddress, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates email address format. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="emailAddress">Value of the email address to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateEmailAddressOrNull(string emailAddress, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.EmailAddressOrNull(emailAddress, paramName), errorCode);
    }

	/// <summary>
	/// Validates message identifiers.
	/// </summary>
	/// <param name="messageIdentifiers">Array of the Message Identifiers to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
    public void ValidateMessageIdentifiers(MessageIdentifier[] messageIdentifiers, string paramName)
	{
        ValidateMessageIdentifiers(messageIdentifiers, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates message identifiers.
	/// </summary>
	/// <param name="messageIdentifiers">Array of the Message Identifiers to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateMessageIdentifiers(MessageIdentifier[] messageIdentifiers, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() =>
        {
            if (!CollectionHelper.Anything(messageIdentifiers))
            {
                throw new ArgumentNullException("messageIdentifiers");   // DEVNOTE: Don't localize, internal error.
            }

            for (int k = 0; k < messageIdentifiers.Length; k++)
            {
                ArgumentValidator.PositiveNonZeroInteger(messageIdentifiers[k].Mid, paramName + '[' + k + "]." + nameof(MessageIdentifier.Mid));
                ArgumentValidator.PositiveNonZeroInteger(messageIdentifiers[k].Gid, paramName + '[' + k + "]." + nameof(MessageIdentifier.Gid));
            }
        }, errorCode);
    }

	/// <summary>
	/// Validates an enum value.
	/// </summary>
	/// <typeparam name="T">Type of the enum value.</typeparam>
	/// <param name="value">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateEnumValue<T>(T value, string paramName) where T : struct
	{
        ValidateEnumValue(value, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates an enum value.
	/// </summary>
	/// <typeparam name="T">Type of the enum value.</typeparam>
	/// <param name="value">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateEnumValue<T>(T value, string paramName, ApiErrorCode errorCode) where T : struct
	{
        CallValidate(() => ArgumentValidator.EnumValue(value, paramName), errorCode);
    }

    /// <summary>
    /// Validates a password.
    /// </summary>
    /// <param name="password">Value of the password to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    public void ValidatePassword(string password, string paramName)
	{
        ValidatePassword(password, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates a password.
	/// </summary>
	/// <param name="password">Value of the password to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidatePassword(string password, string paramName, ApiErrorCode errorCode)
	{
        CallValidate(() => ArgumentValidator.Password(password, paramName), errorCode);
    }

	/// <summary>
	/// Validates a password.
	/// </summary>
	/// <param name="password">Value of the password to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidatePasswordOrNull(string password, string paramName)
	{
        ValidatePasswordOrNull(password, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates a password.
	/// </summary>
	/// <param name="password">Value of the password to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidatePasswordOrNull(string password, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.PasswordOrNull(password, paramName), errorCode);
    }

	/// <summary>
	/// Validates profile type.
	/// </summary>
	/// <param name="type">Value of the profile type to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateProfileType(char type, string paramName)
	{
        ValidateProfileType(type, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates profile type.
	/// </summary>
	/// <param name="type">Value of the profile type to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateProfileType(char type, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.ProfileType(type, paramName), errorCode);
    }

	/// <summary>
	/// Validates a cloud instance ID. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="instanceID">Instance ID to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateCloudInstanceID(string instanceID, string paramName)
	{
        ValidateCloudInstanceID(instanceID, paramName, ApiErrorCode.BadRequest);
    }
	/// <summary>
	/// Validates a cloud instance ID. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="instanceID">Instance ID to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateCloudInstanceID(string instanceID, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.CloudInstanceID(instanceID, paramName), errorCode);
    }

	/// <summary>
	/// Validates a cloud instance ID. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="instanceID">Instance ID to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateCloudInstanceIDOrNull(string instanceID, string paramName)
	{
        ValidateCloudInstanceIDOrNull(instanceID, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates a cloud instance ID. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="instanceID">Instance ID to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateCloudInstanceIDOrNull(string instanceID, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.CloudInstanceIDOrNull(instanceID, paramName), errorCode);
    }

	/// <summary>
	/// Validates a cloud server name. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="serverName">Server name to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateCloudServerName(string serverName, string paramName)
	{
        ValidateCloudServerName(serverName, paramName, ApiErrorCode.BadRequest);
    }
    /// <summary>
    /// Validates a cloud server name. Null or empty strings result in an exception.
    /// </summary>
    /// <param name="serverName">Server name to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    /// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
    public void ValidateCloudServerName(string serverName, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.CloudServerName(serverName, paramName), errorCode);
    }

    /// <summary>
    /// Validates a cloud server name. Null strings result in an exception, but empty strings are accepted.
    /// </summary>
    /// <param name="serverName">Server name to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    public void ValidateCloudServerNameOrNull(string serverName, string paramName)
	{
        ValidateCloudServerNameOrNull(serverName, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates a cloud server name. Null strings result in an exception, but empty strings are accepted.
	/// </summary>
	/// <param name="serverName">Server name to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateCloudServerNameOrNull(string serverName, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.CloudServerNameOrNull(serverName, paramName), errorCode);
    }

	/// <summary>
	/// Validates a value as a positive integer value or zero.
	/// </summary>
	/// <param name="value">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidatePositiveIntegerOrZero(long value, string paramName)
	{
        ValidatePositiveIntegerOrZero(value, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates a value as a positive integer value or zero.
	/// </summary>
	/// <param name="value">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidatePositiveIntegerOrZero(long value, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.PositiveIntegerOrZero(value, paramName), errorCode);
    }

    /// <summary>
    /// Validates a value as a positive integer not equal to zero
    /// </summary>
    /// <param name="value">Value to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    public void ValidatePositiveNonZeroInteger(long value, string paramName)
	{
        ValidatePositiveNonZeroInteger(value, paramName, ApiErrorCode.BadRequest);
    }

    /// <summary>
    /// Validates a value as a positive integer not equal to zero.
    /// </summary>
    /// <param name="value">Value to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    /// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
    public void ValidatePositiveNonZeroInteger(long value, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.PositiveNonZeroInteger(value, paramName), errorCode);
    }

    /// <summary>
    /// Validates an absolute path. Null or empty strings result in an exception.
    /// </summary>
    /// <param name="path">Path to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    public void ValidateAbsolutePath(string path, string paramName)
	{
        ValidateAbsolutePath(path, paramName, ApiErrorCode.BadRequest);
    }

    /// <summary>
    /// Validates an absolute path. Null or empty strings result in an exception.
    /// </summary>
    /// <param name="path">Path to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    /// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
    public void ValidateAbsolutePath(string path, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.AbsolutePath(path, paramName), errorCode);
    }

    /// <summary>
    /// Validates an absolute path. Null strings result in an exception, but empty strings are accepted.
    /// </summary>
    /// <param name="path">Path to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    public void ValidateAbsolutePathOrNull(string path, string paramName)
	{
        ValidateAbsolutePathOrNull(path, paramName, ApiErrorCode.BadRequest);
    }

    /// <summary>
    /// Validates an absolute path. Null strings result in an exception, but empty strings are accepted.
    /// </summary>
    /// <param name="path">Path to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    /// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
    public void ValidateAbsolutePathOrNull(string path, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.AbsolutePathOrNull(path, paramName), errorCode);
    }

	/// <summary>
	/// Validates a path that needs not to be absolute. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="path">Path to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateAbsoluteOrRelativePath(string path, string paramName)
    {
        ValidateAbsoluteOrRelativePath(path, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates a path that needs not to be absolute. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="path">Path to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateAbsoluteOrRelativePath(string path, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.AbsoluteOrRelativePath(path, paramName), errorCode);
    }

    /// <summary>
    /// Validates a path that needs not to be absolute. Null strings result in an exception, but empty strings are accepted.
    /// </summary>
    /// <param name="path">Path to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    public void ValidateAbsoluteOrRelativePathOrNull(string path, string paramName)
	{
        ValidateAbsoluteOrRelativePathOrNull(path, paramName, ApiErrorCode.BadRequest);
    }

    /// <summary>
    /// Validates a path that needs not to be absolute. Null strings result in an exception, but empty strings are accepted.
    /// </summary>
    /// <param name="path">Path to validate.</param>
    /// <param name="paramName">Name of the parameter to use in error messages.</param>
    /// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
    public void ValidateAbsoluteOrRelativePathOrNull(string path, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.AbsoluteOrRelativePathOrNull(path, paramName), errorCode);
    }

	/// <summary>
	/// Validates a GUID value. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="value">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	public void ValidateGuid(string value, string paramName)
	{
        ValidateGuid(value, paramName, ApiErrorCode.BadRequest);
    }

	/// <summary>
	/// Validates a GUID value. Null or empty strings result in an exception.
	/// </summary>
	/// <param name="value">Value to validate.</param>
	/// <param name="paramName">Name of the parameter to use in error messages.</param>
	/// <param name="errorCode">The error code being associated with an exception triggered by an invalid string</param>
	public void ValidateGuid(string value, string paramName, ApiErrorCode errorCode)
    {
        CallValidate(() => ArgumentValidator.Guid(value, paramName), errorCode);
    }
}
