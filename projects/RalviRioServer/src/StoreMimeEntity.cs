/*
 * Wraps one store MIME entity, and recursively its children, for the IMAP server's structure and
 * fetch requests. Header fields are read from a second entity loaded from the header text alone.
 * Date, transfer encoding, sizes, line counts and body streams come from the wrapped
 * EmailValidator, whose part data is fetched from the store by Gid, Mid and MimeEntityID only when
 * first needed. Most accessors catch their own errors and return a default such as text/plain,
 * null, an empty collection or zero. Dispose tears down the children first, then the wrapped
 * entity.
 */
using System;
using System.IO;
using RalviRio.Common.Mime;
using RalviRio.Core;
using Rebex.Mime;
using Rebex.Mime.Headers;
using RebexMimeEntity = Rebex.Mime.MimeEntity;
using RebexMimeOptions = Rebex.Mime.MimeOptions;
using TransferEncoding = System.Net.Mime.TransferEncoding;

internal sealed class StoreMimeEntity : IMimeEntity, IDisposable
{
    #region Constructor and Disposer

    private StoreSession session;
    /// <summary>
    /// gid and mid identify the message in the store and are passed unchanged to every child,
    /// because each part is fetched by message plus its MimeEntityID.
    /// </summary>
    private int gid;
    private long mid;
    private EmailValidator mimeEntity;
    private IMimeEntity[] children;
    /// <summary>
    /// Stays null if the header text failed to load; the header accessors then fall back to
    /// defaults.
    /// </summary>
    private RebexMimeEntity rebexMimeEntity;

    public StoreMimeEntity(StoreSession session, int gid, long mid, EmailValidator mimeEntity)
    {
        this.session = session;
        this.gid = gid;
        this.mid = mid;
        this.mimeEntity = mimeEntity;

        try
        {
            var entity = new RebexMimeEntity();
            entity.Options = (RebexMimeOptions)0xf12a;
            // Only the header text is loaded, which is enough for ContentType and header lookups
            // without fetching the body.
            using (var stream = new MemoryStream(Encodings.Encoding.GetBytes(mimeEntity.HeaderString)))
            {
                entity.Load(stream);
            }
            this.rebexMimeEntity = entity;
        }
        catch
        {
        }

        // Children are built eagerly from ChildEntities. StoreFolder.GetMessageMimeEntity
        // re-parses a root multipart that arrives without them.
        if (mimeEntity.ContentTypeIsMultipart)
        {
            var count = mimeEntity.ChildEntities.Count;
            this.children = new IMimeEntity[count];
            for (int i = 0; i < count; i++)
            {
                this.children[i] = new StoreMimeEntity(session, gid, mid, mimeEntity.ChildEntities[i]);
            }
        }
    }

    public void Dispose()
    {
        if (this.children != null)
        {
            foreach (var child in children) { child.Dispose(); }
            this.children = null;
        }

        this.rebexMimeEntity = null;

        DisposeHelper.DisposeAndNull(ref this.mimeEntity);
        this.session = null;
    }

    #endregion

    #region Methods

    public ContentType GetContentType()
    {
        try
        {
            if (this.rebexMimeEntity != null) { return this.rebexMimeEntity.ContentType; }
        }
        catch
        {
        }
        // Falls back to text/plain when the headers could not be loaded or reading the type fails.
        return new ContentType("text/plain");
    }

    public DateTime? GetDate()
    {
        try
        {
            // A missing Date header, or any failure while parsing it, gives null.
            string dateString = this.mimeEntity.GetRawFieldValue("date");
            if (dateString == null) { return null; }
            return DateTimeSerializer.SafeParseInetDate(dateString);
        }
        catch
        {
        }
        return null;
    }

    public string GetHeader(string name)
    {
        try
        {
            if (this.rebexMimeEntity != null)
            {
                var mimeHeader = this.rebexMimeEntity.Headers[name];
                // The header value is returned in its string form, or null when the header is
                // absent.
                return mimeHeader != null ? mimeHeader.Value.ToString() : null;
            }
        }
        catch
        {
        }
        return null;
    }

    public MailAddressCollection GetAddressHeader(string name)
    {
        try
        {
            if (this.rebexMimeEntity != null)
            {
                var mimeHeader = this.rebexMimeEntity.Headers[name];
                if (mimeHeader != null)
                {
                    // The parsed value may be an address list or a single address. A single
                    // address is returned through the conversion the return statement relies on,
                    // from MailAddress to MailAddressCollection.
                    var coll = mimeHeader.Value as MailAddressCollection;
                    if (coll != null) { return coll; }
                    var addr = mimeHeader.Value as MailAddress;
                    if (addr != null) { return addr; }
                }
                // An absent or non-address header gives an empty collection rather than null.
                return new MailAddressCollection();
            }
        }
        catch
        {
        }
        return new MailAddressCollection();
    }

