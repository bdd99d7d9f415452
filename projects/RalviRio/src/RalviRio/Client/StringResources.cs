/*
 * Gives the client's code typed access to localized text kept in the assembly's embedded
 * resources. Each property looks up one key, spelled like the property, through one shared
 * ResourceManager using the culture in Culture. Each method does the same lookup and then fills
 * the template's numbered placeholders with its arguments via string.Format. Nothing is cached at
 * this level, so every read fetches the text again and reflects the current value of Culture. No
 * call order is required: the manager finds its resources on the first lookup, and Culture may be
 * set or left null at any time.
 */
using System.Globalization;
using System.Resources;

namespace RalviRio.Client;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
///   (Written from the members its callers read; resx/RalviRio.Client.StringResources.resx.)
/// </summary>
internal static class StringResources
{
	/// <summary>
	/// The base name must equal the manifest name of the embedded resources. ResourceManager only
	/// searches for them at the first GetString, so a mismatch shows up there as
	/// MissingManifestResourceException, not when the class is initialized. Lookups fall back from
	/// a specific culture to its parent cultures and then to the neutral resources in this
	/// assembly.
	/// </summary>
	private static readonly ResourceManager resourceManager = new ResourceManager("RalviRio.Client.StringResources", typeof(StringResources).Assembly);

	/// <summary>
	/// Left null, every lookup below uses the calling thread's CurrentUICulture. Once set, it
	/// applies to all threads because it is static. It only chooses which text is returned: the
	/// formatting members still format their arguments with the thread's current culture, because
	/// string.Format is called without a provider.
	/// </summary>
	public static CultureInfo Culture { get; set; }

	/// <summary>
	/// Each plain property returns whatever GetString finds. When the key is absent from every
	/// culture in the fallback chain, the result is null rather than an exception.
	/// </summary>
	public static string BaseDirectory => resourceManager.GetString("BaseDirectory", Culture);

	public static string BaseDirectorySimple => resourceManager.GetString("BaseDirectorySimple", Culture);

	/// <summary>
	/// Key literals are matched case-sensitively against the resource entries. Renaming this or any
	/// property is harmless as long as the literal stays the same, but changing a literal without
	/// changing the entry makes the lookup return null.
	/// </summary>
	public static string CAEFGDlgConnectivityCheckSucceeded => resourceManager.GetString("CAEFGDlgConnectivityCheckSucceeded", Culture);

	public static string CAEFGDlgIdentifyDBs => resourceManager.GetString("CAEFGDlgIdentifyDBs", Culture);

	public static string CAEFGDlgIdentifySqlServers => resourceManager.GetString("CAEFGDlgIdentifySqlServers", Culture);

	public static string CAFGDlgStorageTypeDirectory => resourceManager.GetString("CAFGDlgStorageTypeDirectory", Culture);

	public static string CAFGDlgStorageTypePostgreSQL => resourceManager.GetString("CAFGDlgStorageTypePostgreSQL", Culture);

	public static string CAFGDlgStorageTypeSqlServer => resourceManager.GetString("CAFGDlgStorageTypeSqlServer", Culture);

	public static string CreateFolderPrompt => resourceManager.GetString("CreateFolderPrompt", Culture);

	public static string CredentialTypeOffice365Modern => resourceManager.GetString("CredentialTypeOffice365Modern", Culture);

	public static string CredentialTypeSignedEnvelope => resourceManager.GetString("CredentialTypeSignedEnvelope", Culture);

	public static string CredentialTypeUnknown => resourceManager.GetString("CredentialTypeUnknown", Culture);

	/// <summary>
	/// This is the first formatting member: the template is looked up like a property, then
	/// string.Format replaces {0} with arg0. The one-element array is what the params parameter
	/// receives, so a null arg0 is a single null item and prints as an empty string. Given a
	/// template "Remove {0}?", passing "work" yields "Remove work?". A template that also names {1}
	/// throws FormatException, since only one argument is supplied.
	/// </summary>
	public static string CredentialsDelete(object arg0) => string.Format(resourceManager.GetString("CredentialsDelete", Culture), new object[] { arg0 });

