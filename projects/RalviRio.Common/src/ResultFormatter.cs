/*
 * Maps each ManagedWorkerResultType to a localized string from SR, in a long form and a short
 * form. WorkerResult uses the long form as its initial Message. Both switches cover the same seven
 * kinds and return null for any other value, so a result built with such a value starts with a
 * null Message.
 */
using RalviRio.Common;
using RalviRio.Common.WorkerFramework;

internal static class ResultFormatter
{
    public static string Format(ManagedWorkerResultType type)
    {
        switch (type)
        {
            case ManagedWorkerResultType.Succeeded:
                return SR.MWS_Succeeded;
            case ManagedWorkerResultType.Failed:
                return SR.MWS_Failed;
            case ManagedWorkerResultType.Cancelled:
                return SR.MWS_Cancelled;
            case ManagedWorkerResultType.Disconnected:
                return SR.MWS_Disconnected;
            case ManagedWorkerResultType.ThreadAbort:
                return SR.MWS_ThreadAbort;
            case ManagedWorkerResultType.CompletedWithErrors:
                return SR.MWS_CompletedWithErrors;
            case ManagedWorkerResultType.CompletedWithWarnings:
                return SR.MWS_CompletedWithWarnings;
            default:
                return null;
        }
    }

    /// <summary>
    /// Lists the same kinds as Format; a new kind has to be added to both switches to keep the long
    /// and short texts in step.
    /// </summary>
    public static string FormatShort(this ManagedWorkerResultType type)
    {
        switch (type)
        {
            case ManagedWorkerResultType.Succeeded:
                return SR.MWS_Short_Succeeded;
            case ManagedWorkerResultType.Failed:
                return SR.MWS_Short_Failed;
            case ManagedWorkerResultType.Cancelled:
                return SR.MWS_Short_Cancelled;
            case ManagedWorkerResultType.Disconnected:
                return SR.MWS_Short_Disconnected;
            case ManagedWorkerResultType.ThreadAbort:
                return SR.MWS_Short_ThreadAbort;
            case ManagedWorkerResultType.CompletedWithErrors:
                return SR.MWS_Short_CompletedWithErrors;
            case ManagedWorkerResultType.CompletedWithWarnings:
                return SR.MWS_Short_CompletedWithWarnings;
            default:
                return null;
        }
    }
}
