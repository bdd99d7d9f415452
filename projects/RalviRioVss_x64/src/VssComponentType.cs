/*
 * Component kinds with explicit values; Undefined is 0, so an unset ComponentType reads as
 * Undefined.
 */
namespace RalviRio.Vss
{
	public enum VssComponentType
	{
		Undefined = 0,

		Database = 1,

		FileGroup = 2
	}
}
