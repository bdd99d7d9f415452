/*
 * Outcomes of a managed worker run, each with a camelCase XmlValue name. The members have implicit
 * values 0 to 7 in declaration order.
 */
namespace RalviRio.Common.WorkerFramework
{
	internal enum ManagedWorkerResultType
	{
		[XmlValue("none")]
		None,
		[XmlValue("succeeded")]
		Succeeded,
		[XmlValue("failed")]
		Failed,
		[XmlValue("cancelled")]
		Cancelled,
		[XmlValue("disconnected")]
		Disconnected,
		[XmlValue("threadAbort")]
		ThreadAbort,
		[XmlValue("completedWithErrors")]
		CompletedWithErrors,
		[XmlValue("completedWithWarnings")]
		CompletedWithWarnings,
	}
}