	/// <summary>
	/// The text depends on Culture at the moment of the read, so reads under different cultures can
	/// return different strings. A value kept from one read stays in the language it was read in.
	/// </summary>
	public static string DefaultCatchallRelativeTargetFolder => resourceManager.GetString("DefaultCatchallRelativeTargetFolder", Culture);

	public static string DefaultSentRelativeTargetFolder => resourceManager.GetString("DefaultSentRelativeTargetFolder", Culture);

	public static string DeleteConditionDialogTitle(object arg0) => string.Format(resourceManager.GetString("DeleteConditionDialogTitle", Culture), new object[] { arg0 });

	public static string DialogCaption => resourceManager.GetString("DialogCaption", Culture);

	public static string EmailAccountDetectFailed => resourceManager.GetString("EmailAccountDetectFailed", Culture);

	public static string EmailAccountDetecting => resourceManager.GetString("EmailAccountDetecting", Culture);

	public static string EmailAccountPop3Warning => resourceManager.GetString("EmailAccountPop3Warning", Culture);

	public static string EmailAccountSelectServerType => resourceManager.GetString("EmailAccountSelectServerType", Culture);

	/// <summary>
	/// Unlike the plain properties, a missing key does not produce null here. string.Format
	/// receives a null template and throws ArgumentNullException, and this holds for every
	/// formatting member in the class.
	/// </summary>
	public static string EmailAccountTestFailed(object arg0) => string.Format(resourceManager.GetString("EmailAccountTestFailed", Culture), new object[] { arg0 });

	public static string EmailAccountTesting => resourceManager.GetString("EmailAccountTesting", Culture);

	public static string ExSearchConfirmDeleteCriteria(object arg0) => string.Format(resourceManager.GetString("ExSearchConfirmDeleteCriteria", Culture), new object[] { arg0 });

	public static string ExSearchConfirmOverwrite(object arg0) => string.Format(resourceManager.GetString("ExSearchConfirmOverwrite", Culture), new object[] { arg0 });

	public static string ExSearchRenameCriteriaPrompt => resourceManager.GetString("ExSearchRenameCriteriaPrompt", Culture);

	public static string ExSearchSaveCriteriaPrompt => resourceManager.GetString("ExSearchSaveCriteriaPrompt", Culture);

	public static string ExchangeArchivingNeedsSmtpAddresses(object arg0) => string.Format(resourceManager.GetString("ExchangeArchivingNeedsSmtpAddresses", Culture), new object[] { arg0 });

	public static string ExchangeJournalHelpText => resourceManager.GetString("ExchangeJournalHelpText", Culture);

	public static string ExchangeJournalInitHttpMailbox => resourceManager.GetString("ExchangeJournalInitHttpMailbox", Culture);

	public static string ExportTitle(object arg0) => string.Format(resourceManager.GetString("ExportTitle", Culture), new object[] { arg0 });

	public static string FileGroupCurrentLabel => resourceManager.GetString("FileGroupCurrentLabel", Culture);

	public static string FileGroupNameLabel => resourceManager.GetString("FileGroupNameLabel", Culture);

	public static string FileGroupStateCurrent => resourceManager.GetString("FileGroupStateCurrent", Culture);

	public static string FileGroupStateDisabled => resourceManager.GetString("FileGroupStateDisabled", Culture);

	public static string FileGroupStateNormal => resourceManager.GetString("FileGroupStateNormal", Culture);

	public static string FileGroupStateWriteProtected => resourceManager.GetString("FileGroupStateWriteProtected", Culture);

	/// <summary>
	/// Arguments are formatted with the thread's current culture. For example, if arg0 were 1234
	/// and the template held {0:N0}, the output would read 1,234 under en-US and 1.234 under de-DE,
	/// whatever Culture is set to.
	/// </summary>
	public static string FilePathHasToEndWith(object arg0) => string.Format(resourceManager.GetString("FilePathHasToEndWith", Culture), new object[] { arg0 });

	public static string FinishButtonText => resourceManager.GetString("FinishButtonText", Culture);

	public static string FinishMessageChangePassword => resourceManager.GetString("FinishMessageChangePassword", Culture);

