/*
 * The report a finished worker leaves (WorkerResultAdd stores it with the worker's result,
 * WorkerResultDownloadReport reads it back, the worker status shows its result message): the
 * profile's name, how the work ended, the result message and the messages written on the way.
 * Stored as UTF-8 JSON. The client calls it WorkerReport.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using RalviRio.Common.WorkerFramework;

[JsonObject(MemberSerialization.OptIn)]
public sealed class WorkerResultReport
{
	[JsonProperty("profileName")]
	public string ProfileName { get; set; }

	[JsonProperty("resultType")]
	internal ManagedWorkerResultType ResultType { get; set; }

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
