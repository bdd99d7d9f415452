/*
 * Supplies the English texts that the shared classes show or log, as fixed strings. A text with no
 * values is a read-only property that returns a constant. A text that takes values is a method
 * that joins its arguments into the text with string concatenation, so each call builds a new
 * string. Nothing is looked up or cached, and the members can be called in any order.
 */
namespace RalviRio.Common
{
	/// <summary>
	/// Texts of the shared classes (the resource file is not in the first commit; each text is its key made readable).
	/// </summary>
	internal static class SR
	{
		internal static string ServerDoesNotSupportWindowsAuthentication
		{
			get { return "Server does not support Windows authentication"; }
		}

		internal static string GoogleApiConfigurationImportTitle
		{
			get { return "Import Google API configuration"; }
		}

		internal static string GoogleApiConfigurationImportFileTypeJSON
		{
			get { return "Google service account key (JSON)"; }
		}

		internal static string GoogleApiConfigurationImportInvalidJSONConfig
		{
			get { return "The file is not a valid Google service account key."; }
		}

		internal static string GoogleApiConfigurationImportInvalidFileType
		{
			get { return "Only JSON key files can be imported."; }
		}

		internal static string RecoveryPassphrase
		{
			get { return "Recovery passphrase"; }
		}

		/// <summary>
		/// The application name follows the colon as given; a null name adds nothing, so the text
		/// then ends in ": ".
		/// </summary>
		internal static string RecoveryPassphraseNoOverwrite(string appName)
		{
			return "Recovery passphrase no overwrite: " + appName;
		}

		internal static string RecoveryPassphrasePrintout(string identifier, string passphrase)
		{
			// Each of the three parts is followed by Environment.NewLine, so the result ends with
			// a line break. For identifier "A1" and passphrase "xyz" on Windows, the result is
			// "Recovery passphrase printout\r\nA1\r\nxyz\r\n".
			return "Recovery passphrase printout" + System.Environment.NewLine + identifier + System.Environment.NewLine + passphrase + System.Environment.NewLine;
		}

		internal static string DateIntervalName(RalviRio.Common.Types.DateInterval interval)
		{
			// The interval's enum name is lowercased with the invariant culture, so the text does
			// not depend on the current culture. A value with no named member gives its number
			// instead.
			return "Date interval " + interval.ToString().ToLowerInvariant();
		}

		internal static string DateIntervalPeriod(int number, RalviRio.Common.Types.DateInterval interval)
		{
			// The number is formatted by concatenation and the interval by its lowercased enum
			// name. For 3 this gives "Date interval period: 3 " followed by that name.
			return "Date interval period: " + number + " " + interval.ToString().ToLowerInvariant();
		}

		internal static string FileGroupTypeFileSystemInternal
		{
			get { return "File group type file system internal"; }
		}

		internal static string FileGroupTypePostgreSQL
		{
			get { return "File group type PostgreSQL"; }
		}

		internal static string FileGroupTypeSQLServer
		{
			get { return "File group type SQL Server"; }
		}

		/// <summary>
		/// The full MWS_ texts and the MWS_Short_ texts below return identical strings, so using
		/// the short form changes nothing that is shown.
		/// </summary>
		internal static string MWS_Cancelled
		{
			get { return "Cancelled"; }
		}

		internal static string MWS_CompletedWithErrors
		{
			get { return "Completed with errors"; }
		}

		internal static string MWS_CompletedWithWarnings
		{
			get { return "Completed with warnings"; }
		}

		internal static string MWS_Disconnected
		{
			get { return "Disconnected"; }
		}

		internal static string MWS_Failed
		{
			get { return "Failed"; }
		}

		internal static string MWS_Succeeded
		{
			get { return "Succeeded"; }
		}

		internal static string MWS_ThreadAbort
		{
			get { return "Thread abort"; }
		}

		/// <summary>
		/// These return the same strings as their MWS_ counterparts above.
		/// </summary>
		internal static string MWS_Short_Cancelled
		{
			get { return "Cancelled"; }
		}

		internal static string MWS_Short_CompletedWithErrors
		{
			get { return "Completed with errors"; }
		}

		internal static string MWS_Short_CompletedWithWarnings
		{
			get { return "Completed with warnings"; }
		}

		internal static string MWS_Short_Disconnected
		{
			get { return "Disconnected"; }
		}

		internal static string MWS_Short_Failed
		{
			get { return "Failed"; }
		}

		internal static string MWS_Short_Succeeded
		{
			get { return "Succeeded"; }
		}

		internal static string MWS_Short_ThreadAbort
		{
			get { return "Thread abort"; }
		}

		internal static string ArchiveFolderBrowserNewPrompt
		{
			get { return "Archive folder browser new prompt"; }
		}

		internal static string EncryptionKeyRecoveryFailed
		{
			get { return "Encryption key recovery failed"; }
		}

		/// <summary>
		/// The "Ex" prefix of the key is kept in the text itself.
		/// </summary>
		internal static string ExAccessDenied
		{
			get { return "Ex access denied"; }
		}

		internal static string ExTlsTrustFailure
		{
			get { return "Ex tls trust failure"; }
		}

		internal static string KeyManagementRenewMasterKeyPassphraseError
		{
			get { return "Key management renew master key passphrase error"; }
		}

		internal static string KeyManagementWrongPassword
		{
			get { return "Key management wrong password"; }
		}

		internal static string KeyManagementWrongRecoveryKey
		{
			get { return "Key management wrong recovery key"; }
		}

		internal static string LicenseFileDoesNotExists
		{
			get { return "License file does not exists"; }
		}

		internal static string LicenseFileInvalid
		{
			get { return "License file invalid"; }
		}

		internal static string LoginDialogErrorSafeModeActive
		{
			get { return "Login dialog error safe mode active"; }
		}

		internal static string LoginDialogLocalhostAdminAdminHint
		{
			get { return "Login dialog localhost admin admin hint"; }
		}

		internal static string LoginDialogMfaCode
		{
			get { return "Login dialog mfa code"; }
		}

		internal static string LoginDialogMfaCodeInvalid
		{
			get { return "Login dialog mfa code invalid"; }
		}

		internal static string LoginDialogNewPassword
		{
			get { return "Login dialog new password"; }
		}

		internal static string LoginDialogPassword
		{
			get { return "Login dialog password"; }
		}

		internal static string LoginDialogRepeatPassword
		{
			get { return "Login dialog repeat password"; }
		}

		internal static string LoginDialogSessionTimedOut
		{
			get { return "Login dialog session timed out"; }
		}

		internal static string LoginDialogUsername
		{
			get { return "Login dialog username"; }
		}

		internal static string OpenIDProgress
		{
			get { return "Open id progress"; }
		}

		internal static string OutlookAddinUpgradeRequiredMfa
		{
			get { return "Outlook addin upgrade required mfa"; }
		}

		/// <summary>
		/// The name is typed as object, and concatenation uses its ToString. A null name leaves the
		/// text ending in ": ".
		/// </summary>
		internal static string LoginDialogTitle(object appName)
		{
			return "Login dialog title: " + appName;
		}
	}
}