	public static string FinishMessageNewPassword => resourceManager.GetString("FinishMessageNewPassword", Culture);

	public static string FinishMessageRemovePassword => resourceManager.GetString("FinishMessageRemovePassword", Culture);

	public static string FolderAccessDelete => resourceManager.GetString("FolderAccessDelete", Culture);

	public static string FolderAccessFull => resourceManager.GetString("FolderAccessFull", Culture);

	public static string FolderAccessRead => resourceManager.GetString("FolderAccessRead", Culture);

	public static string FolderAccessWrite => resourceManager.GetString("FolderAccessWrite", Culture);

	public static string FolderInExAutoExclude(object arg0) => string.Format(resourceManager.GetString("FolderInExAutoExclude", Culture), new object[] { arg0 });

	/// <summary>
	/// arg0 is converted through ToString, or through IFormattable when it implements it. Passing
	/// an exception therefore inserts its full ToString text, which includes type, message and
	/// stack trace, not only Message.
	/// </summary>
	public static string FolderInExRetrieveError(object arg0) => string.Format(resourceManager.GetString("FolderInExRetrieveError", Culture), new object[] { arg0 });

	public static string FolderInExRetrieving => resourceManager.GetString("FolderInExRetrieving", Culture);

	public static string FolderNotEmpty(object arg0) => string.Format(resourceManager.GetString("FolderNotEmpty", Culture), new object[] { arg0 });

	public static string FolderNotFound => resourceManager.GetString("FolderNotFound", Culture);

	public static string FolderRenameFolderExists => resourceManager.GetString("FolderRenameFolderExists", Culture);

	public static string GatewayHelpLabelNoSpamProxy(object arg0) => string.Format(resourceManager.GetString("GatewayHelpLabelNoSpamProxy", Culture), new object[] { arg0 });

	public static string GatewayHelpText(object arg0) => string.Format(resourceManager.GetString("GatewayHelpText", Culture), new object[] { arg0 });

	public static string GatewayHelpTextNoSpamProxy(object arg0) => string.Format(resourceManager.GetString("GatewayHelpTextNoSpamProxy", Culture), new object[] { arg0 });

	public static string GoogleAppsAuthorizationFailed => resourceManager.GetString("GoogleAppsAuthorizationFailed", Culture);

	public static string GoogleAppsEmailAddressMissing => resourceManager.GetString("GoogleAppsEmailAddressMissing", Culture);

	public static string GoogleMailAuthorizationMessage(object arg0) => string.Format(resourceManager.GetString("GoogleMailAuthorizationMessage", Culture), new object[] { arg0 });

	public static string GoogleMailAuthorizationRequired => resourceManager.GetString("GoogleMailAuthorizationRequired", Culture);

	public static string GoogleMailAuthorize => resourceManager.GetString("GoogleMailAuthorize", Culture);

	public static string GoogleMailConnectionTest => resourceManager.GetString("GoogleMailConnectionTest", Culture);

	public static string GoogleMailLoginCredentialsAvailable => resourceManager.GetString("GoogleMailLoginCredentialsAvailable", Culture);

	public static string HomeButtonActivatePassword => resourceManager.GetString("HomeButtonActivatePassword", Culture);

	public static string HomeButtonChangePassword => resourceManager.GetString("HomeButtonChangePassword", Culture);

	public static string HomeLinkHomeFacebook => resourceManager.GetString("HomeLinkHomeFacebook", Culture);

	public static string HomeLinkHomeHelp => resourceManager.GetString("HomeLinkHomeHelp", Culture);

	public static string HomeLinkHomeSupportCommunity => resourceManager.GetString("HomeLinkHomeSupportCommunity", Culture);

	public static string HomeLinkHomeWebsite => resourceManager.GetString("HomeLinkHomeWebsite", Culture);

	public static string HomeLinkServerAd => resourceManager.GetString("HomeLinkServerAd", Culture);

