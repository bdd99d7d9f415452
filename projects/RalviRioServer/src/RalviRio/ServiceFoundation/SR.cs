/// <summary>
/// The archive service's messages it names under RalviRio.ServiceFoundation.SR (backup, password change, bulk
/// sending, retention policy state). Each text is its key made readable.
/// </summary>
namespace RalviRio.ServiceFoundation
{
	/// <summary>
	/// Holds fixed English texts. The properties return a literal unchanged, and the methods pass
	/// their arguments to string.Format, which puts each argument's ToString result into its
	/// numbered slot using the current culture. A null argument becomes an empty string there.
	/// </summary>
	internal static class SR
	{
		/// <summary>
		/// Example: passing "Main" returns "Backup backing up DB: Main.", with the period added
		/// after the argument.
		/// </summary>
		public static string BackupBackingUpDB(object arg0) => string.Format("Backup backing up DB: {0}.", arg0);

		public static string BackupBackingUpDBErrors(object arg0) => string.Format("Backup backing up DB errors: {0}.", arg0);

		public static string BackupBackingUpDBSuccess(object arg0) => string.Format("Backup backing up DB success: {0}.", arg0);

		public static string BackupCollectingList => "Backup collecting list.";

		/// <summary>
		/// The three arguments are joined by single spaces in the order given; for example "A", "B"
		/// and 3 give "Backup copying directory: A B 3.".
		/// </summary>
		public static string BackupCopyingDirectory(object arg0, object arg1, object arg2) => string.Format("Backup copying directory: {0} {1} {2}.", arg0, arg1, arg2);

		public static string BackupCopyingFile(object arg0) => string.Format("Backup copying file: {0}.", arg0);

		public static string BackupCreatingRestoreBat => "Backup creating restore bat.";

		public static string BackupCreatingRestoreCsv => "Backup creating restore csv.";

		public static string BackupErrorDirectory(object arg0, object arg1) => string.Format("Backup error directory: {0} {1}.", arg0, arg1);

		/// <summary>
		/// The two arguments appear separated by one space, the first before the second.
		/// </summary>
		public static string BackupErrorFile(object arg0, object arg1) => string.Format("Backup error file: {0} {1}.", arg0, arg1);

		public static string BackupFreezingArchive => "Backup freezing archive.";

		public static string BackupSkippingFile(object arg0) => string.Format("Backup skipping file: {0}.", arg0);

		public static string BackupThawingArchive => "Backup thawing archive.";

		/// <summary>
		/// The argument is formatted as is, so a number such as 8 appears as "Change pwd new too
		/// short: 8.".
		/// </summary>
		public static string ChangePwdNewTooShort(object arg0) => string.Format("Change pwd new too short: {0}.", arg0);

		public static string ChangePwdNewTooSimple => "Change pwd new too simple.";

		public static string MessageSendBulkLimitExceeded => "Message send bulk limit exceeded.";

		public static string RetentionPolicyInvalidArchiveState => "Retention policy invalid archive state.";

		public static string RetentionPolicyInvalidArchiveStateContactAdmin => "Retention policy invalid archive state contact admin.";

		public static string StoreBackupUnsupportedArchiveStoreType => "Store backup unsupported archive store type.";
	}
}
