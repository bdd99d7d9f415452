/*
 * Outcomes of a managed worker, each tagged with a camelCase ValueLabel string. None is zero, so a
 * default value means no result.
 */
namespace RalviRio.Common.WorkerFramework
{
    public enum ManagedWorkerResultType
    {
        [ValueLabel("none")]
        None = 0,
        [ValueLabel("succeeded")]
        Succeeded = 1,
        [ValueLabel("failed")]
        Failed = 2,
        [ValueLabel("cancelled")]
        Cancelled = 3,
        [ValueLabel("disconnected")]
        Disconnected = 4,
        [ValueLabel("threadAbort")]
        ThreadAbort = 5,
        /// <summary>
        /// Two completed variants separate runs that finished with errors from runs that finished
        /// with warnings.
        /// </summary>
        [ValueLabel("completedWithErrors")]
        CompletedWithErrors = 6,
        [ValueLabel("completedWithWarnings")]
        CompletedWithWarnings = 7
    }
}
