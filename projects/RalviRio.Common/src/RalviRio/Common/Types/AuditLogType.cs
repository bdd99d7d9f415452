/*
 * Audit log targets: None, EventLog or FileSystem.
 */
namespace RalviRio.Common.Types
{
	public enum AuditLogType
	{
		None,

		EventLog,

		FileSystem,
	}
}
