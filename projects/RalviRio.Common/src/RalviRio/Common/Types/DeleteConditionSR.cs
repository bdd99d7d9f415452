/*
 * Supplies fixed English texts for delete conditions: each property returns a constant label, and
 * three methods build text by joining their arguments into a fixed prefix.
 */
namespace RalviRio.Common.Types
{
	/// <summary>
	/// Texts of the delete conditions (the resource file is not in the first commit; each text is its key made readable).
	/// </summary>
	public static class DeleteConditionSR
	{
		public static string DeleteFlaggedMails_CheckboxText
		{
			get { return "Delete flagged mails"; }
		}

		public static string DeleteFlaggedMails_SummaryText
		{
			get { return "Delete flagged mails summary"; }
		}

		public static string DeleteFollowUpMails_CheckboxText
		{
			get { return "Delete follow up mails"; }
		}

		public static string DeleteFollowUpMails_SummaryText
		{
			get { return "Delete follow up mails summary"; }
		}

		public static string DeleteConditionNone
		{
			get { return "Delete condition none"; }
		}

		public static string DeleteConditionImmediatelyAfterImport
		{
			get { return "Delete condition immediately after import"; }
		}

		public static string DeleteConditionAtLeastAfterImport(int number, RalviRio.Common.Types.DateInterval interval)
		{
			// The interval is joined through its ToString, so (3, DateInterval.Month) gives
			// "Delete condition at least after import: 3 Month".
			return "Delete condition at least after import: " + number + " " + interval;
		}

		public static string DeleteConditionIfOlderThan(int number, RalviRio.Common.Types.DateInterval interval)
		{
			return "Delete condition if older than: " + number + " " + interval;
		}

		/// <summary>
		/// Concatenation turns a null argument into nothing, so (condition "X", name null) yields
		/// "Delete condition format: X ()".
		/// </summary>
		public static string DeleteConditionFormat(string condition, string mailboxDisplayName)
		{
			return "Delete condition format: " + condition + " (" + mailboxDisplayName + ")";
		}
	}
}
