/// <summary>
/// Registers SqlServerFileGroupProvider with FileGroup2 under "SQLServer", then logs that it did.
/// </summary>
internal static class SqlServerFileGroupRegistration
{
	public static void Initialize()
	{
		FileGroup2.Register<SqlServerFileGroupProvider>("SQLServer");

		Logger.Info("Registering SqlServer Filegroups");
	}
}
