/*
 * Bit flags for missing MIME parts; 3 means both data and header are unavailable.
 */
using System;

namespace RalviRio.Common.Mime;

[Flags]
public enum MimeEntityErrors
{
    None = 0,
    DataNotAvailable = 1 << 0,
    HeaderNotAvailable = 1 << 1
}

#nullable restore
