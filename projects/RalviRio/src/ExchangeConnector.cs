/*
 * Provides the Exchange connector: its internal name and image key, localized display strings, and
 * factories for single, batch and export profiles bound to a host.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RalviRio.Common.Types;
using RalviRio.Connectors.ExportCommon;

using SR = RalviRio.Connectors.Exchange.SR;
using RalviRio.Core;

internal sealed class ExchangeConnector : Connector
{
	private ImportProfilePresets importProfilePresets;

	/// <summary>
	/// The parameterless constructor uses no presets, while the other constructor passes the given
	/// presets to each single import profile it creates.
	/// </summary>
	public ExchangeConnector()
	{
		importProfilePresets = ImportProfilePresets.None;
	}

	public ExchangeConnector(ImportProfilePresets importProfilePresets)
	{
		this.importProfilePresets = importProfilePresets;
	}

	public override String GetInternalName()
	{
		return "Exchange";
	}

	public override String GetDisplayName()
	{
		return SR.DisplayName;
	}

	public override String GetImageKey()
	{
		return "Exchange";
	}

	public override ImportProfile2 CreateImportProfile(IServerContext host)
	{
		return new ExchangeImportProfile(host, importProfilePresets);
	}

	public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
	{
		return new ExchangeBatchImportProfile(host);
	}

	public override ExportProfile CreateExportProfile(IServerContext host)
	{
		return new ExchangeExportProfile(host);
	}

	/// <summary>
	/// These static accessors expose the connector's resource strings to code outside this class.
	/// </summary>
	public static String SRImapNotRecommended
	{
		get {
			return SR.ImapNotRecommended; }
	}

	public static String SRPop3NotRecommended
	{
		get {
			return SR.Pop3NotRecommended; }
	}

	public static String SRDisplayNameMulti
	{
		get {
			return SR.DisplayNameMulti; }
	}

	public override int HomeImportProfileLimitation
	{
		get {
			return 2; }
	}
}