	/// <summary>
	/// Two arguments fill {0} and {1} by position. HomeMaxProfilesExceeded(7, 5) puts 7 wherever
	/// the template writes {0} and 5 at {1}. A translation may place the two placeholders in either
	/// order in its sentence. Swapping the arguments at the call site swaps the values in the text
	/// without any error.
	/// </summary>
	public static string HomeMaxProfilesExceeded(object arg0, object arg1) => string.Format(resourceManager.GetString("HomeMaxProfilesExceeded", Culture), new object[] { arg0, arg1 });

	public static string IdentityToActAsEmailAddress => resourceManager.GetString("IdentityToActAsEmailAddress", Culture);

	public static string IdentityToActAsEmailAddressLocalPart => resourceManager.GetString("IdentityToActAsEmailAddressLocalPart", Culture);

	public static string IdentityToActAsUsername => resourceManager.GetString("IdentityToActAsUsername", Culture);

	public static string IdentityToActAsUsernameLocalPart => resourceManager.GetString("IdentityToActAsUsernameLocalPart", Culture);

	public static string ImapBatchCsvSpec => resourceManager.GetString("ImapBatchCsvSpec", Culture);

	public static string ImportTitle(object arg0) => string.Format(resourceManager.GetString("ImportTitle", Culture), new object[] { arg0 });

	public static string InstallLicenseLoadFromFile => resourceManager.GetString("InstallLicenseLoadFromFile", Culture);

	public static string InstallLicensePrompt => resourceManager.GetString("InstallLicensePrompt", Culture);

	public static string InstallLicenseTitle => resourceManager.GetString("InstallLicenseTitle", Culture);

	public static string InvalidPassword => resourceManager.GetString("InvalidPassword", Culture);

	public static string InvalidRecoveryKey => resourceManager.GetString("InvalidRecoveryKey", Culture);

	public static string LoginErrorSafeModeActive => resourceManager.GetString("LoginErrorSafeModeActive", Culture);

	public static string LoginLocalhostAdminAdminHint => resourceManager.GetString("LoginLocalhostAdminAdminHint", Culture);

	public static string LogoutHint => resourceManager.GetString("LogoutHint", Culture);

	public static string LogoutHintWithRemoveWarning => resourceManager.GetString("LogoutHintWithRemoveWarning", Culture);

	public static string MaildropHelpText => resourceManager.GetString("MaildropHelpText", Culture);

	/// <summary>
	/// This has the same two-argument shape. A template naming only {0} silently ignores arg1,
	/// while one naming {2} throws FormatException.
	/// </summary>
	public static string MainConnectedTo(object arg0, object arg1) => string.Format(resourceManager.GetString("MainConnectedTo", Culture), new object[] { arg0, arg1 });

	public static string MainFolderMoving => resourceManager.GetString("MainFolderMoving", Culture);

	public static string MainFolderRenameCapitalLettersNote => resourceManager.GetString("MainFolderRenameCapitalLettersNote", Culture);

	public static string MainFolderRenamePrompt => resourceManager.GetString("MainFolderRenamePrompt", Culture);

	public static string MainFolderRenaming => resourceManager.GetString("MainFolderRenaming", Culture);

	public static string MessagePreviewBlocked => resourceManager.GetString("MessagePreviewBlocked", Culture);

	public static string Microsoft365PublicFoldersDesc(object arg0) => string.Format(resourceManager.GetString("Microsoft365PublicFoldersDesc", Culture), new object[] { arg0 });

	public static string Microsoft365SingleArchiveMailboxDesc(object arg0) => string.Format(resourceManager.GetString("Microsoft365SingleArchiveMailboxDesc", Culture), new object[] { arg0 });

	public static string Microsoft365SingleMailboxDesc(object arg0) => string.Format(resourceManager.GetString("Microsoft365SingleMailboxDesc", Culture), new object[] { arg0 });

	/// <summary>
	/// Several threads may call these members at once: ResourceManager lookups are thread-safe, and
	/// the class keeps no state of its own apart from the shared Culture.
	/// </summary>
	public static string Microsoft365WizardTitle(object arg0) => string.Format(resourceManager.GetString("Microsoft365WizardTitle", Culture), new object[] { arg0 });

	public static string NextButtonText => resourceManager.GetString("NextButtonText", Culture);

