/*
 * Combinable store feature flags, each a distinct bit, as returned by IRalviRio.SupportMask.
 */
using System;

[Flags]
internal enum StoreCapabilities
{
    None = 0,
    RandomAccess = 1,
    InboxFolderDetection = 2,
    MapiBased = 4,
    Purge = 8,
    StoreHints = 16,
    ReadOnlyFolders = 32
}
