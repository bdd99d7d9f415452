/*
 * Abstracts audit log storage. It writes events with parallel property-name and property-value
 * arrays, reads events by time window and filters through a callback, and lists or deletes log
 * files. The store is disposable.
 */
using System;
using System.Collections.Generic;

internal interface IAuditLogStore : System.IDisposable
{
	void WriteEvent(DateTime timestamp, string eventType, string userName, bool success, string[] propertyNames, string[] propertyValues);

	void ReadEvents(
		DateTime fromTimestampIncluding,
		DateTime toTimestampExcluding,
		string filterEventType,
		string filterUserName,
		bool? filterSuccess,
		Func<AuditEventRecord, bool> callback);

	IEnumerable<(string FilePath, Exception FailureException)> DeleteLogFilesFor(DateTime date);

	DateTime GetOldestLogFileDate();

	AuditLogFile[] GetFileList();
}