    public string GetContentTransferEncoding()
    {
        // Maps the entity's encoding to its MIME token; Unknown and any unlisted value report
        // 7bit.
        switch (this.mimeEntity.ContentTransferEncoding)
        {
            case TransferEncoding.Base64:
                return "base64";
            case TransferEncoding.QuotedPrintable:
                return "quoted-printable";
            case TransferEncoding.SevenBit:
                return "7bit";
            case TransferEncoding.EightBit:
                return "8bit";
            case TransferEncoding.Unknown:
            default:
                return "7bit";
        }
    }

    public IMimeEntity[] GetChildren()
    {
        // Null for a non-multipart entity, since children is built only for multipart ones.
        return this.children;
    }

    public IMimeEntity GetInnerMessage()
    {
        // No inner message is ever exposed.
        return null;
    }

    public long GetRawLength()
    {
        try
        {
            // Reports the length in the part's transfer encoding, as it would be sent. Multipart
            // entities report 0.
            if (!this.mimeEntity.ContentTypeIsMultipart)
            {
                if (this.mimeEntity.Data == null && this.mimeEntity.ContentContainer != null)
                {
                    // Without loaded data, the length is asked from the store without downloading
                    // in three cases. It is used as is when the stored data is not decoded. For
                    // base64 it is computed from the decoded length. For 7bit or Unknown it is
                    // taken as equal. Other encodings, such as quoted-printable, need the data
                    // itself so it can be encoded.
                    if (!this.mimeEntity.ContentIsDecoded ||
                        this.mimeEntity.ContentIsDecoded && (this.mimeEntity.ContentTransferEncoding == TransferEncoding.Base64 || this.mimeEntity.ContentTransferEncoding == TransferEncoding.SevenBit || this.mimeEntity.ContentTransferEncoding == TransferEncoding.Unknown))
                    {
                        long dataLength = 0;
                        this.session.Invoke(service =>
                        {
                            dataLength = StoreMimeEntity.InternalRetrieveMimeEntityDataLength(service, gid, mid, this.mimeEntity);
                        });

                        if (!this.mimeEntity.ContentIsDecoded)
                        {
                            // Results are capped at int.MaxValue; a part of 3,000,000,000 bytes
                            // reports 2147483647.
                            return (int)Math.Min(int.MaxValue, dataLength);
                        }
                        else if (this.mimeEntity.ContentTransferEncoding == TransferEncoding.Base64)
                        {
                            return (int)Math.Min(int.MaxValue, ContentEncodingHelper.GetEncodedLength(dataLength));
                        }
                        else
                        {
                            return (int)Math.Min(int.MaxValue, dataLength);
                        }
                    }
                    else
                    {
                        // For the other encodings the data is fetched here, and the length is
                        // computed below by re-encoding it.
                        this.session.Invoke(service =>
                        {
                            StoreMimeEntity.InternalRetrieveMimeEntityData(service, gid, mid, this.mimeEntity, false);
                        });
                    }
                }
                if (this.mimeEntity.Data != null)
                {
                    // Decoded data is measured by running it through an encoder for its transfer
                    // encoding; undecoded or Unknown data is measured as stored.
                    if (this.mimeEntity.ContentIsDecoded && this.mimeEntity.ContentTransferEncoding != TransferEncoding.Unknown)
                    {
                        var encoder = ContentEncoderFactory.CreateFromEnconding(this.mimeEntity.ContentTransferEncoding);
                        // Rewound so the encoder reads the whole part, wherever an earlier read
                        // left the position.
                        this.mimeEntity.Data.Seek(0, SeekOrigin.Begin);
                        return (int)Math.Min(int.MaxValue, encoder.GetEncodedLength(this.mimeEntity.Data));
                    }
                    else
                    {
                        return (int)Math.Min(int.MaxValue, this.mimeEntity.Data.Length);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Exception("StoreMimeEntity.GetRawLength", ex);
        }
        // Multipart entities, failures and parts with no data all report 0.
        return 0;
    }

    public int GetRawLineCount()
    {
        try
        {
            string contentType = this.mimeEntity.ContentType;
            // Lines are counted only for text types, or when no type is set; every other type
            // reports 0.
            if (contentType == null || contentType.StartsWith("text/", StringComparison.Ordinal))
            {
                if (this.mimeEntity.Data == null && this.mimeEntity.ContentContainer != null)
                {
                    this.session.Invoke(service =>
                    {
                        InternalRetrieveMimeEntityData(service, gid, mid, this.mimeEntity, false);
                    });
                }
                if (this.mimeEntity.Data != null)
                {
                    if (this.mimeEntity.ContentIsDecoded && this.mimeEntity.ContentTransferEncoding != TransferEncoding.Unknown)
                    {
                        var encoder = ContentEncoderFactory.CreateFromEnconding(this.mimeEntity.ContentTransferEncoding);
                        // The data is encoded into a temporary stream so lines are counted in the
                        // transfer-encoded form, not the decoded one.
                        using (var storeDataStream = new MSMemoryStream())
                        {
                            this.mimeEntity.Data.Seek(0, SeekOrigin.Begin);
                            encoder.Encode(this.mimeEntity.Data, storeDataStream);
                            return (int)Math.Min(int.MaxValue, StreamHelper.ComputeLineCount(storeDataStream));
                        }
                    }
                    else
                    {
                        return (int)Math.Min(int.MaxValue, StreamHelper.ComputeLineCount(this.mimeEntity.Data));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Exception("StoreMimeEntity.GetRawLineCount", ex);
        }
        return 0;
    }

    public Stream GetStream(MessageParts content)
    {
        try
        {
            switch (content)
            {
                // Only the entity's own header text, encoded with the shared encoding.
                case MessageParts.Headers: return new MemoryStream(Encodings.Encoding.GetBytes(this.mimeEntity.HeaderString));
                case MessageParts.RawBody:
                    {
                        // Loads data for this part and every descendant, because building a
                        // multipart body writes out all its children.
                        this.session.Invoke(service =>
                        {
                            InternalRetrieveMimeEntityData(service, gid, mid, mimeEntity, true);
                        });
                        var mem = new MSMemoryStream();
                        try
                        {
                            var writer = new MimeBuilder();
                            writer.Build(mem, this.mimeEntity, true, null);
                            mem.Seek(0, SeekOrigin.Begin);
                            StoreFolder.InternalSkipHeaders(mem); // the entity's body, as BODY[n] gives it
                            return mem;
                        }
                        catch
                        {
                            // On failure the buffer is disposed and the error rethrown to the
                            // outer handler, which logs it and returns null.
                            DisposeHelper.DisposeAndNull(ref mem);
                            throw;
                        }
                    }
                // A whole-message stream is not offered per part; the exception is caught below,
                // and null is returned.
                case MessageParts.Full: throw new NotSupportedException();
                case MessageParts.None:
                default: return new MemoryStream();
            }
        }
        catch (Exception ex)
        {
            Logger.Exception("StoreMimeEntity.GetStream", ex);
            return null;
        }
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Loads this entity's data and, when recurse is set, the data of every descendant.
    /// </summary>
    private static void InternalRetrieveMimeEntityData(SessionContext service, int gid, long mid, EmailValidator mimeEntity, bool recurse)
    {
        InternalRetrieveMimeEntityData(service, gid, mid, mimeEntity);
        if (recurse && mimeEntity.ChildEntities != null)
        {
            foreach (var child in mimeEntity.ChildEntities)
            {
                InternalRetrieveMimeEntityData(service, gid, mid, child, recurse);
            }
        }
    }

    private static void InternalRetrieveMimeEntityData(SessionContext service, int gid, long mid, EmailValidator mimeEntity)
    {
        // Data that is already loaded is kept, so no second fetch happens.
        if (mimeEntity.Data != null) { return; }
        if (!mimeEntity.MimeEntityID.HasValue) { throw new InvalidOperationException("MimeEntityID is not set."); };
        // An entity without a content container or entry is left without data.
        if (mimeEntity.ContentContainer == null || mimeEntity.ContentEntry == null)
        {
            return;
        }
        var data = service.MessageRetrieveMimeEntityData(gid, mid, mimeEntity.MimeEntityID.Value);
        if (data != null)
        {
            mimeEntity.Data = data;
            data = null;
        }
        else
        {
            // A part the store cannot supply is flagged on the entity instead of throwing, and
            // Data stays null.
            mimeEntity.Errors |= MimeEntityErrors.DataNotAvailable;
        }
    }

    /// <summary>
    /// Unlike the loader, missing content is an error here, because no length can be reported for
    /// it; GetRawLength catches and logs it.
    /// </summary>
    private static long InternalRetrieveMimeEntityDataLength(SessionContext service, int gid, long mid, EmailValidator mimeEntity)
    {
        if (mimeEntity.Data != null) { return mimeEntity.Data.Length; }
        if (!mimeEntity.MimeEntityID.HasValue) { throw new InvalidOperationException("MimeEntityID is not set."); };
        if (mimeEntity.ContentContainer == null || mimeEntity.ContentEntry == null)
        {
            throw new InvalidOperationException("ContentContainer or ContentEntry not set. Data not available.");
        };
        return service.MessageRetrieveMimeEntityDataLength(gid, mid, mimeEntity.MimeEntityID.Value);
    }

    #endregion
}
