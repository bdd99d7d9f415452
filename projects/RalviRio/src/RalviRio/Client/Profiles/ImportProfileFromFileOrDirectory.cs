/*
 * Turns a dropped or chosen file system path into a new import profile for the current client
 * user. A directory becomes a file-system profile, and a missing path yields null. A ".pst" file
 * is picked by its extension alone, before content detection runs. Other files are classified by
 * FileTypeDetector, and null is returned for formats it does not map.
 */
using System.IO;

namespace RalviRio.Client.Profiles;

public static class ImportProfileFromFileOrDirectory
{
	public static ImportProfile2 Create(string path)
	{
		if (Directory.Exists(path)) {
			return InternalCreateFileSystem(path);
		}
		if (!File.Exists(path)) {
			return null;
		}
		// The extension test is case-insensitive, so ".PST" also matches.
		if (PathHelper.SafeGetExtension(path)?.ToLowerInvariant() == ".pst") {
			return InternalCreateOutlookPST(path);
		}
		switch (FileTypeDetector.Detect(path)) {
		case DetectedFormat.Mbox:
			return InternalCreateMbox(path);
		case DetectedFormat.Rfc822:
			return InternalCreateRfc822(path);
		case DetectedFormat.OutlookMsg:
			return InternalCreateOutlookMsg(path);
		default:
			return null;
		}
	}

	/// <summary>
	/// Trims trailing directory separators before taking the name, so the name comes from the
	/// folder's own last segment.
	/// </summary>
	private static ImportProfile2 InternalCreateFileSystem(string path)
	{
		return new FileSystemImportProfile(new RpcProfileAdapter(ClientContext.Current)) {
			Owner = ClientContext.Current.UserName, 
			Path = path, 
			Name = PathHelper.SafeGetFileName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar))
		};
	}

	private static ImportProfile2 InternalCreateMbox(string path)
	{
		return new MboxImportProfile(new RpcProfileAdapter(ClientContext.Current)) {
			Owner = ClientContext.Current.UserName, 
			Path = path, 
			Name = PathHelper.SafeGetFileName(path)
		};
	}

	/// <summary>
	/// A single RFC 822 message reuses the file-system profile type, but leaves Name null instead
	/// of deriving one from the path.
	/// </summary>
	private static ImportProfile2 InternalCreateRfc822(string path)
	{
		return new FileSystemImportProfile(new RpcProfileAdapter(ClientContext.Current)) {
			Owner = ClientContext.Current.UserName, 
			Path = path, 
			Name = null
		};
	}

	private static ImportProfile2 InternalCreateOutlookMsg(string path)
	{
		return new OutlookMsgImportSource(new RpcProfileAdapter(ClientContext.Current)) {
			Owner = ClientContext.Current.UserName, 
			Path = path, 
			Name = null
		};
	}

	/// <summary>
	/// The PST path goes into OutlookProfile rather than Path.
	/// </summary>
	private static ImportProfile2 InternalCreateOutlookPST(string path)
	{
		return new OutlookProfileSettings(new RpcProfileAdapter(ClientContext.Current)) {
			Owner = ClientContext.Current.UserName, 
			OutlookProfile = path, 
			Name = PathHelper.SafeGetFileName(path)
		};
	}
}
