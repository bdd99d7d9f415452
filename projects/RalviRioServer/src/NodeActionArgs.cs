using System;

/// <summary>
/// The event data of NodeActionHandler (projects/RalviRioServer/src/UiContracts.cs), which no file of the server raises or handles;
/// written so the contracts file (with the IMAP listener's LogSeverity) builds.
/// </summary>
internal sealed class NodeActionArgs : EventArgs
{
}
