/*
 * Registers the Exchange journal source under a fixed internal name and image key, and builds an
 * ExchangeJournalImportProfile bound to the given server context.
 */
using RalviRio.Common;

internal sealed class ExchangeJournalConnector : Connector
{
	public override string GetInternalName()
	{
		return "Exchange Journal";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.ExchangeJournal.SR.DisplayName;
	}

	public override string GetImageKey()
	{
		return "Exchange";
	}

	public override ImportProfile2 CreateImportProfile(IServerContext host)
	{
		return new ExchangeJournalImportProfile(host);
	}
}
