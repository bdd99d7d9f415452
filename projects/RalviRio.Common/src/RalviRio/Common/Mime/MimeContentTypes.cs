/*
 * File name extensions for MIME content types (".pdf" for "application/pdf"), from MimeKit's table.
 * The message text types (text/plain, text/html) have none here: an unnamed inline part of those
 * types is the message body, not a file.
 */
using System;

namespace RalviRio.Common.Mime
{
    public static class MimeContentTypes
    {
        /// <summary>
        /// The extension with its dot, or null where the type is unknown, missing or message text.
        /// Parameters after the type (";charset=...") are ignored.
        /// </summary>
        public static string GetExtensionFromContentType(string contentType)
        {
            if (string.IsNullOrEmpty(contentType))
            {
                return null;
            }
            string mimeType = contentType.Split(';')[0].Trim().ToLowerInvariant();
            if (mimeType == "text/plain" || mimeType == "text/html")
            {
                return null;
            }
            string extension;
            return MimeKit.MimeTypes.TryGetExtension(mimeType, out extension) ? extension : null;
        }
    }
}
