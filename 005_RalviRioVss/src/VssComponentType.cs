namespace RalviRio.Vss
{
	public enum VssComponentType
	{
		Undefined = 0,

		Database = 1,

		Filegroup = 2
	}
}
