namespace RalviRio.Common.Types {
	/// <summary>
	/// A value of the server's session contract (IRalviRioApi) as the client receives it: the profile an automatic
	/// configuration found, and whether the server's certificate failed validation on the way.
	/// </summary>
	public class EwsAutoConfig {
		public EwsAutoConfig() {
		}

		public EwsAutoConfig(ProfileInfo profileInfo, bool hasSSLPolicyError) {
			ProfileInfo = profileInfo;
			HasSSLPolicyError = hasSSLPolicyError;
		}

		public ProfileInfo ProfileInfo { get; set; }

		public bool HasSSLPolicyError { get; set; }
	}
}
