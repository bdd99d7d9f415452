namespace RalviRio.Core
{
	/// <summary>
	/// Finds the server program, which is installed beside the configuration program.
	/// </summary>
	public static class ServerLocator
	{
		public const string ServerExecutableName = "RalviRioServer.exe";

		public static string GetServerExecutablePath()
		{
			return System.IO.Path.Combine( MSEnv.AppDir, ServerExecutableName );
		}
	}
}
