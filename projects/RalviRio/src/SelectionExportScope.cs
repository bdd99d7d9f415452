/*
 * Exports a message list set by the caller instead of building one. It can't be serialized, and
 * building the virtual folder fails until Selection is set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RalviRio.Connectors.ExportCommon;
using SR_ExportCommon = RalviRio.Connectors.ExportCommon.SR;

internal sealed class SelectionExportScope : VirtualFolderExportScope
{
	private MessageList2 selection;

	public SelectionExportScope(IServerContext host)
		: base(host)
	{
	}

	public MessageList2 Selection
	{
		get {
			return selection; }
		set {
			selection = value; }
	}

	public override String Serialize()
	{
		throw new InvalidOperationException("Can't serialize a SelectionExportScope.");
	}

	public override String GetDisplayText()
	{
		// A null selection is shown as a count of 0 instead of throwing.
		int selectionCount = 0;
		if (selection != null) {
			selectionCount = selection.Count;
		}
		return BuildDisplayText(SR_ExportCommon.ScopeDisplaySelection(selectionCount));
	}

	protected override MessageList2 BuildMessageList()
	{
		if (selection == null) {
			throw new InvalidOperationException("No selection is specified.");
		}
		return selection;
	}
}
