/*
 * Registers the multi-mailbox import connector with a fixed internal name and image key and a
 * localized display name, and builds batch import profiles for a given server context.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RalviRio.Common.Types;
using RalviRio.Connectors.ExportCommon;
using SR = RalviRio.Connectors.MultiMailbox.SR;

internal sealed class MultiMailboxConnector : Connector
{
	public override String GetInternalName()
	{
		return "MultiMailbox";
	}

	public override String GetDisplayName()
	{
		return SR.DisplayName;
	}

	public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
	{
		return new MDaemonBatchImportProfile(host);
	}

	public override String GetImageKey()
	{
		return "GlobeDown";
	}
}
