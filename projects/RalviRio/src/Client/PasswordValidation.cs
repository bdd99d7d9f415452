using System;

/// <summary>
/// The client's checks of a new password before the server's password policy sees it.
/// </summary>
internal static class PasswordValidation
{
    /// <summary>
    /// How a new password and its confirmation entered in a NewPasswordControl stand.
    /// </summary>
    public enum PasswordValidationResult
    {
        Success,
        Empty,
        EmptyNoMatch,
        ConfirmationEmpty,
        NoMatch,
        PasswordForbidden,
    }

    /// <summary>
    /// The new password must be repeated exactly and differ from the old one.
    /// </summary>
    public static bool IsValidRepeatedPassword(string newPassword, string repeatedPassword, string oldPassword, out string errorMessage)
    {
        if (newPassword != repeatedPassword)
        {
            errorMessage = "The passwords do not match.";
            return false;
        }

        if (newPassword == oldPassword)
        {
            errorMessage = "The new password must differ from the current password.";
            return false;
        }

        errorMessage = null;
        return true;
    }

    /// <summary>
    /// The password must not be empty nor the user name.
    /// </summary>
    public static bool IsValidPassword(string password, string userName, out string errorMessage)
    {
        if (string.IsNullOrEmpty(password))
        {
            errorMessage = "The password must not be empty.";
            return false;
        }

        if (userName != null && string.Equals(password, userName, StringComparison.OrdinalIgnoreCase))
        {
            errorMessage = "The password must not be the user name.";
            return false;
        }

        errorMessage = null;
        return true;
    }
}
