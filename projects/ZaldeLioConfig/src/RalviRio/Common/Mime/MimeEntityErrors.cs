using System;

namespace RalviRio.Common.Mime
{
    /// <summary>
    /// Combinable MIME error flags; the value 3 means both data and header are unavailable.
    /// </summary>
    [Flags]
    internal enum MimeEntityErrors
    {
        None = 0,
        DataNotAvailable = 1,
        HeaderNotAvailable = 2
    }
}
