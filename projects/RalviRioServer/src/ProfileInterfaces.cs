using System;
using System.Collections.Generic;

/// <summary>
/// A profile that imports only messages in a date range: after its "cutOffDate" and before its "cutOffBeforeDate"
/// property, each given as a date or as a variable ("...Variable": an interval back from now, DateIntervalFormatter).
/// Not every such profile has properties for them (WindowsLiveMailImportProfile), so the worker reads the settings.
/// </summary>
internal interface IDateFilterable
{
}

/// <summary>
/// A profile whose source folders can be chosen (SourceFolderProfile keeps them).
/// </summary>
internal interface IFolderFilterable
{
	List<string> IncludeSourceFolders { get; }

	List<string> ExcludeSourceFolders { get; }

	bool DisableAutoExcludeSourceFolders { get; set; }

	string AutoExcludedSourceFolders { get; }
}

// The profiles declare the kinds below; no file of the server asks a profile for one of them, so they declare no member.

/// <summary>A profile with the extended settings page (timeouts, connection debug log).</summary>
internal interface IExtendedProfile
{
}

/// <summary>
/// A profile that says whether its connection to its mail server is secure (every profile that declares it has
/// OutboundConnectionSecure; the dashboard warns about insecure ones).
/// </summary>
internal interface ICatchallProfile : RalviRio.Connectors.IProfileMetaInformation
{
}

/// <summary>A profile that can read public folders.</summary>
internal interface IPublicFoldersSupport
{
}

/// <summary>A profile that runs only on the server.</summary>
internal interface IServerSideRunner
{
}

/// <summary>A profile that reads an Exchange mailbox.</summary>
internal interface IExchangeSource
{
}

/// <summary>A batch profile that can synchronize the directory's users first.</summary>
internal interface IDirectorySyncOptions
{
}
