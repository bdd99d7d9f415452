/*
 * Answers an IMAP SEARCH against a folder. It first hands the whole parameter to the folder, and
 * only when the folder returns null does it check each message itself. For that, the parameter
 * becomes a tree of AND, OR, NOT and leaf nodes. Equal leaves are pooled, so each is computed once
 * per message, and every node caches its last result keyed by message index. Evaluation runs in
 * passes of rising cost, so cheap criteria can settle a message before slow body or text scans
 * run. Subtrees and costly leaves also get one chance to be answered by the folder, after which
 * they are rewritten into message-number sets.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Rebex.Net;
using Rebex.Mime;
using Rebex.Mime.Headers;

/// <summary>
/// Optimized search executor.
/// </summary>
/// <remarks>
/// This search executor aims to reduce the number of search requests to folder
/// object. If the requested search query cannot be performed be folder object then
/// this search object is used.
/// Simple query nodes are mapped to a single pool and each such problem is evaluated
/// only once. This may significantly reduce the time spent on search request in some
/// cases. Also, some expensive queries (such as the complete text search) are evaluated
/// as late as possible.
/// </remarks>
internal sealed class ImapSearchExecutor
{
    /// <summary>
    /// Cost classes in ascending order (VeryFast 0 to Slow 3); nodes compare them numerically, and
    /// SearchNode.IsMatch walks them in this order as evaluation passes.
    /// </summary>
    private enum SearchPriority { VeryFast, Fast, Normal, Slow }

    /// <summary>
    /// Keyword names the leaf nodes recognise; paired by position with Priorities, so both arrays
    /// must keep the same length and order.
    /// </summary>
    private static readonly string[] Keywords = new string[]
        {
            "ALL", "ANSWERED",
            "BCC", "BEFORE", "BODY",
            "CC",
            "DELETED", "DRAFT",
            "FLAGGED", "FROM",
            "HEADER",
            "KEYWORD",
            "LARGER",
            "NEW",
            "OLD", "ON",
            "RECENT", "SEEN",
            "SENTBEFORE", "SENTON", "SENTSINCE", "SINCE", "SMALLER", "SUBJECT",
            "TEXT", "TO",
            "UID", "UNANSWERED", "UNDELETED", "UNDRAFT", "UNFLAGGED", "UNKEYWORD", "UNSEEN",
            "NUMBER"
        };
    /// <summary>
    /// Cost class of the entry in Keywords at the same index; BODY and TEXT are Slow because they
    /// load and scan the whole message.
    /// </summary>
    private static readonly SearchPriority[] Priorities = new SearchPriority[]
        {
            SearchPriority.VeryFast, // ALL
            SearchPriority.VeryFast, // ANSWERED
            SearchPriority.Normal,   // BCC
            SearchPriority.Normal,   // BEFORE
            SearchPriority.Slow,     // BODY
            SearchPriority.Normal,   // CC
            SearchPriority.VeryFast, // DELETED
            SearchPriority.VeryFast, // DRAFT
            SearchPriority.VeryFast, // FLAGGED
            SearchPriority.Normal,   // FROM
            SearchPriority.Normal,   // HEADER
            SearchPriority.Normal,   // KEYWORD
            SearchPriority.Fast,     // LARGER
            SearchPriority.VeryFast, // NEW
            SearchPriority.VeryFast, // OLD
            SearchPriority.Normal,   // ON
            SearchPriority.VeryFast, // RECENT
            SearchPriority.VeryFast, // SEEN
            SearchPriority.Normal,   // SENTBEFORE
            SearchPriority.Normal,   // SENTON
            SearchPriority.Normal,   // SENTSINCE
            SearchPriority.Normal,   // SINCE
            SearchPriority.Fast,     // SMALLER
            SearchPriority.Normal,   // SUBJECT
            SearchPriority.Slow,     // TEXT
            SearchPriority.Normal,   // TO
            SearchPriority.VeryFast, // UID
            SearchPriority.VeryFast, // UNANSWERED
            SearchPriority.VeryFast, // UNDELETED
            SearchPriority.VeryFast, // UNDRAFT
            SearchPriority.VeryFast, // UNFLAGGED
            SearchPriority.Normal,   // UNKEYWORD
            SearchPriority.VeryFast, // UNSEEN
            SearchPriority.VeryFast, // NUMBER
        };

    private static Dictionary<string, SearchPriority> _searchKeywords;
    /// <summary>
    /// Builds the keyword-to-cost map from the two parallel arrays on first use; a name missing
    /// from Keywords makes the dictionary indexer throw KeyNotFoundException in the LeafSearchNode
    /// constructor.
    /// </summary>
    private static Dictionary<string, SearchPriority> KeywordsPriorities
    {
        get
        {
            if (_searchKeywords == null)
            {
                Dictionary<string, SearchPriority> keywords = new Dictionary<string, SearchPriority>(Keywords.Length);
                for (int i = 0; i < Keywords.Length; ++i)
                    keywords[Keywords[i]] = Priorities[i];
                _searchKeywords = keywords;
            }

            return _searchKeywords;
        }
    }

    private readonly ImapSession _session;
    private readonly IImapFolder _folder;
    /// <summary>
    /// Unique IDs taken from the session when the executor is created, indexed by zero-based
    /// message index; UID leaves look messages up here.
    /// </summary>
    private readonly int[] _uniqueIds;

    private ImapSearchParameter _parameters;
    /// <summary>
    /// Root of the evaluation tree, built only when the folder cannot answer the whole query
    /// itself.
    /// </summary>
    private SearchNode _root;
    /// <summary>
    /// Pool of leaves keyed by keyword name; each list is kept sorted by LeafSearchNode.CompareTo,
    /// so FindLeaf can binary-search it for an equal leaf.
    /// </summary>
    private readonly Dictionary<string, List<LeafSearchNode>> _leafNodes;

    /// <summary>
    /// Initializes the search instance.
    /// </summary>
    /// <param name="session">Session to get event informations from.</param>
    /// <param name="folder">Folder to operate on.</param>
    /// <param name="parameters">Search parameters.</param>
    public ImapSearchExecutor(ImapSession session, IImapFolder folder, ImapSearchParameter parameters)
    {
        _session = session;
        _uniqueIds = _session.GetUniqueIds();
        _folder = folder;

        _parameters = parameters;
        _leafNodes = new Dictionary<string, List<LeafSearchNode>>();
    }

    /// <summary>
    /// Performs the search on <see cref="IImapFolder"/> object.
    /// </summary>
    /// <returns>Array of matching message indexes.</returns>
    public int[] Search()
    {
        // A null result means the folder cannot run this query. Only then is the tree built and
        // every message checked here.
        int[] keys = _folder.Search(_parameters);
        if (keys != null)
            return keys;

        _root = SearchNode.BuildTree(this, null, 0, _parameters);

        List<int> result = new List<int>();
        int count = _folder.GetMessageCount();
        // Indexes are zero-based and are added in ascending order. With five messages where only
        // the second and fifth match, the result is {1, 4}.
        for (int i = 0; i < count; ++i)
            if (_root.IsMatch(this, i))
                result.Add(i);

        return result.ToArray();
    }

    /// <summary>
    /// Returns the pooled leaf equal to the given one, inserting the given one at its sorted
    /// position if none exists. Identical criteria in different branches thus share one node and
    /// its per-message cache: FROM "a" in two OR branches resolves to one instance and is computed
    /// once per message.
    /// </summary>
    private LeafSearchNode FindLeaf(LeafSearchNode leaf)
    {
        List<LeafSearchNode> nodes;
        string name = leaf.Parameter.Name;

        // UID and NUMBER leaves are never pooled; CompareTo has no case for them and would throw.
        if (name == "UID" || name == "NUMBER")
            return leaf; // no need to search

        // try to find an existing node if any
        if (_leafNodes.TryGetValue(leaf.Parameter.Name, out nodes))
        {
            // When no equal leaf exists, BinarySearch returns the bitwise complement of the
            // insertion point, so inserting at ~idx keeps the list sorted.
            int idx = nodes.BinarySearch(leaf);
            if (idx < 0)
                nodes.Insert(~idx, leaf);
            else
                leaf = nodes[idx];
        }
        else
        {
            nodes = new List<LeafSearchNode>();
            nodes.Add(leaf);
            _leafNodes.Add(leaf.Parameter.Name, nodes);
        }

        return leaf;
    }

    /// <summary>
    /// Checks one criterion for the message at the zero-based index. String arguments arrive
    /// lowercased from LeafSearchNode. The cast of value must match the type stored for that
    /// keyword: DateTime, long, string, a string pair or MessageSet2.
    /// </summary>
    private bool IsMatch(int index, string name, object value)
    {
        switch (name)
        {
            case "ALL":
                return true;

            case "ANSWERED":
                return false;

            case "BCC":
                return ContainsAddress(GetAddressCollection(index, "Bcc"), (string)value);

            case "BEFORE":
                // Internal-date criteria compare only the calendar date part: BEFORE means
                // strictly earlier, ON equal, and SINCE on or after.
                return _folder.GetMessageInternalDate(index).Date < (DateTime)value;

            case "BODY":
                return BodySearch(GetMimeMessage(index), (string)value);

            case "CC":
                return ContainsAddress(GetAddressCollection(index, "CC"), (string)value);

            case "DELETED":
                return false;

            case "DRAFT":
                return false;

            case "FLAGGED":
                return false;

            case "FROM":
                return ContainsAddress(GetAddressCollection(index, "From"), (string)value);

            case "HEADER":
                // HEADER carries a two-element array: the header name, uppercased, and the text to
                // find, lowercased.
                return ContainsString(GetHeader(index, ((string[])value)[0]), ((string[])value)[1]);

            case "KEYWORD":
                return false;

            case "LARGER":
                // Size bounds are strict: LARGER 100 matches only sizes of 101 or more, and
                // SMALLER 100 only sizes of 99 or less.
                return _folder.GetMessageSize(index) > (long)value;

            case "NEW":
                return false;

            case "OLD":
                return false;

            case "ON":
                return _folder.GetMessageInternalDate(index).Date == (DateTime)value;

            case "RECENT":
                return false;

            case "SEEN":
                return true;

            case "SENTBEFORE":
                {
                    // A message with no root headers or no date never matches any SENT criterion.
                    DateTime? date = GetDate(index);
                    return date != null && date < (DateTime)value;
                }

            case "SENTON":
                {
                    DateTime? date = GetDate(index);
                    return date != null && date.Value.Date == (DateTime)value;
                }

            case "SENTSINCE":
                {
                    DateTime? date = GetDate(index);
                    return date != null && date.Value.Date >= (DateTime)value;
                }

            case "SINCE":
                return _folder.GetMessageInternalDate(index).Date >= (DateTime)value;

            case "SMALLER":
                return _folder.GetMessageSize(index) < (long)value;

            case "SUBJECT":
                return ContainsString(GetHeader(index, "Subject"), (string)value);

            case "TEXT":
                return TextSearch(GetMimeMessage(index), (string)value);

            case "TO":
                return ContainsAddress(GetAddressCollection(index, "To"), (string)value);

            case "UID":
                // UID sets hold unique IDs, so the index is mapped through the snapshot taken in
                // the constructor.
                return ((MessageSet2)value).Contains(_uniqueIds[index]);

            case "UNANSWERED":
                return true;

            case "UNDELETED":
                return true;

            case "UNDRAFT":
                return true;

            case "UNFLAGGED":
                return true;

            case "UNKEYWORD":
                return true;

            case "UNSEEN":
                return false;

            case "NUMBER":
                // NUMBER sets hold one-based sequence numbers, hence index + 1; sets built by
                // ImapSetFromIndexList use the same numbering.
                return ((MessageSet2)value).Contains(index + 1);

            default:
                throw new System.InvalidOperationException(string.Format("Invalid search query (usupported token '{0}').", name));
        }
    }

    /// <summary>
    /// Loads the full message from the folder into a read-only MimeMessage with decoded headers. It
    /// is reloaded on every call, which is why BODY and TEXT run only in the last pass.
    /// </summary>
    private MimeMessage GetMimeMessage(int index)
    {
        MimeMessage message = new MimeMessage();
        message.Options = MimeOptions.ReadOnly | MimeOptions.AutoDecodeHeaders | MimeOptions.UseBinaryParsers;

        using (var stream = _folder.GetMessageStream(index, MessageParts.Full))
        {
            message.Load(stream);
        }
        return message;
    }

    /// <summary>
    /// Reads only the root headers. Like GetDate and GetAddressCollection, it returns null when the
    /// folder supplies no entity, and its callers treat null as no match.
    /// </summary>
    private string GetHeader(int index, string header)
    {
        IMimeEntity entity = _folder.GetMessageMimeEntity(index, MimeEntityScope.RootHeaders);
        if (entity == null)
            return null;

        return entity.GetHeader(header);
    }

    private DateTime? GetDate(int index)
    {
        IMimeEntity entity = _folder.GetMessageMimeEntity(index, MimeEntityScope.RootHeaders);
        if (entity == null)
            return null;

        return entity.GetDate();
    }

    private MailAddressCollection GetAddressCollection(int index, string header)
    {
        IMimeEntity entity = _folder.GetMessageMimeEntity(index, MimeEntityScope.RootHeaders);
        if (entity == null)
            return null;

        return entity.GetAddressHeader(header);
    }

    /// <summary>
    /// TEXT matches if any header or any body text part contains the value; headers are checked
    /// first and need no recursion.
    /// </summary>
    private bool TextSearch(MimeMessage mimeMessage, string value)
    {
        for (int i = 0; i < mimeMessage.Headers.Count; ++i)
            if (ContainsHeader(mimeMessage.Headers[i], value))
                return true;

        return BodySearch(mimeMessage, value);
    }

    /// <summary>
    /// Walks the MIME tree depth-first. A text part is searched directly, an embedded message is
    /// recursed into, and a multipart stops at the first child that matches; a part with none of
    /// these never matches.
    /// </summary>
    private bool BodySearch(MimeEntity mime, string value)
    {
        if (mime.ContentString != null) // text part
            return ContainsString(mime.ContentString, value);

        if (mime.ContentMessage != null) // rfc822/message part
            return BodySearch(mime.ContentMessage, value);

        if (mime.Parts != null) // multipart
            for (int i = 0; i < mime.Parts.Count; ++i)
                if (BodySearch(mime.Parts[i], value))
                    return true;

        return false;
    }

    private bool ContainsHeader(MimeHeader header, string value)
    {
        // if the value is not parsed, try to search the raw header
        if (header.Value == null)
            return ContainsString(header.Raw, value);

        // Date headers are rendered as local time with DateTime.ToString, so the searchable text
        // follows the current culture's format.
        if (header.Value is MailDateTime)
            return ContainsString(((MailDateTime)header.Value).LocalTime.ToString(), value);

        return ContainsString(header.Value.ToString(), value);
    }

    private bool ContainsKeyword(PhraseCollection keywords, string phrase)
    {
        foreach (string keyword in keywords)
            if (keyword.ToLowerInvariant() == phrase)
                return true;

        return false;
    }

    /// <summary>
    /// Only the address part of each entry is compared, so text found only in a display name does
    /// not match; a missing header gives no match.
    /// </summary>
    private bool ContainsAddress(MailAddressCollection addresses, string address)
    {
        if (addresses == null)
            return false;

        for (int i = 0; i < addresses.Count; ++i)
            if (ContainsString(addresses[i].Address, address))
                return true;

        return false;
    }

    /// <summary>
    /// Only the searched text is lowercased here, so the value must already be lowercase; the
    /// LeafSearchNode constructor ensures this for string arguments. Null text never matches, while
    /// an empty value matches any non-null text.
    /// </summary>
    private bool ContainsString(string textToSearch, string value)
    {
        if (textToSearch == null)
            return false;

        return textToSearch.ToLowerInvariant().IndexOf(value) >= 0;
    }

    /// <summary>
    /// Turns zero-based indexes from IImapFolder.Search into a one-based sequence set; {0, 4}
    /// becomes {1, 5}, and an empty array gives an empty set.
    /// </summary>
    private static MessageSet2 ImapSetFromIndexList(int[] indexes)
    {
        if (indexes.Length != 0)
        {
            int[] keys = new int[indexes.Length];
            for (int i = 0; i < indexes.Length; ++i)
                keys[i] = indexes[i] + 1;

            return new MessageSet2(keys);
        }
        else
            return new MessageSet2();
    }

    /// <summary>
    /// Base tree node.
    /// </summary>
    private abstract class SearchNode
    {
        /// <summary>
        /// Node holding this one as a child and the slot it occupies, used by TryFolderSearch to
        /// swap this node for a precomputed leaf; pooled leaves have no parent.
        /// </summary>
        protected SearchNode _parent;
        protected int _parentIndex;

        /// <summary>
        /// Single-entry cache of the last message index evaluated (-1 before any) and its result,
        /// so later passes over the same message return at once.
        /// </summary>
        protected int _processedIndex;
        protected bool _processedValue;
        /// <summary>
        /// Cleared at the first folder attempt, so the folder is asked at most once per node.
        /// </summary>
        protected bool _tryFolderSearch;

        public SearchPriority Priority
        {
            get { return _priority; }
            protected set { _priority = value; }
        }
        private SearchPriority _priority;

        public ImapSearchParameter Parameter
        {
            get { return _parameter; }
            protected set { _parameter = value; }
        }
        private ImapSearchParameter _parameter;

        /// <summary>
        /// Initializes the node instance.
        /// </summary>
        /// <param name="parent">Parent node.</param>
        /// <param name="parentIndex">Parent index to replace.</param>
        /// <param name="parameter">Parameter.</param>
        public SearchNode(SearchNode parent, int parentIndex, ImapSearchParameter parameter)
        {
            _parent = parent;
            _parentIndex = parentIndex;
            _processedIndex = -1;
            this.Parameter = parameter;
            _tryFolderSearch = true;
        }

        /// <summary>
        /// Subnode at the given index.
        /// </summary>
        public virtual SearchNode this[int index]
        {
            // Nodes without children return null and ignore writes; composite nodes override both
            // to expose their child slots.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Creates a search tree for the given type of the parameter.
        /// </summary>
        /// <param name="tree">Search object.</param>
        /// <param name="parent">Parent tree node.</param>
        /// <param name="parentIndex">Index of this node within parent.</param>
        /// <param name="parameter">Current parameter.</param>
        /// <returns>Search tree node.</returns>
        public static SearchNode BuildTree(ImapSearchExecutor tree, SearchNode parent, int parentIndex, ImapSearchParameter parameter)
        {
            switch (parameter.Type)
            {
                case ImapSearchParameterType.Composite_And:
                    return new AndSearchNode(tree, parent, parentIndex, parameter);

                case ImapSearchParameterType.Composite_Or:
                    return new OrSearchNode(tree, parent, parentIndex, parameter);

                case ImapSearchParameterType.Composite_Not:
                    return new NotSearchNode(tree, parent, parentIndex, parameter);

                case ImapSearchParameterType.Leaf:
                    // Leaves go through FindLeaf, so the node placed in the tree may be an
                    // existing pooled instance rather than the new one.
                    return tree.FindLeaf(new LeafSearchNode(tree, parameter));

                default:
                    throw new InvalidOperationException("Invalid search parameter type.");
            }
        }

        /// <summary>
        /// Evaluates whether the given message index match.
        /// </summary>
        /// <param name="tree">Search object.</param>
        /// <param name="index">Message index to evaluate.</param>
        /// <returns><c>true</c> if the given message index match, otherwise <c>false</c>.</returns>
        public virtual bool IsMatch(ImapSearchExecutor tree, int index)
        {
            // Runs passes from VeryFast upward until the node gives a definite answer, and each
            // pass lets nodes of that cost or cheaper decide. For an AND of a VeryFast flag and
            // TEXT "x", pass 0 computes the flag; if it is false, the AND returns false and the
            // message is never loaded for TEXT.
            for (int i = 0; ; i++)
            {
                bool? ret = IsMatch(tree, index, (SearchPriority)i);

                if (ret != null)
                    return (bool)ret;
            }
        }

        public abstract bool? IsMatch(ImapSearchExecutor tree, int index, SearchPriority priority);

        /// <summary>
        /// On a non-root node's first evaluation, asks the folder to run this subtree's parameter.
        /// If the folder can, the node replaces itself in its parent's slot with a NUMBER leaf of
        /// the returned messages, and the caller re-dispatches to that leaf. The root is skipped:
        /// it has no slot, and Search has already offered its parameter to the folder.
        /// </summary>
        protected bool TryFolderSearch(ImapSearchExecutor tree)
        {
            if (_tryFolderSearch && _parent != null)
            {
                _tryFolderSearch = false;

                int[] keys = tree._folder.Search(this.Parameter);
                if (keys != null)
                {
                    LeafSearchNode leaf = new LeafSearchNode(tree, this.Parameter, ImapSearchExecutor.ImapSetFromIndexList(keys));
                    _parent[_parentIndex] = leaf;

                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Base node with child nodes.
    /// </summary>
    private abstract class CompositeSearchNode : SearchNode
    {
        protected List<SearchNode> _children;

        public CompositeSearchNode(ImapSearchExecutor tree, SearchNode parent, int parentIndex, ImapSearchParameter parameter)
            : base(parent, parentIndex, parameter)
        {
            // Starts at the highest possible value and drops to the cheapest child's cost, so the
            // node joins the first pass in which any child can answer.
            Priority = (SearchPriority)int.MaxValue; // = max priority
            _children = new List<SearchNode>();
            for (int i = 0; i < parameter.ChildCount; ++i)
            {
                // Each child gets this node and its position, so it can later replace itself
                // through the indexer.
                SearchNode node = SearchNode.BuildTree(tree, this, i, parameter[i]);
                _children.Add(node);

                if (Priority > node.Priority)
                    Priority = node.Priority;
            }
        }

        public override SearchNode this[int index]
        {
            get
            {
                return _children[index];
            }
            set
            {
                _children[index] = value;
            }
        }
    }

    /// <summary>
    /// And node.
    /// </summary>
    private class AndSearchNode : CompositeSearchNode
    {
        public AndSearchNode(ImapSearchExecutor tree, SearchNode parent, int parentIndex, ImapSearchParameter parameter)
            : base(tree, parent, parentIndex, parameter) { }

        /// <summary>
        /// Returns null until its cheapest child's pass. A definite false from any child settles
        /// it, while true needs every child to be definite and true; a child still unresolved in
        /// this pass yields null, and a later pass retries.
        /// </summary>
        public override bool? IsMatch(ImapSearchExecutor tree, int index, SearchPriority priority)
        {
            if (priority < Priority)
                return null;

            // After a successful folder search this node is no longer in the tree, so the
            // replacement answers instead.
            if (TryFolderSearch(tree))
                return _parent[_parentIndex].IsMatch(tree, index, priority);

            // A result already settled for this message in an earlier pass is returned without
            // asking the children again.
            if (_processedIndex == index)
                return _processedValue;

            bool unknown = false;
            for (int i = 0; i < _children.Count; ++i)
            {
                bool? ret = _children[i].IsMatch(tree, index, priority);

                if (ret != null)
                {
                    if (ret == false)
                    {
                        _processedValue = (bool)ret;
                        _processedIndex = index;
                        return _processedValue;
                    }
                }
                else
                    unknown = true;
            }
            if (unknown)
                return null;

            _processedValue = true;
            _processedIndex = index;
            return _processedValue;
        }

        /// <summary>
        /// Children are joined by spaces, the form IMAP uses to AND consecutive keys.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _children.Count; ++i)
            {
                if (sb.Length > 0)
                    sb.Append(' ');

                sb.Append(_children[i]);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Or node.
    /// </summary>
    private class OrSearchNode : CompositeSearchNode
    {
        public OrSearchNode(ImapSearchExecutor tree, SearchNode parent, int parentIndex, ImapSearchParameter parameter)
            : base(tree, parent, parentIndex, parameter) { }

        /// <summary>
        /// Mirror of AND: any definite true settles it, false needs every child to be false, and an
        /// unresolved child defers the answer to a later pass.
        /// </summary>
        public override bool? IsMatch(ImapSearchExecutor tree, int index, SearchPriority priority)
        {
            if (priority < Priority)
                return null;

            if (TryFolderSearch(tree))
                return _parent[_parentIndex].IsMatch(tree, index, priority);

            if (_processedIndex == index)
                return _processedValue;

            bool unknown = false;
            for (int i = 0; i < _children.Count; ++i)
            {
                bool? ret = _children[i].IsMatch(tree, index, priority);

                if (ret != null)
                {
                    if (ret == true)
                    {
                        _processedValue = (bool)ret;
                        _processedIndex = index;
                        return _processedValue;
                    }
                }
                else
                    unknown = true;
            }

            if (unknown)
                return null;

            _processedValue = false;
            _processedIndex = index;
            return _processedValue;
        }

        public override string ToString()
        {
            return ToString(0, _children.Count);
        }

        /// <summary>
        /// Renders children l to r-1 as nested two-operand ORs by splitting at the midpoint,
        /// because IMAP OR takes exactly two keys. Three children give OR (c0) (OR (c1) (c2)); an
        /// empty range throws.
        /// </summary>
        private string ToString(int l, int r)
        {
            int length = r - l;

            if (length == 0)
                throw new InvalidOperationException("Invalid arguments.");
            if (length == 1)
                return _children[l].ToString();
            if (length == 2)
                return string.Format("OR ({0}) ({1})", _children[l], _children[l + 1]);

            int mid = (l + r) / 2;
            return string.Format("OR ({0}) ({1})", ToString(l, mid), ToString(mid, r));
        }
    }

    /// <summary>
    /// Not node.
    /// </summary>
    private class NotSearchNode : SearchNode
    {
        private SearchNode _child;

        public NotSearchNode(ImapSearchExecutor tree, SearchNode parent, int parentIndex, ImapSearchParameter parameter)
            : base(parent, parentIndex, parameter)
        {
            // this should not happen (NOT cannot have other number of parameters)
            if (parameter.ChildCount != 1)
                throw new InvalidOperationException("Invalid NOT parameter.");

            _child = SearchNode.BuildTree(tree, this, 0, parameter[0]);
            // Takes its child's cost, since it can answer exactly when the child can.
            this.Priority = _child.Priority;
        }

        /// <summary>
        /// Only slot 0 exists; the setter lets the child swap itself for a folder-computed leaf.
        /// </summary>
        public override SearchNode this[int index]
        {
            get
            {
                if (index != 0)
                    return null;
                return _child;
            }
            set
            {
                if (index == 0)
                    _child = value;
            }
        }

        /// <summary>
        /// Inverts the child's definite result and passes null through unchanged.
        /// </summary>
        public override bool? IsMatch(ImapSearchExecutor tree, int index, SearchPriority priority)
        {
            if (priority < Priority)
                return null;

            if (TryFolderSearch(tree))
                return _parent[_parentIndex].IsMatch(tree, index, priority);

            if (_processedIndex == index)
                return _processedValue;

            bool? ret = _child.IsMatch(tree, index, priority);
            if (ret != null)
            {
                _processedValue = !(bool)ret;
                _processedIndex = index;
                return _processedValue;
            }

            return null;
        }

        public override string ToString()
        {
            return string.Format("NOT ({0})", _child);
        }
    }

    /// <summary>
    /// Leaf node.
    /// </summary>
    private class LeafSearchNode : SearchNode, IComparable<LeafSearchNode>
    {
        /// <summary>
        /// Keyword and argument actually evaluated; once the folder answers this leaf, both are
        /// overwritten with NUMBER and a sequence set.
        /// </summary>
        private string _name;
        private object _value;

        /// <summary>
        /// Leaf built from a folder result: it keeps the original parameter for ToString but is
        /// evaluated as NUMBER against ids.
        /// </summary>
        public LeafSearchNode(ImapSearchExecutor tree, ImapSearchParameter parameter, MessageSet2 ids)
            : this(parameter, "NUMBER", ids) { }

        public LeafSearchNode(ImapSearchExecutor tree, ImapSearchParameter parameter)
            : this(parameter, parameter.Name, parameter.Value) { }

        public LeafSearchNode(ImapSearchParameter parameter, string name, object value)
            : base(null, 0, parameter)
        {
            _name = name;

            // Strings are lowercased to suit ContainsString, and message sets are rebuilt into a
            // MessageSet2 from their string form.
            if (value is string)
                _value = ((string)value).ToLowerInvariant();
            else if (value is ImapMessageSet)
                _value = new MessageSet2(value.ToString()); // make a deep copy
            else
                _value = value;

            if (_value is string[])
            {
                string[] str = (string[])_value;
                str[0] = str[0].ToUpperInvariant();
                str[1] = str[1].ToLowerInvariant();
            }

            // The keyword decides which pass first evaluates this leaf.
            this.Priority = KeywordsPriorities[name];
        }

        /// <summary>
        /// A leaf answers only in its own cost pass or later. On first evaluation, a non-VeryFast
        /// leaf offers its parameter to the folder, and on success it answers the remaining
        /// messages from the returned set.
        /// </summary>
        public override bool? IsMatch(ImapSearchExecutor tree, int index, SearchPriority priority)
        {
            if (priority < Priority)
                return null;

            if (_tryFolderSearch && Priority != SearchPriority.VeryFast)
            {
                _tryFolderSearch = false;
                // The result is not needed: on failure the leaf keeps its keyword and the lines
                // below compute it locally.
                TryFolderSearch(tree, index);
            }

            if (_processedIndex == index)
                return _processedValue;

            _processedValue = tree.IsMatch(index, _name, _value);
            _processedIndex = index;
            return _processedValue;
        }

        /// <summary>
        /// For Slow leaves the folder query is limited to sequence numbers from the current message
        /// onward (index + 1 to int.MaxValue), because Search visits indexes in ascending order. A
        /// TEXT leaf first reached at index 9 searches messages 10 and later.
        /// </summary>
        protected bool TryFolderSearch(ImapSearchExecutor tree, int index)
        {
            ImapSearchParameter p = this.Parameter;

            // build the set of previously unprocessed messages
            if (this.Priority == SearchPriority.Slow)
            {
                ImapMessageSet msgs = new ImapMessageSet();
                msgs.AddRange(index + 1, int.MaxValue);

                p = ImapSearchParameter.And(new ImapSearchParameter[] { this.Parameter, ImapSearchParameter.MessageSet(msgs) });
            }

            int[] keys = tree._folder.Search(p);
            if (keys != null)
            {
                _name = "NUMBER";
                _value = ImapSearchExecutor.ImapSetFromIndexList(keys);
            }
            return keys != null;
        }

        public override string ToString()
        {
            return Parameter.ToString();
        }

        /// <summary>
        /// Orders leaves of the same keyword by argument so FindLeaf can binary-search them.
        /// Keywords without an argument always compare equal, so every such leaf collapses into
        /// one; any other name throws.
        /// </summary>
        int IComparable<LeafSearchNode>.CompareTo(LeafSearchNode other)
        {
            switch (_name)
            {
                case "ALL":
                case "NEW":
                case "OLD":
                case "ANSWERED":
                case "DELETED":
                case "FLAGGED":
                case "UNDRAFT":
                case "DRAFT":
                case "RECENT":
                case "UNSEEN":
                case "SEEN":
                case "UNANSWERED":
                case "UNDELETED":
                case "UNFLAGGED":
                    return 0; // No parameter at all

                case "BCC":
                case "KEYWORD":
                case "SUBJECT":
                case "BODY":
                case "FROM":
                case "TEXT":
                case "UNKEYWORD":
                case "CC":
                case "TO":
                    return ((string)_value).CompareTo((string)other._value);

                case "SINCE":
                case "BEFORE":
                case "SENTON":
                case "SENTBEFORE":
                case "SENTSINCE":
                case "ON":
                    return ((DateTime)_value).CompareTo((DateTime)other._value);

                case "SMALLER":
                case "LARGER":
                    return ((long)_value).CompareTo((long)other._value);

                case "HEADER":
                    string[] v1 = (string[])_value;
                    string[] v2 = (string[])other._value;
                    // HEADER leaves are ordered by header name, then by the searched text.
                    int ret = v1[0].CompareTo(v2[0]);
                    if (ret != 0)
                        return ret;
                    return v1[1].CompareTo(v2[1]);

                default:
                    throw new InvalidOperationException(string.Format("Cannot compare '{0}' nodes.", _name));
            }
        }
    }
}
