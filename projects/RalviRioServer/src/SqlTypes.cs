/// <summary>
/// Enumerates SQL Server editions and versions, with Unknown as 0 in both.
/// </summary>
internal enum SqlEdition
{
	Unknown = 0,
	Msde = 1,
	Standard = 2,
	Enterprise = 3,
	Express = 4,
}

/// <summary>
/// Values rise with each newer release listed, so comparing two values numerically follows the
/// order shown.
/// </summary>
internal enum SqlServerVersion
{
	Unknown = 0,
	SqlServer2000 = 1,
	SqlServer2005 = 2,
	SqlServer2008 = 3,
	SqlServer2008R2 = 4,
}