	public static string NextButtonTextFinish => resourceManager.GetString("NextButtonTextFinish", Culture);

	public static string NextButtonTextNext => resourceManager.GetString("NextButtonTextNext", Culture);

	public static string NoValidAbsolutePath(object arg0) => string.Format(resourceManager.GetString("NoValidAbsolutePath", Culture), new object[] { arg0 });

	public static string NoValidPath(object arg0) => string.Format(resourceManager.GetString("NoValidPath", Culture), new object[] { arg0 });

	public static string OldPasswordEmpty => resourceManager.GetString("OldPasswordEmpty", Culture);

	public static string ProcessCompleted => resourceManager.GetString("ProcessCompleted", Culture);

	public static string ProfileEditorDialogAddUser => resourceManager.GetString("ProfileEditorDialogAddUser", Culture);

	public static string ProfileEditorDialogExpFinish => resourceManager.GetString("ProfileEditorDialogExpFinish", Culture);

	public static string ProfileEditorDialogExpFinishHelpText => resourceManager.GetString("ProfileEditorDialogExpFinishHelpText", Culture);

	public static string ProfileEditorDialogExpScope => resourceManager.GetString("ProfileEditorDialogExpScope", Culture);

	public static string ProfileEditorDialogImpBatchUsers => resourceManager.GetString("ProfileEditorDialogImpBatchUsers", Culture);

	public static string ProfileEditorDialogImpFinish => resourceManager.GetString("ProfileEditorDialogImpFinish", Culture);

	public static string ProfileEditorDialogImpFinishHelpText => resourceManager.GetString("ProfileEditorDialogImpFinishHelpText", Culture);

	public static string ProfileEditorDialogImpTarget => resourceManager.GetString("ProfileEditorDialogImpTarget", Culture);

	public static string ProfileEditorDialogImpTargetHelpText => resourceManager.GetString("ProfileEditorDialogImpTargetHelpText", Culture);

	public static string ProfileEditorDialogImpTargetHelpTextWithMSHeaders => resourceManager.GetString("ProfileEditorDialogImpTargetHelpTextWithMSHeaders", Culture);

	public static string ProfileEditorDialogImpTargetPleaseSelect => resourceManager.GetString("ProfileEditorDialogImpTargetPleaseSelect", Culture);

	public static string ProfileEditorDialogSettings => resourceManager.GetString("ProfileEditorDialogSettings", Culture);

	public static string ProfileEditorDialogSettingsAdvanced => resourceManager.GetString("ProfileEditorDialogSettingsAdvanced", Culture);

	/// <summary>
	/// A literal brace in a formatting template must be doubled, as {{ or }}, or string.Format
	/// throws FormatException. The plain properties return braces unchanged because their text is
	/// never formatted.
	/// </summary>
	public static string ProfileEditorDialogSettingsHelpText(object arg0) => string.Format(resourceManager.GetString("ProfileEditorDialogSettingsHelpText", Culture), new object[] { arg0 });

	public static string ProfileNameArchiveMailbox => resourceManager.GetString("ProfileNameArchiveMailbox", Culture);

	public static string ProfileNamePublicFolders => resourceManager.GetString("ProfileNamePublicFolders", Culture);

	public static string ProxyBrowse => resourceManager.GetString("ProxyBrowse", Culture);

	public static string ProxyDeleteCheckedWarning => resourceManager.GetString("ProxyDeleteCheckedWarning", Culture);

	public static string QuickSearchArchive => resourceManager.GetString("QuickSearchArchive", Culture);

	public static string QuickSearchArchiveOf(object arg0) => string.Format(resourceManager.GetString("QuickSearchArchiveOf", Culture), new object[] { arg0 });

	public static string RecoveryKeyNotExported => resourceManager.GetString("RecoveryKeyNotExported", Culture);

	public static string RemoveProtectionQuery => resourceManager.GetString("RemoveProtectionQuery", Culture);

	public static string RenameWarningContinue => resourceManager.GetString("RenameWarningContinue", Culture);

