namespace RalviRio.RestApi.Models
{
	/// <summary>
	/// The priority a REST API search asks for.
	/// </summary>
	internal enum PriorityEnum
	{
		NotSpecified,
		Low,
		Normal,
		High
	}
}
