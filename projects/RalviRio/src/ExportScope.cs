/*
 * Base for export scopes, which name the archived messages an export covers and give them a single
 * stored string form. Each subclass's Serialize and the static Deserialize share the "folder:" and
 * "search:" prefixes. CreateBrowseTree puts those same prefixed strings into node keys, so a node
 * picked from the tree can be turned straight into a scope. A scope keeps the server context it
 * was built with, and subclasses reach it through Host.
 */
using System;
using System.Collections.Generic;

///// <summary>
///// Represents an export scope (a list of messages to export)
///// </summary>
public abstract class ExportScope : ExportBase
{
    private IServerContext _host;
    private string format;

    /// <summary>
    /// A null host is rejected here, so Host never returns null.
    /// </summary>
    public ExportScope(IServerContext host)
    {
        if (host == null)
            throw new ArgumentNullException("host");
        this._host = host;
    }

    protected IServerContext Host
    {
        get { return _host; }
    }

    public abstract string Serialize();
    public abstract string GetDisplayText();

    ///// <summary>
    ///// Deserializes the given string into an export scope
    ///// </summary>
    ///// <param name="host"> the profile host</param>
    ///// <param name="str">the string to be parsed</param>
    ///// <returns></returns>
    public static ExportScope Deserialize(IServerContext host, string str)
    {
        // The prefix alone picks the subclass, and the rest of the string is passed on unchanged:
        // "folder:Inbox/2020" gives a FolderExportScope for "Inbox/2020". Matching is ordinal, so
        // "Folder:" is not recognised. A string with neither prefix throws FormatException.
        if (str.StartsWith("folder:", StringComparison.Ordinal))
            return new FolderExportScope(host, str.Substring("folder:".Length));
        if (str.StartsWith("search:", StringComparison.Ordinal))
            return new SearchExportScope(host, str.Substring("search:".Length));
        throw new FormatException("The export scope has an incorrect format.");
    }

    public abstract override VirtualFolder CreateVirtualFolder();

    public abstract override void CopyVirtualFile(VirtualFile source, string destination);

    /// <summary>
    /// Builds a tree with two branches for picking a scope: the archive folder hierarchy under a
    /// localized root, and a localized group of the user's saved searches. Archive folders get the
    /// key "folder:" plus their path and saved searches get "search:" plus their name, which is the
    /// form Deserialize accepts.
    /// </summary>
    public static FolderNode CreateBrowseTree(IServerContext host)
    {

        var treeGen = new FolderNode();
        FolderNode gRoot = host.Service.FolderGetChildFolders(null, int.MaxValue, true).ToGenericFolder();
        // Keys are assigned while the root's name is null, and the localized label is set only
        // after GenericFolderSetKeys has run.
        gRoot.Name = null;
        GenericFolderSetKeys(gRoot);
        gRoot.Name = RalviRio.Connectors.ExportCommon.SR.ScopeFolder;
        if (ProductInfo.ProductType == RalviRio.Common.Types.ProductType.Home)
        {
            // NOTE: remove root hierarchy level on home edition
            if (gRoot.Folders.Count == 1 && gRoot.Folders[0].Name == "default")
            {
                // When the only top-level folder is "default", its children move up one level: a
                // root holding default/{A,B} ends up holding A and B directly. The children are
                // copied out first because clearing gRoot.Folders also drops default. Their keys
                // keep the paths computed earlier.
                List<FolderNode> folders = new List<FolderNode>();
                folders.AddRange(gRoot.Folders[0].Folders);
                gRoot.Folders.Clear();
                foreach (FolderNode folder in folders)
                {
                    gRoot.Folders.Add(folder);
                    // NOTE: update parent
                    folder.Parent = gRoot;
                }
            }
        }
        treeGen.Folders.Add(gRoot);
        // NOTE: update parent
        gRoot.Parent = treeGen;
        

        // The search group's key is cleared so the group node itself carries no scope string.
        gRoot = treeGen.Open(RalviRio.Connectors.ExportCommon.SR.ScopeSearch, true);
        gRoot.Key = null;
        var scopes = new List<string>(host.Service.UserDataList(host.UserName, "SearchCriteria"));
        // Saved searches are ordered case-insensitively by the current culture, so "beta" sorts
        // before "Gamma".
        scopes.Sort(delegate (string a, string b) { return (string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase)); });
        foreach (string s in scopes)
        {
            // The node name goes through FolderPathHelper.EncodePart, while the key keeps the raw
            // search name that SearchExportScope receives once Deserialize strips the prefix.
            var ss = gRoot.Open(FolderPathHelper.EncodePart(s), true);
            ss.Key = "search:" + s;
        }
        return treeGen;
        
    }
    /// <summary>
    /// Recursively gives the node and every descendant the key "folder:" plus its Path.
    /// </summary>
    private static void GenericFolderSetKeys(FolderNode gf)
    {
        gf.Key = "folder:" + gf.Path;
        foreach (FolderNode gfp in gf.Folders)
        {
            GenericFolderSetKeys(gfp);
        }
    }

    public string Format
    {
        get { return this.format; }
    }

    public void SetFormat(string format)
    {
        this.format = format;
    }

    public virtual void FreeVirtualFolder(VirtualFolder vfolder)
    {
        // empty
    }

    public virtual void Initialize()
    {
        // empty
    }

    public virtual void Uninitialize()
    {
        // empty
    }
}
