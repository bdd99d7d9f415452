/*
 * Holds UI contracts for wizard pages, lazily built tree node data and a final check, plus button,
 * style-source and log-severity enums.
 */
using System.Collections.Generic;

internal interface IFinalCheck
{
	bool DoFinalCheck();
}

internal interface ITreeNodeProvider
{
	IEnumerable<ITreeNodeInfo> NodeInfos { get; }
}

internal interface ITreeNodeInfo
{
	string Text { get; }

	string ImageKey { get; }

	object UnderlyingObject { get; }

	/// <summary>
	/// HasChildren and ChildrenLoaded are separate, so a node can report that it has children
	/// before Children has been filled.
	/// </summary>
	bool HasChildren { get; }

	bool ChildrenLoaded { get; }

	IEnumerable<ITreeNodeInfo> Children { get; }
}

internal interface IWizardPage
{
	bool PageShowing(bool testOnly);

	bool PageAccepting();
}

internal enum ButtonState
{
	Normal = 0,
	Pressed = 1,
	Tracking = 2,
	Disabled = 3,
	Checked = 4,
}

internal delegate void NodeActionHandler(object sender, NodeActionArgs e);

internal enum StyleSourceKind
{
	Unspecified = 0,
	Style = 1,
	Image = 2,
	Hyperlink = 3,
}

/// <summary>
/// Error is 0, so a default-initialized LogSeverity is Error, not Warning.
/// </summary>
internal enum LogSeverity
{
	Error = 0,
	Warning = 1,
}
