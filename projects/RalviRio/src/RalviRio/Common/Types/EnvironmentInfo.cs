namespace RalviRio.Common.Types {

	/// <summary>
	/// What the server tells about itself: its product, its instance in a cloud (service provider edition) and where
	/// it writes the audit log.
	/// </summary>
	public class EnvironmentInfo {

		public ProductType ProductType { get; set; }

		/// <summary>
		/// The instance of a service provider edition, otherwise null.
		/// </summary>
		public string CloudInstanceID { get; set; }

		public global::LogDestination AuditLogType { get; set; }
	}
}