	/// <summary>
	/// The five RenameWarning members differ only in their key, and each fills {0} from a single
	/// value. An object whose type does not override ToString prints as its type name.
	/// </summary>
	public static string RenameWarningSourceArchiveUsedInFolderPermission(object arg0) => string.Format(resourceManager.GetString("RenameWarningSourceArchiveUsedInFolderPermission", Culture), new object[] { arg0 });

	public static string RenameWarningSourceArchiveUsedInRetentionPolicy(object arg0) => string.Format(resourceManager.GetString("RenameWarningSourceArchiveUsedInRetentionPolicy", Culture), new object[] { arg0 });

	public static string RenameWarningTargetArchiveExists(object arg0) => string.Format(resourceManager.GetString("RenameWarningTargetArchiveExists", Culture), new object[] { arg0 });

	public static string RenameWarningTargetArchiveUsedInFolderPermission(object arg0) => string.Format(resourceManager.GetString("RenameWarningTargetArchiveUsedInFolderPermission", Culture), new object[] { arg0 });

	public static string RenameWarningTargetArchiveUsedInRetentionPolicy(object arg0) => string.Format(resourceManager.GetString("RenameWarningTargetArchiveUsedInRetentionPolicy", Culture), new object[] { arg0 });

	public static string RestartAfterBackup => resourceManager.GetString("RestartAfterBackup", Culture);

	public static string SubFolder => resourceManager.GetString("SubFolder", Culture);

	public static string TestSucceeded => resourceManager.GetString("TestSucceeded", Culture);

	public static string Testing => resourceManager.GetString("Testing", Culture);

	public static string TitleChangePassword => resourceManager.GetString("TitleChangePassword", Culture);

	public static string TitleRecoveryKey => resourceManager.GetString("TitleRecoveryKey", Culture);

	public static string UseDifferentBaseDirectories => resourceManager.GetString("UseDifferentBaseDirectories", Culture);

	public static string UseDifferentDirectories => resourceManager.GetString("UseDifferentDirectories", Culture);

	public static string ValidationFailed => resourceManager.GetString("ValidationFailed", Culture);

	public static string WizardEmailFiles => resourceManager.GetString("WizardEmailFiles", Culture);

	public static string WizardFinish => resourceManager.GetString("WizardFinish", Culture);

	public static string WizardGatewayMenuText(object arg0) => string.Format(resourceManager.GetString("WizardGatewayMenuText", Culture), new object[] { arg0 });

	public static string WizardGatewayTitle(object arg0) => string.Format(resourceManager.GetString("WizardGatewayTitle", Culture), new object[] { arg0 });

	public static string WizardGenericServer => resourceManager.GetString("WizardGenericServer", Culture);

	public static string WizardNext => resourceManager.GetString("WizardNext", Culture);

	public static string WizardOutlookPSTFile => resourceManager.GetString("WizardOutlookPSTFile", Culture);

	public static string WizardTitleChangePassword => resourceManager.GetString("WizardTitleChangePassword", Culture);

	public static string WizardTitleNewPassword => resourceManager.GetString("WizardTitleNewPassword", Culture);

	/// <summary>
	/// The members from here on are outside the alphabetical order of those above. Declaration
	/// order has no effect, because each lookup goes only by its key literal.
	/// </summary>
	public static string LicenseExpired => resourceManager.GetString("LicenseExpired", Culture);

	public static string RebuildingSearchIndex => resourceManager.GetString("RebuildingSearchIndex", Culture);

	public static string UpdatingSearchIndex => resourceManager.GetString("UpdatingSearchIndex", Culture);

	/// <summary>
	/// Unlike the others, this member takes typed string parameters and passes them straight to the
	/// three-argument string.Format overload, filling {0}, {1} and {2} in parameter order.
	/// ImportCantBeRunAsAnyWinUser("P", "O", "W") puts P, O and W at those positions, and a null
	/// among them prints as an empty string.
	/// </summary>
	public static string ImportCantBeRunAsAnyWinUser(string profileName, string profileOwner, string windowsUser) => string.Format(resourceManager.GetString("ImportCantBeRunAsAnyWinUser", Culture), profileName, profileOwner, windowsUser);
}
