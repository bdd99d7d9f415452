namespace RalviRio.Common.Types
{
	internal enum AuditLogType
	{
		None,

		EventLog,

		FileSystem,
	}
}
