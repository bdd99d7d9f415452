/*
 * Turns each audit event into a text entry in the Windows event log, with the event's English
 * description followed by tab-separated header and property lines. Failures to write to the event
 * log are logged and the text goes to Logger instead of being thrown. Reading events, deleting log
 * files and finding the oldest log file throw NotSupportedException, and the file list is empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using RalviRio.Common.Types;

/// <summary>
/// An <see cref="IAuditLogStore"/> that writes audit information to the Windows event log.
/// </summary>
internal sealed class WindowsEventLogAuditLogProvider : IAuditLogStore, IDisposable
{
	/// <summary>
	/// Holds no resources, so there is nothing to release.
	/// </summary>
	void IDisposable.Dispose()
	{
	}

	void IAuditLogStore.WriteEvent(DateTime timestamp, string eventType, string userName, bool success, string[] propertyNames, string[] propertyValues)
	{
		if (userName == null)
		{
			throw new ArgumentNullException("userName");
		}
		if (propertyNames == null)
		{
			throw new ArgumentNullException("propertyNames");
		}
		if (propertyValues == null)
		{
			throw new ArgumentNullException("propertyValues");
		}
		// Names and values must pair one to one; a mismatch is rejected before anything is
		// written.
		if (propertyValues.Length != propertyNames.Length)
		{
			throw new ArgumentOutOfRangeException("propertyValues");
		}

		var builder = new StringBuilder();
		// eventType must be the name of an AuditEventType member, or Enum.Parse throws before
		// anything is written.
		builder.AppendLine(AuditEventCatalog.Get((AuditEventType)Enum.Parse(typeof(AuditEventType), eventType)).DescriptionEN);
		builder.AppendLine();

		builder.AppendLine("OriginalTimestamp:\t" + timestamp.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
		builder.AppendLine("IdentityUserName:\t" + userName);
		builder.AppendLine("ActivityType:\t" + eventType + " " + (success ? "(Success)" : "(Failure)") );

		for (var i = 0; i < propertyNames.Length; i++)
		{
			// A null value is written as an empty string.
			builder.AppendLine(propertyNames[i].ToString() + ":\t" + (propertyValues[i] ?? String.Empty));
		}

		try
		{
			// Successful events are written as Information entries and failed ones as Error
			// entries, with event ID 0.
			EventLogWriter.WriteEntry(EventLogWriter.GetSourceName("Auditing"), builder.ToString(), success ? EventLogEntryType.Information : EventLogEntryType.Error, 0);
		}
		catch (Exception ex)
		{
			// A write failure does not reach the caller; the exception and the full entry text go
			// to Logger instead.
			Logger.Exception("WindowsEventLogAuditLogProvider.WriteEvent", ex);
			Logger.Info("Audit $ $", new object[] { success, builder.ToString() });
		}
	}

	void IAuditLogStore.ReadEvents(DateTime fromTimestampIncluding, DateTime toTimestampExcluding, string filterEventType, string filterUserName, bool? filterSuccess, Func<AuditEventRecord, bool> callback)
	{
		throw new NotSupportedException("The Windows event log provider does not support reading events.");
	}

	AuditLogFile[] IAuditLogStore.GetFileList()
	{
		// Returns an empty array because this provider keeps no log files.
		return new AuditLogFile[0];
	}

	public IEnumerable<(string FilePath, Exception FailureException)> DeleteLogFilesFor(DateTime date)
	{
		throw new NotSupportedException("The Windows event log provider does not have log files.");
	}

	public DateTime GetOldestLogFileDate()
	{
		throw new NotSupportedException("The Windows event log provider does not have log files.");
	}
}
