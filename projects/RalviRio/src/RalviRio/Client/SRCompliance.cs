/*
 * Exposes localized strings from the RalviRio.Client.SRCompliance resource set. The keys cover
 * admin preview, the audit log, auditor creation, confirmations, legal hold, retention policies
 * and the password policy. Each property looks up its own name as the key in one shared
 * ResourceManager under the optional Culture. The two methods pass the looked-up text to
 * string.Format with their arguments. Missing keys give null from the properties.
 */
using System.Globalization;
using System.Resources;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
///   (Written from the members its callers read; resx/RalviRio.Client.SRCompliance.resx.)
/// </summary>
internal static class SRCompliance
{
	/// <summary>
	/// Created once for the process from this class's assembly; every member reads through it.
	/// </summary>
	private static readonly ResourceManager resourceManager = new ResourceManager("RalviRio.Client.SRCompliance", typeof(SRCompliance).Assembly);

	/// <summary>
	/// Null leaves the choice of culture to ResourceManager, which then uses the current UI
	/// culture.
	/// </summary>
	public static CultureInfo Culture { get; set; }

	/// <summary>
	/// Four admin preview keys: Block, Blocked, NotBlocked and Unblock.
	/// </summary>
	public static string AdminPreviewBlock => resourceManager.GetString("AdminPreviewBlock", Culture);

	public static string AdminPreviewBlocked => resourceManager.GetString("AdminPreviewBlocked", Culture);

	public static string AdminPreviewNotBlocked => resourceManager.GetString("AdminPreviewNotBlocked", Culture);

	public static string AdminPreviewUnblock => resourceManager.GetString("AdminPreviewUnblock", Culture);

	/// <summary>
	/// Audit log strings: all event types, an invalid maximum result count, an incomplete result
	/// and retrieval in progress.
	/// </summary>
	public static string AuditLogAllEventTypes => resourceManager.GetString("AuditLogAllEventTypes", Culture);

	public static string AuditLogInvalidMaxResults => resourceManager.GetString("AuditLogInvalidMaxResults", Culture);

	public static string AuditLogResultIncomplete => resourceManager.GetString("AuditLogResultIncomplete", Culture);

	public static string AuditLogRetrieving => resourceManager.GetString("AuditLogRetrieving", Culture);

	/// <summary>
	/// Title and user name label of auditor creation; CreateAuditorSuccess below formats its text
	/// with one argument.
	/// </summary>
	public static string AuditorCreateTitle => resourceManager.GetString("AuditorCreateTitle", Culture);

	public static string AuditorCreateUserName => resourceManager.GetString("AuditorCreateUserName", Culture);

	/// <summary>
	/// Each Confirm key has a twin ending in WithPassword. The two are separate resources, and the
	/// caller picks which one to show.
	/// </summary>
	public static string ConfirmBlockAdminAccess => resourceManager.GetString("ConfirmBlockAdminAccess", Culture);

	public static string ConfirmBlockAdminAccessWithPassword => resourceManager.GetString("ConfirmBlockAdminAccessWithPassword", Culture);

	public static string ConfirmPasswordPolicyDisable => resourceManager.GetString("ConfirmPasswordPolicyDisable", Culture);

	public static string ConfirmPasswordPolicyDisableWithPassword => resourceManager.GetString("ConfirmPasswordPolicyDisableWithPassword", Culture);

	public static string ConfirmPasswordPolicyEnable => resourceManager.GetString("ConfirmPasswordPolicyEnable", Culture);

	public static string ConfirmPasswordPolicyEnableWithPassword => resourceManager.GetString("ConfirmPasswordPolicyEnableWithPassword", Culture);

	public static string ConfirmUnblockAdminAccess => resourceManager.GetString("ConfirmUnblockAdminAccess", Culture);

	public static string ConfirmUnblockAdminAccessWithPassword => resourceManager.GetString("ConfirmUnblockAdminAccessWithPassword", Culture);

	/// <summary>
	/// Fills the first placeholder of the CreateAuditorSuccess text with arg0.
	/// </summary>
	public static string CreateAuditorSuccess(object arg0) => string.Format(resourceManager.GetString("CreateAuditorSuccess", Culture), new object[] { arg0 });

	/// <summary>
	/// Legal hold keys come in action and state pairs: Disable and Disabled, Enable and Enabled.
	/// </summary>
	public static string GlobalLegalHoldDisable => resourceManager.GetString("GlobalLegalHoldDisable", Culture);

	public static string GlobalLegalHoldDisabled => resourceManager.GetString("GlobalLegalHoldDisabled", Culture);

	public static string GlobalLegalHoldEnable => resourceManager.GetString("GlobalLegalHoldEnable", Culture);

	public static string GlobalLegalHoldEnabled => resourceManager.GetString("GlobalLegalHoldEnabled", Culture);

	public static string GlobalRetentionPoliciesDescription => resourceManager.GetString("GlobalRetentionPoliciesDescription", Culture);

	/// <summary>
	/// Three arguments fill the first three placeholders in order. With no policies, the separate
	/// NoPolicies text below applies instead.
	/// </summary>
	public static string GlobalRetentionPoliciesStatistics(object arg0, object arg1, object arg2) => string.Format(resourceManager.GetString("GlobalRetentionPoliciesStatistics", Culture), new object[] { arg0, arg1, arg2 });

	public static string GlobalRetentionPoliciesStatisticsNoPolicies => resourceManager.GetString("GlobalRetentionPoliciesStatisticsNoPolicies", Culture);

	public static string GlobalRetentionPoliciesWillNotBeProcessed => resourceManager.GetString("GlobalRetentionPoliciesWillNotBeProcessed", Culture);

	/// <summary>
	/// Password policy keys mirror the legal hold pairs: Disable and Disabled, Enable and Enabled.
	/// </summary>
	public static string PasswordPolicyDisable => resourceManager.GetString("PasswordPolicyDisable", Culture);

	public static string PasswordPolicyDisabled => resourceManager.GetString("PasswordPolicyDisabled", Culture);

	public static string PasswordPolicyEnable => resourceManager.GetString("PasswordPolicyEnable", Culture);

	public static string PasswordPolicyEnabled => resourceManager.GetString("PasswordPolicyEnabled", Culture);

	/// <summary>
	/// A plain text lookup like the others, despite standing apart from the Confirm group.
	/// </summary>
	public static string ConfirmChangeAuditing => resourceManager.GetString("ConfirmChangeAuditing", Culture);
}
