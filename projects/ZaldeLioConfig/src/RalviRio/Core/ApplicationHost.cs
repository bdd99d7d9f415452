namespace RalviRio.Core
{
	/// <summary>
	/// The server installation the configuration program works on: its data directory as the
	/// server's configuration names it; before one is set (a fresh installation), the folder
	/// "Data" beside the programs (plainest default; the server itself starts only once one is set).
	/// </summary>
	public sealed class ApplicationHost
	{
		public static ApplicationHost Instance { get; } = new ApplicationHost();

		private ApplicationHost()
		{
		}

		public string DataDirectory
		{
			get { return ServerConfiguration.Instance.DataDirectory ?? System.IO.Path.Combine( MSEnv.AppDir, "Data" ); }
		}
	}
}
