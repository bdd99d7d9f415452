/*
 * The report a finished worker leaves (WorkerResultAdd stores it with the worker's result,
 * WorkerResultDownloadReport reads it back, the worker status shows its result message): the
 * profile's name, how the work ended, the result message and the messages written on the way.
 * Stored as UTF-8 JSON. The client calls it WorkerReport.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using RalviRio.Common.WorkerFramework;

[JsonObject(MemberSerialization.OptIn)]
public sealed class WorkerResultReport
{
	public WorkerResultReport()
	{
	}

	/// <summary>
	/// The report of a finished worker: its profile, result and messages (each as its text).
	/// </summary>
	public WorkerResultReport(IWorkerReport report)
	{
		ProfileName = report.ProfileName;
		ResultType = report.ResultType;
		ResultMessage = report.ResultMessage;
		Messages = report.GetMessages().Select(m => m.Text).ToList();
	}

	[JsonProperty("profileName")]
	public string ProfileName { get; set; }

	[JsonProperty("resultType")]
	public ManagedWorkerResultType ResultType { get; set; }

	[JsonProperty("resultMessage")]
	public string ResultMessage { get; set; }

	[JsonProperty("messages")]
	public List<string> Messages { get; set; } = new List<string>();

	public byte[] StorageSerialize()
	{
		return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
	}

	public static WorkerResultReport StorageDeserialize(byte[] data)
	{
		return JsonConvert.DeserializeObject<WorkerResultReport>(Encoding.UTF8.GetString(data));
	}
}
