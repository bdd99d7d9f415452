/*
 * Turns a set of retention policy error flags into dashboard texts. GetTexts checks each flag in a
 * fixed order and yields one localized string for each flag that is set, so the caller gets zero
 * or more texts in that order.
 */
using System.Collections.Generic;

/// <summary>
/// The texts telling why the retention policies can't run, one for each reason set (the dashboard's texts).
/// </summary>
internal static class ErrorTextProvider
{
	/// <summary>
	/// This is an iterator, so no flag is checked until the result is enumerated. A value with no
	/// flags set yields an empty sequence.
	/// </summary>
	public static IEnumerable<string> GetTexts(RetentionPolicyErrors errors)
	{
		// NoArchiveStores and ArchiveStoreError both map to the same stores error text.
		if (errors.IsSet(RetentionPolicyErrors.NoArchiveStores))
			yield return SR.DashboardMsgRetentionPoliciesStoresError;
		if (errors.IsSet(RetentionPolicyErrors.ArchiveStoreDisabled))
			yield return SR.DashboardMsgRetentionPoliciesStoresDisabled;
		if (errors.IsSet(RetentionPolicyErrors.ArchiveStoreWriteProtected))
			yield return SR.DashboardMsgRetentionPoliciesStoresWriteProtected;
		if (errors.IsSet(RetentionPolicyErrors.ArchiveStoreNeedsUpgrade))
			yield return SR.DashboardMsgRetentionPoliciesStoresNeedsUpgrade;
		if (errors.IsSet(RetentionPolicyErrors.ArchiveStoreError))
			yield return SR.DashboardMsgRetentionPoliciesStoresError;
		if (errors.IsSet(RetentionPolicyErrors.IndexNeedsRebuild))
			yield return SR.DashboardMsgRetentionPoliciesIndexNeedsRebuild;
		if (errors.IsSet(RetentionPolicyErrors.InvalidSearchCriteria))
			yield return SR.DashboardMsgRetentionPoliciesInvalidSearchCriteria(null);
	}
}
