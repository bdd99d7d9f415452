using System;
using RalviRio.Common.Types;

/// <summary>
/// Why a file group could not be opened, kept for the file group list.
/// </summary>
internal sealed class FileGroupOpenError
{
	public FileGroupOpenError(Exception ex)
	{
		Kind = ex is KeyManager.KeyManagementException ? FileGroupErrorKind.NoEncryptionKey : FileGroupErrorKind.Undefined;
		Message = ex.Message;
	}

	public FileGroupErrorKind Kind { get; }

	public string Message { get; }
}
