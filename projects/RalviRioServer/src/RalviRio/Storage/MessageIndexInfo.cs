/*
 * Builds a disposable snapshot of a mail message's searchable fields. Create copies deduplicated
 * address lists, the subject, the priority and the attachment file names, and takes an RTF body
 * blob from the message. For each attachment whose lowercased extension is in the caller's list,
 * it calls GetAttachmentBody and keeps only non-empty results as ContentDocument entries.
 * GetAttachmentBody returns content only for attachments carrying both a MIME entity and an
 * attached-message reference: in memory for the RFC mail extractor, otherwise through a temporary
 * file. Dispose releases the body and every kept attachment blob, so the instance owns them.
 */
namespace RalviRio.Storage
{
    using RalviRio.Common;
    using RalviRio.Common.Mail;
    using RalviRio.Core;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public sealed class MessageIndexInfo : IDisposable
    {
        /// <summary>
        /// Each address array is null, never zero-length, when its source lists were all null or
        /// empty.
        /// </summary>
        private IMailAddress[] from;
        private IMailAddress[] to;
        private IMailAddress[] cc;
        private IMailAddress[] bcc;
        private string subject;
        private int priority;
        private string[] attachments;
        private ContentBlob body;
        /// <summary>
        /// Stays null until some attachment yields non-empty content, so callers must expect null
        /// rather than an empty list.
        /// </summary>
        private List<ContentDocument> indexedAttachments;

        /// <summary>
        /// Private so that instances can only come from Create.
        /// </summary>
        private MessageIndexInfo()
        {
        }

        public static MessageIndexInfo Create(IMailMessage message, string[] attachmentExtensions)
        {
            if (message == null) { throw new ArgumentNullException(@"message"); }

            MessageIndexInfo retval = new MessageIndexInfo();
            // Sender is merged after From, so a Sender entry identical to a From entry is dropped
            // and the From order comes first.
            retval.from = MergeAddresses(message.From, message.Sender);
            retval.to = MergeAddresses(message.To);
            retval.cc = MergeAddresses(message.Cc);
            retval.bcc = MergeAddresses(message.Bcc);
            retval.subject = message.Subject;
            retval.priority = message.Priority;
            retval.attachments = GetAttachmentNames(message.Attachments);
            // The body blob belongs to this instance and is released in Dispose.
            retval.body = message.CreateRtfBody();
            // With no configured extensions, text extraction is skipped entirely and
            // IndexedAttachments stays null.
            if ((attachmentExtensions != null) && (attachmentExtensions.Length > 0) && (message.Attachments != null))
            {
                foreach (IMailAttachment attachment in message.Attachments)
                {
                    if (attachment.FileName != null)
                    {
                        string attachmentExtensionRaw = Utilities.GetExtension(attachment.FileName);
                        if (attachmentExtensionRaw != null)
                        {
                            // For "Report.PDF" the leading dots are trimmed and the rest
                            // lowercased to "pdf". Array.IndexOf matches exactly and
                            // case-sensitively, so configured entries must be lowercase and have
                            // no dot.
                            string attachmentExtension = attachmentExtensionRaw.TrimStart(new char[] { '.' }).ToLowerInvariant();
                            if ((attachmentExtension != null) && (attachmentExtension != string.Empty) && (Array.IndexOf<string>(attachmentExtensions, attachmentExtension) != -1))
                            {
                                ContentBlob attachmentBody = GetAttachmentBody(attachment);
                                if (attachmentBody != null)
                                {
                                    // An empty blob is not kept, so it is disposed here. Otherwise
                                    // nothing would release it.
                                    if (attachmentBody.Length > 0)
                                    {
                                        ContentDocument newIndexedAttachment = new ContentDocument(attachment.FileName, attachmentBody);
                                        if (retval.indexedAttachments == null)
                                        {
                                            retval.indexedAttachments = new List<ContentDocument>();
                                        }
                                        retval.indexedAttachments.Add(newIndexedAttachment);
                                    }
                                    else
                                    {
                                        attachmentBody.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the distinct addresses from all lists in argument order, skipping null lists. It
        /// returns null instead of an empty array when nothing is found.
        /// </summary>
        internal static IMailAddress[] MergeAddresses(params IMailAddress[][] addresses)
        {
            List<IMailAddress> list = new List<IMailAddress>();
            for (int i = 0; i < addresses.Length; i++)
            {
                if (addresses[i] != null)
                {
                    foreach (IMailAddress address in addresses[i])
                    {
                        // Linear search per address, so the cost grows with the square of the
                        // address count. Both fields must match exactly, so "A@x" and "a@x" stay
                        // separate entries.
                        if (list.Find(
                            delegate(IMailAddress addr)
                            {
                                return (addr.DisplayName == address.DisplayName) && (addr.EmailAddress == address.EmailAddress);
                            } ) == null)
                        {
                            // Copies into a new MailingAddress, so the result holds none of the
                            // message's own address objects.
                            list.Add(new MailingAddress { DisplayName = address.DisplayName, EmailAddress = address.EmailAddress });
                        }
                    }
                }
            }
            if (list.Count == 0)
            {
                return null;
            }
            return list.ToArray();
        }

        /// <summary>
        /// Collects only named attachments. Null input or no names yields null, not an empty array.
        /// </summary>
        private static string[] GetAttachmentNames(IMailAttachment[] attachments)
        {
            if (attachments == null) { return null; }
            List<string> results = new List<string>();
            foreach (IMailAttachment attachment in attachments)
            {
                if (attachment.FileName != null)
                {
                    results.Add(attachment.FileName);
                }
            }
            if (results.Count == 0)
            {
                return null;
            }
            return results.ToArray();
        }

        /// <summary>
        /// Returns null unless the attachment has a MIME entity with data and also references an
        /// attached message. A plain file attachment therefore yields no content here.
        /// </summary>
        private static ContentBlob GetAttachmentBody(IMailAttachment attachment)
        {
            if (attachment == null) { throw new ArgumentNullException(@"attachment"); }

            if (attachment.References != null)
            {
                MailAttachmentRef reference = Array.Find(attachment.References, delegate(MailAttachmentRef attachmentRef) { return attachmentRef is MimeEntityRef; }) as MimeEntityRef;
                if (reference != null)    // Attachment content is a standard MIME attachment
                {
                    MimeEntity contentEntity = ((MimeEntityRef)reference).MimeEntity;
                    if ((contentEntity != null) && (contentEntity.Data != null))
                    {
                        string extension;
                        try
                        {
                            // Unlike in Create, this extension is not trimmed of dots. It chooses
                            // the extractor and also ends the temporary file name.
                            extension = Utilities.GetExtension(attachment.FileName).ToLowerInvariant();
                            IMailMessageRef otherMessageRef = Array.Find(attachment.References, delegate(MailAttachmentRef attachmentRef) { return attachmentRef is IMailMessageRef; }) as IMailMessageRef;
                            if (otherMessageRef != null)    // Attachment is an attached e-mail message
                            {
                                ContentExtractor attachmentExtractor = ContentExtractor.GetContentExtractor(extension);
                                if (attachmentExtractor != null)
                                {
                                    if (attachmentExtractor is RfcMailContentExtractor)
                                    {
                                        // The RFC mail extractor reads from a stream, so the
                                        // entity is saved to memory and no temporary file is
                                        // needed.
                                        using (MSMemoryStream stream = new MSMemoryStream())
                                        {
                                            contentEntity.Save(stream);
                                            stream.Flush();
                                            // Saving leaves the position at the end, so rewinding
                                            // lets the extractor read from the first byte.
                                            stream.Seek(0, SeekOrigin.Begin);
                                            return (attachmentExtractor as RfcMailContentExtractor).ExtractContentFromStream(stream);
                                        }
                                    }
                                    else
                                    {
                                        // Joins Gid, Mid and a new GUID, so concurrent extractions
                                        // of the same message never share a file.
                                        string tempFileName = otherMessageRef.Gid.ToString() + @"-" + otherMessageRef.Mid.ToString() + @"-" + Guid.NewGuid().ToString() + extension;
                                        string tempFilePath = Path.Combine(MSTemp.GetTempFileDirectory(), tempFileName);
                                        try
                                        {
                                            using (Stream tempFileStream = MSFile.OpenWrite(tempFilePath)) { contentEntity.Save(tempFileStream); }
                                            return attachmentExtractor.ExtractContentFromFile(tempFilePath);
                                        }
                                        finally
                                        {
                                            // Runs after both success and an exception, so the
                                            // temporary file is removed before the result returns
                                            // or the error reaches the catch below.
                                            if (File.Exists(tempFilePath)) { File.Delete(tempFilePath); }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Any failure is logged and swallowed, and the method returns null.
                            // One bad attachment never stops Create from finishing the others.
                            DebugLog.LogException(@"Error while extracting content from Attachment.", exception);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Releases the body blob and every kept attachment blob.
        /// </summary>
        public void Dispose()
        {
            Utilities.DisposeAndNull<ContentBlob>(ref body);
            if (indexedAttachments != null)
            {
                for (int i = 0; i < indexedAttachments.Count; i++)
                {
                    IDisposable attachment = indexedAttachments[i];
                    if (attachment != null)
                    {
                        // The slot is cleared before disposing, so the list never holds an
                        // already-disposed entry.
                        indexedAttachments[i] = null;
                        attachment.Dispose();
                    }
                }
                // Dropping the list makes a repeated call skip the loop, and IndexedAttachments
                // then returns null.
                indexedAttachments = null;
            }
        }

        /// <summary>
        /// These properties return the internal arrays themselves, so a caller that changes an
        /// element changes this instance.
        /// </summary>
        public IMailAddress[] From
        {
            get
            {
                return from;
            }
        }

        public IMailAddress[] To
        {
            get
            {
                return to;
            }
        }

        public IMailAddress[] Cc
        {
            get
            {
                return cc;
            }
        }

        public IMailAddress[] Bcc
        {
            get
            {
                return bcc;
            }
        }

        public string Subject
        {
            get
            {
                return subject;
            }
        }

        public int Priority
        {
            get
            {
                return priority;
            }
        }

        public string[] Attachments
        {
            get
            {
                return attachments;
            }
        }

        public ContentBlob Body
        {
            get
            {
                return body;
            }
        }

        /// <summary>
        /// Null when no attachment produced content or after Dispose.
        /// </summary>
        public List<ContentDocument> IndexedAttachments
        {
            get
            {
                return indexedAttachments;
            }
        }
    }
}
