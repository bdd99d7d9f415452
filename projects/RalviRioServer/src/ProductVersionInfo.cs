/// <summary>
/// Holds a SQL Server edition and version pair, exposed through Editon and Version.
/// </summary>
internal sealed class ProductVersionInfo
{
	private SqlEdition edition;
	private SqlServerVersion version;
	public SqlEdition Editon { get => edition; set => edition = value; }
	public SqlServerVersion Version { get => version; set => version = value; }
}
