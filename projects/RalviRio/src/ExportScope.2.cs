/*
 * Describes which part of the archive an export covers and maps it to and from strings of the form
 * database, folder:path or search:name. Deserialize picks the subclass by that form.
 * CreateBrowseTree builds the tree a scope is picked from, with keys in the same form on its
 * folder and saved-search nodes. Subclasses supply the string form, the display text and the
 * virtual folder and file copying.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using RalviRio.Common.Providers;
using RalviRio.Common.Providers.TreeProvider;
using RalviRio.Common.Types;
using RalviRio.Connectors.ExportCommon;
using RalviRio.Core;
using RalviRio.Extensions;
using SR = RalviRio.Connectors.ExportCommon.SR;

public abstract class ExportScope : ScopeBase
{
	private IServerContext _host;

	private string format;

	public abstract String Serialize();

	public abstract String GetDisplayText();

	public abstract VirtualFolder CreateVirtualFolder();

	public abstract void CopyVirtualFile(VirtualFile source, String destination);

	public ExportScope(IServerContext host)
	{
		if (host == null) {
			throw new ArgumentNullException("host");
		}
		_host = host;
	}

	protected IServerContext Host
	{
		get {
			return _host;
		}
	}

	public static ExportScope Deserialize(IServerContext host, String str)
	{
		// database must match exactly, the prefixes are compared ordinally and the rest is passed
		// on, so folder:Inbox/2020 gives a folder scope for Inbox/2020. Anything else throws
		// FormatException.
		if (str == "database") {
			return new DatabaseExportScope(host);
		}
		if (str.StartsWith("folder:", StringComparison.Ordinal)) {
			return new FolderExportScope(host, str.Substring("folder:".Length));
		}
		if (str.StartsWith("search:", StringComparison.Ordinal)) {
			return new SearchExportScope(host, str.Substring("search:".Length));
		}
		throw new FormatException("The export scope has an incorrect format.");
	}

	public static SourceFolder CreateBrowseTree(IServerContext host)
	{
		SourceFolder c = new SourceFolder();
		SourceFolder rootFolder = host.Service.FolderGetChildFolders(null, int.MaxValue, true).ToGenericFolder();
		// The root stays unnamed while every folder's key is built from its Path, and gets its
		// display label only afterwards.
		rootFolder.Name = null;
		GenericFolderSetKeys(rootFolder);
		rootFolder.Name = SR.ScopeFolder;
		// In the Home edition, a lone top folder named default is removed and its children move up
		// to the root with their Parent reset.
		if (ProductInfo.ProductType == ProductType.Home && rootFolder.Folders.Count == 1 && rootFolder.Folders[0].Name == "default") {
			List<SourceFolder> li = new List<SourceFolder>();
			li.AddRange(rootFolder.Folders[0].Folders);
			rootFolder.Folders.Clear();
			foreach (SourceFolder gf2 in li) {
				rootFolder.Folders.Add(gf2);
				gf2.Parent = rootFolder;
			}
		}
		c.Folders.Add(rootFolder);
		rootFolder.Parent = c;
		rootFolder = c.Open(SR.ScopeSearch, true);
		rootFolder.Key = null;
		List<String> searchNames = new List<string>(host.Service.UserDataList(host.UserName, "SearchCriteria"));
		// Saved searches are listed in case-insensitive current-culture order. Each node shows the
		// encoded name but keeps the raw name in its search: key, the form Deserialize reads back.
		searchNames.Sort(delegate(String a, String b)
		{
			return String.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
		});
		foreach (String searchName in searchNames) {
			rootFolder.Open(PathEncoder.EncodePart(searchName), true).Key = "search:" + searchName;
		}
		return c;
	}

	private static void GenericFolderSetKeys(SourceFolder gf)
	{
		gf.Key = "folder:" + gf.Path;
		foreach (SourceFolder f in gf.Folders) {
			GenericFolderSetKeys(f);
		}
	}

	public String Format
	{
		get {
			return format; } }

	public void SetFormat(String format)
	{
		this.format = format;
	}

	public virtual void FreeVirtualFolder(VirtualFolder vfolder)
	{
	}

	public virtual void Initialize()
	{
	}

	public virtual void Uninitialize()
	{
	}
}
