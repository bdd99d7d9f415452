/*
 * Exposes the password dialog's localized strings from the RalviRio.Client.Resources2 resource
 * set. Each property looks up its own name as the key in one shared ResourceManager, under
 * Culture. The one method formats its looked-up text with a single argument.
 */
using System.Globalization;
using System.Resources;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
///   (Written from the members its callers read; resx/RalviRio.Client.Resources2.resx.)
/// </summary>
internal static class Resources2
{
	/// <summary>
	/// Created once, reading the named resource set from this class's assembly.
	/// </summary>
	private static readonly ResourceManager resourceManager = new ResourceManager("RalviRio.Client.Resources2", typeof(Resources2).Assembly);

	/// <summary>
	/// When Culture is null, GetString uses the current UI culture.
	/// </summary>
	public static CultureInfo Culture { get; set; }

	public static string InvalidPassword => resourceManager.GetString("InvalidPassword", Culture);

	/// <summary>
	/// string.Format fills the text's first placeholder with arg0. If the key is missing, the null
	/// format makes string.Format throw.
	/// </summary>
	public static string PasswordDialogConfirmDeleteAppPassword(object arg0) => string.Format(resourceManager.GetString("PasswordDialogConfirmDeleteAppPassword", Culture), new object[] { arg0 });

	public static string PasswordDialogManagePasswordsTitle => resourceManager.GetString("PasswordDialogManagePasswordsTitle", Culture);

	public static string PasswordDialogNewPassword => resourceManager.GetString("PasswordDialogNewPassword", Culture);

	public static string PasswordDialogNoMatch => resourceManager.GetString("PasswordDialogNoMatch", Culture);

	public static string PasswordDialogOldPassword => resourceManager.GetString("PasswordDialogOldPassword", Culture);

	public static string PasswordDialogPassword => resourceManager.GetString("PasswordDialogPassword", Culture);

	public static string PasswordDialogRepeatPassword => resourceManager.GetString("PasswordDialogRepeatPassword", Culture);

	public static string PasswordDialogSucceeded => resourceManager.GetString("PasswordDialogSucceeded", Culture);
}
