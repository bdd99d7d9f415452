/*
 * Registers the file system connector under a fixed internal name and image key. It can build both
 * an import profile and an export profile for a server context.
 */
using System.IO;
using RalviRio.Common;

internal sealed class FileSystemConnector : Connector
{
	public override string GetInternalName()
	{
		return "File System";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.FileSystem.SR.DisplayName;
	}

	public override ImportProfile2 CreateImportProfile(IServerContext host)
	{
		return new FileSystemImportProfile(host);
	}

	public override ExportProfile CreateExportProfile(IServerContext host)
	{
		return new FileSystemExportProfile(host);
	}

	public override string GetImageKey()
	{
		return "FileSystem";
	}
}
