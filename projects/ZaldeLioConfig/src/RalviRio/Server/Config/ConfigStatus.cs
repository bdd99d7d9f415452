using System;

namespace RalviRio.Server.Config
{
    /// <summary>
    /// Combinable status flags; the value 3 means modified and needing recovery at once.
    /// </summary>
    [Flags]
    public enum ConfigStatus
    {
        None = 0,
        ConfigModified = 1,
        NeedsRecovery = 2
    }
}
