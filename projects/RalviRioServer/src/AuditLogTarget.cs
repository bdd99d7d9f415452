/*
 * Describes where audit records go, either the event log or a directory on disk. The constructor
 * is private, so instances come only from the static factories. Create maps a configured type to a
 * target and throws for None or for any value it does not handle.
 */
using System;
using System.IO;
using RalviRio.Common.Types;

internal sealed class AuditLogTarget
{
	private AuditLogType _type;

	private string _path;

	private AuditLogTarget()
	{
	}

	private static AuditLogTarget CreateEventLog()
	{
		return new AuditLogTarget
		{
			_type = AuditLogType.EventLog
		};
	}

	public static AuditLogTarget CreateFileSystem(string path)
	{
		return new AuditLogTarget
		{
			_type = AuditLogType.FileSystem,
			_path = path
		};
	}

	public AuditLogType Type => _type;

	public string Path => _path;

	public static AuditLogTarget Create(AuditLogType auditLogType, string dataDirectory)
	{
		switch (auditLogType)
		{
		case AuditLogType.None:
			throw new Exception("No audit log type or an invalid audit log type has been specified.");
		case AuditLogType.EventLog:
			return CreateEventLog();
		case AuditLogType.FileSystem:
			// A data directory that normalizes to null is rejected. Otherwise records go to its
			// "Audit Log" subfolder.
			if (StringNormalizer.Normalize(dataDirectory) == null)
			{
				throw new ArgumentNullException("dataDirectory");
			}
			return CreateFileSystem(System.IO.Path.Combine(dataDirectory, "Audit Log"));
		default:
			throw new Exception("No audit log type or an invalid audit log type has been specified.");
		}
	}
}
