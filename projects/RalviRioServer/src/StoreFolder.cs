/*
 * Exposes one store folder to the IMAP server as a mailbox backed by a shared MailboxContext. The
 * constructor captures the context's message list, unique ids, validity and next id. Message
 * accessors index that list and fetch content, headers or parsed MIME structure through the
 * session. Search translates a few fixed IMAP search shapes into store criteria. Dispose hands the
 * context back to the session for release and clears the fields; after that, most members throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common.Types;
using Rebex.Net;

internal sealed class StoreFolder : IImapFolder, IDisposable
{
    private StoreSession session;
    /// <summary>
    /// Held only so Dispose can hand the shared context back; it is released once and then set to
    /// null.
    /// </summary>
    private MailboxContext _folderContentsForRelease;

    private string folder;
    private MessageList messageList;
    private int[] uniqueIdList;
    private int uniqueIdValidity;
    private int nextUniqueId;

    private bool isDisposed;

    #region Constructor and Disposer

    public StoreFolder(StoreSession session, MailboxContext folderContents)
    {
        if (session == null) { throw new ArgumentNullException("session"); }
        if (folderContents == null) { throw new ArgumentNullException("folderContents"); }

        this.session = session;
        this._folderContentsForRelease = folderContents;

        this.folder = folderContents.Folder;
        // Indices passed to the accessors below are positions in this list, which
        // FolderContentsProvider sorts by unique id.
        this.messageList = folderContents.MessageList;
        this.uniqueIdList = folderContents.MessageList.UniqueIdList;
        this.uniqueIdValidity = folderContents.MessageList.UniqueIdValidity;
        this.nextUniqueId = folderContents.MessageList.NextUniqueId;
    }

    public void Dispose()
    {
        // The session is read once and set to null afterwards, so a second Dispose does not
        // release the context again.
        var session = this.session;
        if (session != null)
        {
            session.ReleaseFolderContents(_folderContentsForRelease);
            _folderContentsForRelease = null;
        }

        this.session = null;
        this.folder = null;
        this.messageList = null;
        this.uniqueIdList = null;

        this.isDisposed = true;
    }

    #endregion

    #region Properties

    public int GetMessageCount()
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreFolder"); }
        return this.messageList.Count;
    }

    public int GetUniqueIdValidity()
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreFolder"); }
        return this.uniqueIdValidity;
    }

    public int GetNextUniqueId()
    {
        return this.nextUniqueId;
    }

    public int[] GetUniqueIdList()
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreFolder"); }
        return this.uniqueIdList;
    }

    public long GetMessageEstimatedSize(int index)
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreFolder"); }
        return this.messageList[index].EstimatedSize;
    }

    public long GetMessageSize(int index)
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreFolder"); }
        var info = this.messageList[index];
        // The exact size comes from downloading the full MIME stream and reading its Length,
        // unlike GetMessageEstimatedSize, which returns the stored estimate. The stream is closed
        // afterwards.
        using (Stream stream = this.InternalGetFullMessageStream(info.Gid, info.Mid))
        {
            return stream.Length;
        }
    }

    public DateTime GetMessageInternalDate(int index)
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreFolder"); }
        return this.messageList[index].InternalDate;
    }

    public int[] Search(ImapSearchParameter searchParameter)
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreFolder"); }
        var criteria = InternalRalviRioSearchCriteriaFromImapSearchParameter(searchParameter);
        // Null criteria means the search shape could not be translated. In that case null is
        // returned rather than an empty result.
        if (criteria != null)
        {
            SearchResult2 searchResult = null;
            try
            {
                session.Invoke(service =>
                {
                    // The search covers this folder alone, without subfolders.
                    criteria.Folder = folder;
                    criteria.FolderRecurse = false;
                    searchResult = service.MessageSearch(Guid.Empty, criteria, true);
                });
            }
            catch (Exception ex)
            {
                // A failed store search is logged and treated as no matches, which yields an empty
                // array.
                Logger.Exception("StoreFolder.Search:MessageSearchNative", ex);
                searchResult = new SearchResult2();
            }

            var searchResultIndexList = new List<int>();
            foreach (var searchResultItem in searchResult)
            {
                // Hits are mapped back to positions in this folder's list by Gid and Mid. Hits
                // with no matching message in the list are dropped.
                var index = this.messageList.FindIndex(m => m.Gid == searchResultItem.Gid && m.Mid == searchResultItem.Mid);
                if (index != -1) { searchResultIndexList.Add(index); }
            }
            return searchResultIndexList.ToArray();
        }
        else
        {
            return null;
        }
    }

    private static MessageSearchCriteria InternalRalviRioSearchCriteriaFromImapSearchParameter(ImapSearchParameter sp)
    {
        string patternString;
        try
        {
            var sb = new System.Text.StringBuilder();
            var values = new List<string>();
            // The parameter tree is first flattened to a text pattern in which each distinct
            // string value becomes <n>. This lets supported shapes be matched as strings, whatever
            // text is searched for.
            InternalImapSearchParameterToPattern(sb, sp, values);
            patternString = sb.ToString();
        }
        catch (Exception ex)
        {
            Logger.Exception("StoreFolder.InternalRalviRioSearchCriteriaFromImapSearchParameter:InternalImapSearchParameterToPattern", ex);
            return null;
        }

        // Only these exact shapes are supported. For example, SUBJECT "x" gives 'SUBJECT <0>'. OR
        // FROM x (OR SUBJECT x (OR TO x CC x)) with one shared value gives the last case, a query
        // over subject and address fields.
        switch (patternString)
        {
            case "SUBJECT <0>": return new MessageSearchCriteria { Query = sp.Value as string, QuerySubject = true };
            case "FROM <0>": return new MessageSearchCriteria { From = sp.Value as string };
            // TO and CC both map to the To criterion.
            case "TO <0>":
            case "CC <0>": return new MessageSearchCriteria { To = sp.Value as string };
            // In the OR shapes every leaf shares value <0>, so the first child's value stands for
            // all of them.
            case "(OR TO <0> CC <0>)": return new MessageSearchCriteria { To = sp[0].Value as string };
            case "(OR FROM <0> (OR SUBJECT <0> (OR TO <0> CC <0>)))": return new MessageSearchCriteria { Query = sp[0].Value as string, QuerySubject = true, QueryFromToCcBcc = true };
        }

        // Any other shape is unsupported, including AND, NOT, unnamed leaves or differing values.
        return null;
    }

    /// <summary>
    /// Recursively writes sp in prefix form. A string leaf becomes its upper-cased name, plus
    /// '&lt;n&gt;' when it has a string value. And/Or become '(AND a b)' or '(OR a b)', and a
    /// one-child Not becomes 'NOT a'. An unnamed leaf or a Not with any other child count writes
    /// '?', which matches no supported pattern.
    /// </summary>
    private static void InternalImapSearchParameterToPattern(System.Text.StringBuilder sb, ImapSearchParameter sp, List<string> values)
    {
        switch (sp.Type)
        {
            case ImapSearchParameterType.String:
                {
                    if (sp.Name != null)
                    {
                        sb.Append(sp.Name.ToUpperInvariant());
                    }
                    else
                    {
                        sb.Append('?');
                    }
                    string valueString = sp.Value as string;
                    if (valueString != null)
                    {
                        sb.Append(' ');
                        // Equal strings reuse one placeholder. So 'OR TO x CC x' gives '(OR TO <0>
                        // CC <0>)', while differing values give <0> and <1>.
                        int index = values.IndexOf(valueString);
                        if (index == -1)
                        {
                            values.Add(valueString);
                            index = values.Count - 1;
                        }
                        sb.Append("<" + index.ToString() + ">");
                    }
                    break;
                }
            case ImapSearchParameterType.And:
            case ImapSearchParameterType.Or:
                {
                    sb.Append('(');
                    if (sp.Type == ImapSearchParameterType.And) { sb.Append("AND "); } else { sb.Append("OR "); };
                    for (int index = 0; index < sp.ChildCount; index++)
                    {
                        if (index != 0) { sb.Append(' '); }
                        InternalImapSearchParameterToPattern(sb, sp[index], values);
                    }
                    sb.Append(')');
                    break;
                }
            case ImapSearchParameterType.Not:
                {
                    if (sp.ChildCount == 1)
                    {
                        sb.Append("NOT ");
                        InternalImapSearchParameterToPattern(sb, sp[0], values);
                    }
                    else
                    {
                        sb.Append('?');
                    }
                    break;
                }
        }
    }

    #endregion

    #region Store Imap Folder Methods

    public System.IO.Stream InternalGetFullMessageStream(int gid, long mid)
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreFolder"); }

        Stream result = null;
        session.Invoke(s =>
        {
            result = s.MessageRetrieveMimeStream(gid, mid, false);
        });
        // The stream is rewound so callers read from the first byte of the message.
        result.Seek(0, SeekOrigin.Begin);
        return result;
    }

    internal static void InternalSkipHeaders(Stream stream)
    {
        // Slides a four-byte window over the stream and stops right after the first CR LF CR LF,
        // leaving the position at the body's first byte. If that sequence never appears, the
        // stream is read to its end.
        var buffer = new int[4];
        do
        {
            int b = stream.ReadByte();
            if (b < 0) { break; }
            Array.Copy(buffer, 1, buffer, 0, 3);
            buffer[3] = b;
        } while (buffer[0] != 0x0d || buffer[1] != 0x0a || buffer[2] != 0x0d || buffer[3] != 0x0a);
    }

    public System.IO.Stream GetMessageStream(int index, MessageParts content)
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreFolder"); }

        var info = this.messageList[index];
        switch (content)
        {
            case MessageParts.Headers:
                {
                    string headers = null;
                    // Headers arrive as a string and are turned into bytes with the shared
                    // Encodings.Encoding.
                    session.Invoke(s => { headers = s.MessageRetrieveHeaders(info.Gid, info.Mid); });
                    return new MemoryStream(Encodings.Encoding.GetBytes(headers));
                }
            case MessageParts.RawBody:
                {
                    // The body is the full message stream, positioned just past the blank line
                    // that ends the headers.
                    var stream = this.InternalGetFullMessageStream(info.Gid, info.Mid);
                    InternalSkipHeaders(stream);
                    return stream;
                }
            case MessageParts.Full:
                {
                    return this.InternalGetFullMessageStream(info.Gid, info.Mid);
                }
            case MessageParts.None:
            default:
                {
                    // None and any unlisted part yield an empty, non-writable stream.
                    return new MemoryStream(new byte[] { }, false);
                }
        }
    }

    public IMimeEntity GetMessageMimeEntity(int index, MimeEntityScope content)
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreFolder"); }

        var info = this.messageList[index];
        try
        {
            EmailValidator mimeEntity = null;

            // RootHeaders needs only the header text, so no body data is fetched.
            if (content == MimeEntityScope.RootHeaders)
            {
                string headerString = null;
                session.Invoke(service => { headerString = service.MessageRetrieveHeaders(info.Gid, info.Mid); });
                mimeEntity = new EmailValidator();
                mimeEntity.HeaderString = headerString;
            }
            else
            {
                session.Invoke(service =>
                {
                    MessageArchiveInfo archiveInfo;
                    service.MessageRetrieve(info.Gid, info.Mid, true, false, out archiveInfo, out mimeEntity);
                });

                // StoreMimeEntity builds its child tree from ChildEntities for every multipart
                // entity. A multipart without them is therefore replaced by a fresh parse of the
                // raw stream.
                if (mimeEntity.ContentTypeIsMultipart)
                {
                    if (mimeEntity.ChildEntities == null || mimeEntity.ChildEntities.Count == 0)
                    {
                        //ChildEntities are not filled, retrieve raw and parse again
                        DisposeHelper.DisposeAndNull(ref mimeEntity);
                        Stream stream = null;
                        session.Invoke(service => { stream = service.MessageRetrieveMimeStream(info.Gid, info.Mid, false); });
                        using (stream)
                        {
                            var parser = new MimeParser();
                            mimeEntity = parser.Parse(stream, false);
                        }
                    }
                }
            }
            // The wrapper gets the session and message ids so each part can load its data later,
            // when first needed.
            return new StoreMimeEntity(session, info.Gid, info.Mid, mimeEntity);
        }
        catch (Exception ex)
        {
            // Any failure is logged and reported as null instead of being thrown to the IMAP
            // layer.
            Logger.Exception("StoreFolder.GetMessageMimeEntity", ex);
            return null;
        }
    }

    #endregion
}
