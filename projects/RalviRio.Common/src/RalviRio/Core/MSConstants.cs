namespace RalviRio.Core
{
	/// <summary>
	/// Names and values the programs share: registry keys, script names, lifetimes.
	/// </summary>
	public static class MSConstants
	{
		/// <summary>
		/// The client's login settings (current user).
		/// </summary>
		public const string RegistryRalviRioLoginKey = @"Software\RalviRio\Login";
		public const string RegistryRalviRioLoginSSLKey = @"Software\RalviRio\Login\SSL";
		public const string RegistryRalviRioLoginHostname = "Hostname";
		public const string RegistryRalviRioLoginAlwaysConnectToThisServer = "AlwaysConnectToThisServer";

		/// <summary>
		/// Internal switches of the server (local machine).
		/// </summary>
		public const string RegistryRalviRioInternal = @"SOFTWARE\RalviRio\Internal";
		public const string RegistryRalviRioInternalLetsEncryptStagingOnly = "LetsEncryptStagingOnly";
		public const string RegistryRalviRioInternalLetsEncryptHeartbeatDelay = "LetsEncryptHeartbeatDelay";

		/// <summary>
		/// Script in the program folder the server runs at its start (its counterpart is ZaldeLioShutdown.bat).
		/// </summary>
		public const string RalvirioStartupScript = "ZaldeLioStartup.bat";

		public const int Microsoft365AppCertificateLifetimeInDays = 730;
		public const string SignedEnvelopeCertificateSubject = "CN=RalviRio Signed Envelope";
		public const int SignedEnvelopeCertificateLifetimeInDays = 3650;
		public const int SessionExpirationInMinutes = 60;
		public const int LuceneIndexVersion = 48;
		public const string PdfASupportEnabledValue = "true";
		public const string YesString = "yes";
	}
}
