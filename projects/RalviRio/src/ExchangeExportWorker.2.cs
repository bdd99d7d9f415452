/*
 * Runs exports for an Exchange export profile and keeps a typed reference to it alongside the base
 * worker.
 */
using System.Diagnostics.CodeAnalysis;

internal sealed class ExchangeExportWorker : ExportWorkerBase
{
	private ExchangeExportProfile exchangeExportProfile;

	public ExchangeExportWorker(ExchangeExportProfile exchangeExportProfile)
		: base(exchangeExportProfile)
	{
		this.exchangeExportProfile = exchangeExportProfile;
	}
}
