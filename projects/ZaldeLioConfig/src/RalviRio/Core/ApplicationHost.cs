namespace RalviRio.Core
{
	/// <summary>
	/// The server installation the configuration program works on: its data directory as the
	/// server's configuration names it.
	/// </summary>
	public sealed class ApplicationHost
	{
		public static ApplicationHost Instance { get; } = new ApplicationHost();

		private ApplicationHost()
		{
		}

		public string DataDirectory
		{
			get { return ServerConfiguration.Instance.DataDirectory; }
		}
	}
}
