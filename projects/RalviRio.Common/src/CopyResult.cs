/// <summary>
/// What became of one item a worker processed.
/// </summary>
public enum CopyResult
{
    Archived,
    Copied,
    Processed,
    ProcessedArchive,
    Error,
    SkippedAlreadyArchived,
    SkippedFilterGeneric,
    SkippedFilterCutoffDate,
    SkippedFilterCutoffBeforeDate,
    SkippedFilterUnread,
    SkippedUnmappable,
    SkippedInvalidSignature,
    SkippedEWSInconvertibleToMime,
    SkippedEWSItemNotFound,
    SkippedEWSVirusDetected,
    SkippedGraphConversionFailed,
    SkippedGraphErrorItemNotFound,
}
