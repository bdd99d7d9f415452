/// <summary>
/// The operation an MSRC archive (a request or response of the MAPI service) carries; an archive not yet given
/// one has none.
/// </summary>
internal enum ArchiveOperationType
{
    MSRC_ARC_TYPE_NOTYPE = 0,
}
