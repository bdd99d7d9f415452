/*
 * Outcome of a managed worker run, with XML names. None is 0 and so the default; the last two mark
 * runs that completed but reported errors or warnings.
 */
namespace RalviRio.Common.WorkerFramework;

public enum ManagedWorkerResultType
{
    [XmlValue("none")]
    None = 0,

    [XmlValue("succeeded")]
    Succeeded = 1,

    [XmlValue("failed")]
    Failed = 2,

    [XmlValue("cancelled")]
    Cancelled = 3,

    [XmlValue("disconnected")]
    Disconnected = 4,

    [XmlValue("threadAbort")]
    ThreadAbort = 5,

    [XmlValue("completedWithErrors")]
    CompletedWithErrors = 6,

    [XmlValue("completedWithWarnings")]
    CompletedWithWarnings = 7
}
#nullable restore
