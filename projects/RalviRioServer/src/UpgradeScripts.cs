/*
 * Reads the text of versioned upgrade SQL scripts that are embedded as assembly resources.
 */
using System.IO;
using System.Reflection;

internal static class UpgradeScripts
{
	private const string UpdateScriptBaseFileName = "SqlServerUpgrade";

	public const string SqlScriptsNamespace = "RalviRio.FileGroups.SqlServer.SQL";

	public static void BeforeCommit(SqlServerFileGroupDatabase db, DatabaseTransaction tx, object obj, string upgradingVersion)
	{
	}

	public static void AfterCommit(SqlServerFileGroupDatabase db, string upgradingVersion)
	{
	}

	public static string GetSQLScript(Assembly sqlAssembly, string sqlNamespace, string currentVersion)
	{
		try
		{
			// With the SQL namespace and version "5", the resource name is
			// "RalviRio.FileGroups.SqlServer.SQL.SqlServerUpgrade5.sql". A missing resource gives
			// a null stream, the reader then throws, and the catch returns null.
			using (var tableStream = sqlAssembly.GetManifestResourceStream(sqlNamespace + "." + UpdateScriptBaseFileName + currentVersion + ".sql"))
			{
				return new StreamReader(tableStream, System.Text.Encoding.Default).ReadToEnd();
			}
		}
		catch
		{
			return null;
		}
	}
}
