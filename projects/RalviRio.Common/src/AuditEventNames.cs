using RalviRio.Common.Types;

/// <summary>
/// The global property that switches the auditing of an event type on ("1"). It lies under "compliance.", so
/// changing it is audited as a change of the compliance settings.
/// </summary>
internal static class AuditEventNames
{
	public static string FromAuditEventType(AuditEventType eventType)
	{
		return "compliance.auditEvent." + eventType;
	}
}
