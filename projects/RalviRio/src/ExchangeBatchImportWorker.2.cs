/*
 * Runs the batch Exchange import and, when the profile asks for directory sync, synchronizes
 * through ExchangeAutodiscovery before the per-user profiles are built.
 */
using System.Diagnostics.CodeAnalysis;

internal sealed class ExchangeBatchImportWorker : BatchImportWorker
{
	private ExchangeBatchImportProfile exchangeBatchImportProfile;

	public ExchangeBatchImportWorker(ExchangeBatchImportProfile exchangeBatchImportProfile)
		: base(exchangeBatchImportProfile)
	{
		this.exchangeBatchImportProfile = exchangeBatchImportProfile;
	}

	protected override void BeforeCreateImportProfiles()
	{
		base.BeforeCreateImportProfiles();
		// The base step runs first, then the sync.
		if (exchangeBatchImportProfile.PerformDirectorySync) {
			ExchangeAutodiscovery.Synchronize(exchangeBatchImportProfile.ProfileHost.Service);
		}
	}
}
