using System;
using System.Collections.Generic;

/// <summary>
/// What StoreBackup carries through CopyBackupFiles for the whole backup: whether any file failed.
/// </summary>
internal struct BackupStatus
{
	public bool errors;
}

/// <summary>
/// What StoreBackup carries through CopyBackupFiles for its progress and restore list: the progress context, the
/// step reached and the number of steps, and the entries of the restore database (kind 'F' file or 'D' directory,
/// target relative to the backup root, source, file mask).
/// </summary>
internal struct BackupContext
{
	public ProgressContext progressContext;
	public int currentProgress;
	public int progressCount;
	public List<Tuple<char, string, string, string>> restoreDatabase;
}

/// <summary>
/// Whether a backup writes to the terminal and has written its abort notice there already (WriteAbortOnce).
/// </summary>
internal struct TerminalOutputState
{
	public bool doTerminalOutput;
	public bool abortWritten;
}
