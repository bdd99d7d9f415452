/// <summary>
/// Message kinds on an archive channel: a call, a result or an exception.
/// </summary>
internal enum ArchiveMessageKind
{
    CALL = 0,
    RESULT = 1,
    EXCEPTION = 2
}
