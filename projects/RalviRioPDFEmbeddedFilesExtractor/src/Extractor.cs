/*
 * Opens a PDF with PdfPig, goes through its embedded files and writes to OutputFolder only those
 * whose extension is in IndexAttachments, logging each decision to the console. SourcePdf,
 * OutputFolder and IndexAttachments must all be set before Run is called; Program sets them after
 * checking that the file and folder exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace RalviRio.PDFEmbeddedFilesExtractor
{
    public class Extractor
    {
        public string SourcePdf { get; set; }
        public string OutputFolder { get; set; }
        /// <summary>
        /// Each attachment's extension is lowercased and stripped of its dot, then found with a
        /// case-sensitive search, so entries must be lowercase with no leading dot, such as "pdf"
        /// rather than ".PDF".
        /// </summary>
        public string[] IndexAttachments { get; set; }

        public void Run()
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            Console.WriteLine($"Opening \"{SourcePdf}\" to look for attachments");
            using (var document = PdfDocument.Open(SourcePdf))
            {
                Console.WriteLine($"Document uses version {document.Version} of the PDF specification.");
                if (document.Advanced.TryGetEmbeddedFiles(out IReadOnlyList<EmbeddedFile> embeddedFiles))
                {
                    // A null list is treated like an empty one, so both reach the "does not
                    // contain" message.
                    if ((embeddedFiles?.Count ?? 0) > 0)
                    {
                        Console.WriteLine($"Document contains {embeddedFiles.Count} embedded files.");
                        foreach (var embeddedFile in embeddedFiles)
                        {
                            //Find invalid characters like "*?\/" and replace them with "_"
                            string filename = new string(embeddedFile.Name.Select(c => invalidChars.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());
                            // The extension is taken from the raw name, not the cleaned filename;
                            // for "Report.PDF" it is ".PDF", which the else branch turns into
                            // "pdf".
                            string extension = Path.GetExtension(embeddedFile.Name);
                            if (string.IsNullOrEmpty(extension))
                            {
                                Console.WriteLine($"Embedded document \"{embeddedFile.Name}\" does not have an extension.");
                            }
                            else
                            {
                                extension = extension.ToLowerInvariant().TrimStart('.');
                                if (Array.IndexOf(IndexAttachments, extension) != -1)
                                {
                                    string path = Path.Combine(OutputFolder, filename);
                                    Console.WriteLine($"Embedded document \"{embeddedFile.Name}\" will be materialized as \"{path}\".");
                                    // An existing file with the same cleaned name is overwritten,
                                    // so when two attachments clean to the same name, only the
                                    // last one is kept.
                                    File.WriteAllBytes(path, embeddedFile.Bytes.ToArray());
                                }
                                else
                                {
                                    Console.WriteLine($"Embedded document \"{embeddedFile.Name}\" is not in the list of extensions to be indexes. Will not be extracted.");
                                }
                            }
                        }
                        // Returning here skips the message below, which is reached only when no
                        // embedded files were found.
                        return;
                    }
                }
                Console.WriteLine($"Document does not contain embedded files.");
            }
        }
    }
}
