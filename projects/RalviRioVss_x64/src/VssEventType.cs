/*
 * Phase names numbered up from None at zero; Abort comes last, at eleven.
 */
namespace RalviRio.Vss
{
	public enum VssEventType
	{
		None,

		Identify,
		
		PrepareBackup,
		
		PrepareSnapshot,
		
		Freeze,
		
		Thaw,
		
		PostSnapshot,
		
		BackupComplete,

		BackupShutdown,
		
		PreRestore,
		
		PostRestore,

		Abort
	}
}
