/// <summary>
/// Serves a folder-tree page and the JSON node lists it loads. Two-segment paths ending in
/// "get-subfolders" or "get-subfolders-virtual" return a JSON array of child nodes; every other
/// path returns the HTML template. Node ids carry an "F:" prefix for archive folders or an "S:"
/// prefix for saved searches, are escaped by EncodeID when written, and are reversed by DecodeID
/// when they come back in the "id" query value. At the archive root, the session user's own folder
/// is moved first, relabelled and sent already expanded, and the "-virtual" variant adds a
/// saved-searches node.
/// </summary>
internal sealed class FolderTreeHandler : HandlerBase {
    public FolderTreeHandler(ServiceClient2 serviceClient) : base(serviceClient) {
    }
    public override void WrappedProcessRequest(HttpRequestContext context) {
        // Only a path of exactly two segments with this second segment counts; the "-virtual" form
        // also adds the saved-searches node at the root.
        if (context.RequestVPath.Length == 2 && context.RequestVPath[1] == "get-subfolders") {
            InternalProcessGetSubfoldersRequest(context, false);
            return;
        }
        if (context.RequestVPath.Length == 2 && context.RequestVPath[1] == "get-subfolders-virtual") {
            InternalProcessGetSubfoldersRequest(context, true);
            return;
        }
        InternalProcessPageRequest(context);
    }
    private void InternalProcessPageRequest(HttpRequestContext context) {
        string html = GetTemplate("FolderTree.html");
        // The localized label is JSON-encoded before it replaces the template's "refreshView"
        // placeholder.
        HandlerBase.ReplacePlaceholder(ref html, "refreshView", JsonHelper.JsonEncode(RalviRio.Web.SR.FolderTreeRefreshView));
        context.WriteResponse(200, "text/html", html);
    }
    /// <summary>
    /// Maps every character outside ASCII letters and digits to something reversible: '/' becomes
    /// '$', a space becomes '-', and anything else becomes its UTF-16 code in uppercase hex between
    /// underscores. For example, "F:a b/c" becomes "F_3A_a-b$c". Literal '$', '-' and '_' are
    /// hex-escaped too, so DecodeID can tell them apart.
    /// </summary>
    private static string EncodeID(string str) {
        if (str == null) {
            return null;
        }
        System.Text.StringBuilder result = new System.Text.StringBuilder();
        for (int index = 0; index < str.Length; index++) {
            char ch = str[index];
            if (ch >= 'a' && ch <= 'z' || (ch >= 'A' && ch <= 'Z' || ch >= '0' && ch <= '9')) {
                result.Append(ch);
            } else if (ch == '/') {
                result.Append('$');
            } else if (ch == ' ') {
                result.Append('-');
            } else {
                result.Append("_");
                int code = ch;
                result.Append(code.ToString("X", System.Globalization.CultureInfo.InvariantCulture));
                result.Append("_");
            }
        }
        return result.ToString();
    }
    /// <summary>
    /// Reverses EncodeID in one left-to-right scan, so "F_3A_a-b$c" becomes "F:a b/c". An '_'
    /// becomes a character only when a later '_' closes a non-empty hex run; otherwise the '_' is
    /// copied as is and scanning resumes at the next character.
    /// </summary>
    private static string DecodeID(string str) {
        if (str == null) {
            return null;
        }
        System.Text.StringBuilder result = new System.Text.StringBuilder();
        int index = 0;
        while (index < str.Length) {
            char ch = str[index];
            if (ch == '_') {
                bool decoded = false;
                if (index < str.Length - 1) {
                    int end = str.IndexOf('_', index + 1);
                    if (end != -1) {
                        int length = end - index - 1;
                        int code;
                        // The length > 0 test keeps "__" from being parsed as an empty code.
                        if (length > 0 && int.TryParse(str.Substring(index + 1, length), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out code)) {
                            result.Append((char)code);
                            index = end + 1;
                            decoded = true;
                        }
                    }
                }
                if (!decoded) {
                    result.Append(ch);
                    index++;
                }
            } else if (ch == '$') {
                result.Append('/');
                index++;
            } else if (ch == '-') {
                result.Append(' ');
                index++;
            } else {
                result.Append(ch);
                index++;
            }
        }
        return result.ToString();
    }
    private void InternalProcessGetSubfoldersRequest(HttpRequestContext context, bool includeVirtual) {
        // A missing or unprefixed id falls through to the else branch with folder null, which
        // lists the archive root.
        string id = StringNormalizer.Normalize(DecodeID(context.RequestQueryString["id"]));
        ResponseWriter responseWriter = new ResponseWriter(context);
        JsonWriter writer = new JsonWriter(responseWriter.TextWriter);
        // Only the bare "S:" node, where nothing after the prefix normalizes to non-null, has
        // children (the user's saved searches); an "S:name" node is a single search and gets an
        // empty array.
        if (id != null && id.StartsWith("S:", System.StringComparison.Ordinal)) {
            if (StringNormalizer.Normalize(id.Substring(2)) == null) {
                InternalWriteVirtualSavedSearches(writer);
            } else {
                InternalWriteNoSubfolders(writer);
            }
        } else {
            string folder = null;
            if (id != null && id.StartsWith("F:", System.StringComparison.Ordinal)) {
                folder = StringNormalizer.Normalize(id.Substring(2));
            }
            if (folder != null) {
                // The folder goes through FolderPath.ToPath and back, so the service receives the
                // string that FromPath builds from its parts.
                folder = FolderPath.FromPath(FolderPath.ToPath(folder));
            }
            folder = InternalWriteArchiveFolders(writer, folder, includeVirtual);
        }
        // The JSON has already been written to responseWriter's TextWriter; the status and content
        // type are applied here, after it.
        responseWriter.WriteResponse(200, "application/json");
    }
    /// <summary>
    /// Fetches one level of children of folder (null means the archive root) and turns each into a
    /// (name, full path) pair. Below the root the full path is "folder/" plus the child's FullName,
    /// for example "alice" and "2020" give "alice/2020". The depth of folder, or 0 at the root,
    /// decides how InternalWriteSubfolders labels the entries. This is also called recursively to
    /// write the expanded children of the user's own folder.
    /// </summary>
    private string InternalWriteArchiveFolders(JsonWriter writer, string folder, bool includeVirtual) {
        string[] path;
        if (folder != null) {
            path = FolderPath.ToPath(folder);
        } else {
            path = null;
        }
        RalviRio.Common.Types.FolderTreeNode node = Service.FolderGetChildFolders(folder, 1, true);
        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> childFolders = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
        if (node.HasChildFolders) {
            foreach (RalviRio.Common.Types.FolderTreeNode child in node.ChildFolders) {
                string name = child.Name;
                string fullName = child.FullName;
                if (folder != null) {
                    fullName = folder + "/" + child.FullName;
                }
                childFolders.Add(new System.Collections.Generic.KeyValuePair<string, string>(name, fullName));
            }
            // Siblings are ordered by name, culture-aware and ignoring case.
            childFolders.Sort((x, y) => string.Compare(x.Key, y.Key, System.StringComparison.CurrentCultureIgnoreCase));
        }
        InternalWriteSubfolders(writer, path != null ? path.Length : 0, childFolders, includeVirtual);
        return folder;
    }
    /// <summary>
    /// At the root, each top-level folder is treated as one user's archive and labelled as such.
    /// Below the root, only the preview-blocking grey-out applies.
    /// </summary>
    private void InternalWriteSubfolders(JsonWriter writer, int rootLevel, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> childFolders, bool includeVirtual) {
        bool previewBlocked = false;
        // The preview-blocking setting is read only for admins, so entries are never greyed for
        // other users.
        if (Service.SessionGetUserIsAdmin()) {
            previewBlocked = Service.StoreGetGlobalProperty("compliance.adminPreviewBlocked") == "1";
        }
        System.Collections.Generic.List<FolderEntry> entries = new System.Collections.Generic.List<FolderEntry>();
        FolderEntry currentUserEntry;
        foreach (System.Collections.Generic.KeyValuePair<string, string> childFolder in childFolders) {
            entries.Add(new FolderEntry(childFolder.Key, "F:" + childFolder.Value, false));
        }
        currentUserEntry = null;
        if (rootLevel == 0) {
            string userName = Service.SessionGetUserName();
            // The match against the session user name ignores case using the invariant culture; a
            // matching folder moves to the front so it is listed first.
            int index = entries.FindIndex(m => string.Compare(m.DisplayName, userName, System.StringComparison.InvariantCultureIgnoreCase) == 0);
            if (index != -1) {
                currentUserEntry = entries[index];
                if (index != 0) {
                    entries.RemoveAt(index);
                    entries.Insert(0, currentUserEntry);
                }
            }
            foreach (FolderEntry entry in entries) {
                if (entry == currentUserEntry) {
                    entry.DisplayName = RalviRio.Web.SR.FolderMyArchive;
                } else {
                    // Other users' archives are relabelled and, when admin preview is blocked,
                    // greyed out.
                    entry.DisplayName = RalviRio.Web.SR.FolderArchiveOf(entry.DisplayName);
                    if (previewBlocked) {
                        entry.Gray = true;
                    }
                }
            }
            // The saved-searches node goes at index 1, right after the first entry. That first
            // entry is another user's archive when the session user has no folder of their own.
            if (includeVirtual) {
                FolderEntry savedSearches = new FolderEntry(RalviRio.Web.SR.FolderSavedSearches, "S:", false);
                if (entries.Count == 0) {
                    entries.Add(savedSearches);
                } else {
                    entries.Insert(1, savedSearches);
                }
            }
        } else if (previewBlocked) {
            // Below the root, with preview blocked, any folder whose path does not start with the
            // user's encoded name is greyed.
            string encodedUserName = FolderPath.EncodePart(Service.SessionGetUserName());
            foreach (FolderEntry entry in entries) {
                if (entry.Identifier != null && entry.Identifier.StartsWith("F:", System.StringComparison.Ordinal) && !FolderPath.StartsWith(entry.Identifier.Substring(2), encodedUserName)) {
                    entry.Gray = true;
                }
            }
        }
        InternalWriteSubfoldersAsJson(writer, entries, currentUserEntry, includeVirtual);
    }
    /// <summary>
    /// Lists the session user's names stored under "SearchCriteria", skipping blank ones and
    /// sorting them by FolderEntry.CompareTo. Each gets the id "S:" plus the name, which later
    /// yields no children.
    /// </summary>
    private void InternalWriteVirtualSavedSearches(JsonWriter writer) {
        System.Collections.Generic.List<FolderEntry> entries = new System.Collections.Generic.List<FolderEntry>();
        foreach (string name in Service.UserDataList(Service.SessionGetUserName(), "SearchCriteria")) {
            if (name.Trim() != string.Empty) {
                entries.Add(new FolderEntry(name, "S:" + name, false));
            }
        }
        entries.Sort();
        InternalWriteSubfoldersAsJson(writer, entries, null, false);
    }
    private void InternalWriteNoSubfolders(JsonWriter writer) {
        InternalWriteSubfoldersAsJson(writer, new System.Collections.Generic.List<FolderEntry>(), null, false);
    }
    /// <summary>
    /// Writes each item as {"attributes":{"id":…},"data":{"title":…},"state":…}. Greyed items also
    /// get a style and an icon inside "data". The user's own "F:" folder is sent as "open" with its
    /// "children" array written inline; all other items are "closed", so the client requests them
    /// later.
    /// </summary>
    private void InternalWriteSubfoldersAsJson(JsonWriter writer, System.Collections.Generic.List<FolderEntry> items, FolderEntry currentUserFolderEntry, bool includeVirtual) {
        writer.WriteStartArray();
        for (int index = 0; index < items.Count; index++) {
            FolderEntry entry = items[index];
            if (index != 0) {
                writer.WriteComma();
            }
            writer.WriteStartObject();
            writer.WriteMember("attributes");
            writer.WriteStartObject();
            writer.WriteMember("id");
            writer.WriteString(EncodeID(entry.Identifier));
            writer.WriteEndObject();
            writer.WriteComma();
            writer.WriteMember("data");
            writer.WriteStartObject();
            writer.WriteMember("title");
            // The display name is HTML-encoded, so "a<b" is sent as "a&lt;b".
            writer.WriteString(System.Web.HttpUtility.HtmlEncode(entry.DisplayName));
            if (entry.Gray) {
                writer.WriteComma();
                writer.WriteMember("attributes");
                writer.WriteStartObject();
                writer.WriteMember("style");
                writer.WriteString("color:#696969");
                writer.WriteEndObject();
                writer.WriteComma();
                writer.WriteMember("icon");
                writer.WriteString("fg.png");
            }
            writer.WriteEndObject();
            if (entry == currentUserFolderEntry && entry.Identifier != null && entry.Identifier.StartsWith("F:", System.StringComparison.Ordinal)) {
                writer.WriteComma();
                writer.WriteMember("state");
                writer.WriteString("open");
                writer.WriteComma();
                writer.WriteMember("children");
                // The nested call writes a complete array as the value of "children" and reads the
                // preview-blocking setting again for that level.
                InternalWriteArchiveFolders(writer, entry.Identifier.Substring(2), includeVirtual);
            } else {
                writer.WriteComma();
                writer.WriteMember("state");
                writer.WriteString("closed");
            }
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }
    /// <summary>
    /// A mutable tree item: at the root, InternalWriteSubfolders overwrites DisplayName and Gray
    /// after creation. CompareTo orders items by DisplayName, culture-aware and ignoring case, and
    /// is what entries.Sort uses for saved searches.
    /// </summary>
    private class FolderEntry : System.IComparable<FolderEntry> {
        public string DisplayName;
        public string Identifier;
        public bool Gray;
        public FolderEntry(string displayName, string identifier, bool gray) {
            DisplayName = displayName;
            Identifier = identifier;
            Gray = gray;
        }
        public int CompareTo(FolderEntry other) {
            return string.Compare(DisplayName, other.DisplayName, System.StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
