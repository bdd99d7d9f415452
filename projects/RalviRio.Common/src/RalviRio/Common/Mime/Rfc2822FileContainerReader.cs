/*
 * Reads a message (RFC 2822) carried as an attachment as a container of files: every entity of it
 * with a file name becomes one entry, its name and its decoded content. The message is split by the
 * project's MimeParser.
 */
using System.Collections.Generic;
using System.IO;

namespace RalviRio.Common.Mime
{
    public sealed class Rfc2822FileContainerEntry
    {
        public Rfc2822FileContainerEntry(string fileName, RalviRio.Core.MSMemoryStream content)
        {
            FileName = fileName;
            Content = content;
        }

        public string FileName { get; }

        public RalviRio.Core.MSMemoryStream Content { get; }
    }

    public sealed class Rfc2822FileContainerReader
    {
        private readonly List<Rfc2822FileContainerEntry> _entries;

        public Rfc2822FileContainerReader(List<Rfc2822FileContainerEntry> entries)
        {
            _entries = entries;
        }

        /// <summary>
        /// Adds the files of the message in the stream (from its current position) to the list, depth first.
        /// </summary>
        public void Read(Stream stream)
        {
            using (EmailValidator message = new MimeParser().Parse(stream, true))
            {
                Add(message);
            }
        }

        private void Add(EmailValidator entity)
        {
            if (entity.FileName != null && entity.Data != null)
            {
                var content = new RalviRio.Core.MSMemoryStream();
                entity.GetDecodedData(content);
                content.Seek(0, SeekOrigin.Begin);
                _entries.Add(new Rfc2822FileContainerEntry(entity.FileName, content));
            }
            foreach (EmailValidator child in entity.ChildEntities)
            {
                Add(child);
            }
        }
    }
}
