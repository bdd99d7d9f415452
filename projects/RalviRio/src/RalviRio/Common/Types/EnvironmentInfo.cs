namespace RalviRio.Common.Types {

	/// <summary>
	/// What the server tells about itself: product, instance, audit log.
	/// </summary>
	public class EnvironmentInfo {
	}
}
