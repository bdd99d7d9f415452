/*
 * Drives the extractor executable beside the test assembly as a child process and checks its exit
 * codes and the files it writes. PdfWithAttachments builds each input PDF by hand as ASCII text,
 * so a test decides exactly which attachments the name tree lists. NewFolder gives each test fresh
 * folders for input and output. Quote wraps paths because Run joins its arguments with single
 * spaces into one command line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace RalviRio.Tests.Extractor
{
    /// <summary>Runs RalviRioPDFEmbeddedFilesExtractor.exe as the server's PdfDocumentFilter does.</summary>
    public class ExtractorTests
    {
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalviRioPDFEmbeddedFilesExtractor.exe");

        static int Run(params string[] args)
        {
            // Standard output is redirected so the child's console text stays out of the test
            // output; only the exit code is returned.
            var si = new ProcessStartInfo(Exe, string.Join(" ", args)) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var ps = Process.Start(si))
            {
                // Reading the redirected output to the end before WaitForExit keeps the child from
                // blocking on a full pipe buffer, which would leave WaitForExit waiting forever.
                ps.StandardOutput.ReadToEnd();
                ps.WaitForExit();
                return ps.ExitCode;
            }
        }

        static string Quote(string s) => "\"" + s + "\"";

        static string NewFolder()
        {
            // A random name under the temp folder gives every call its own empty directory, so
            // Directory.GetFiles counts no files from another test or run.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A one-page PDF with the page's text (Helvetica) whose name tree holds the given embedded files.</summary>
        internal static byte[] PdfWithAttachments(string text, params (string Name, string Content)[] files)
        {
            var objects = new List<string>();
            var names = new StringBuilder();
            for (int i = 0; i < files.Length; i++)
            {
                // Objects are numbered in this order: catalog 1, pages 2, page 3, then a filespec
                // and its embedded file for each attachment, then the content stream and the font.
                // With two files the filespecs are 4 and 6, the embedded files 5 and 7, the
                // content stream 8 and the font 9.
                int spec = 4 + 2 * i;
                names.Append($"({files[i].Name}) {spec} 0 R ");
            }
            objects.Add($"<< /Type /Catalog /Pages 2 0 R /Names << /EmbeddedFiles << /Names [{names}] >> >> >>");
            objects.Add("<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
            int n = files.Length, content = 4 + 2 * n;
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 100] /Resources << /Font << /F1 {content + 1} 0 R >> >> /Contents {content} 0 R >>");
            for (int i = 0; i < files.Length; i++)
            {
                objects.Add($"<< /Type /Filespec /F ({files[i].Name}) /UF ({files[i].Name}) /EF << /F {5 + 2 * i} 0 R >> >>");
                objects.Add($"<< /Type /EmbeddedFile /Length {files[i].Content.Length} >>\nstream\n{files[i].Content}\nendstream");
            }
            string page = $"BT /F1 12 Tf 10 50 Td ({text}) Tj ET";
            objects.Add($"<< /Length {page.Length} >>\nstream\n{page}\nendstream");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            var pdf = new StringBuilder("%PDF-1.7\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // The offset is counted in characters. The text is ASCII-encoded at one byte per
                // character, so this equals the byte offset the xref table needs.
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            // Entry 0 is the free entry that heads the table, so both the count here and Size in
            // the trailer are one more than the number of objects.
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append($"{offset:D10} 00000 n \n");
            }
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        [Fact]
        public void WritesOnlyTheListedAttachments()
        {
            string dir = NewFolder(), output = NewFolder();
            string pdf = Path.Combine(dir, "mail.pdf");
            File.WriteAllBytes(pdf, PdfWithAttachments("", ("invoice.xml", "<invoice/>"), ("notes.txt", "skip me")));

            // The third argument names the extensions to extract. Of the two attachments only
            // invoice.xml matches, so it must be the only file written, with its content
            // unchanged.
            Assert.Equal(0, Run(Quote(pdf), Quote(output), Quote("pdf xml")));

            Assert.Equal(new[] { Path.Combine(output, "invoice.xml") }, Directory.GetFiles(output));
            Assert.Equal("<invoice/>", File.ReadAllText(Path.Combine(output, "invoice.xml")));
        }

        [Fact]
        public void ErrorsGiveTheStatedExitCodes()
        {
            string dir = NewFolder();
            string pdf = Path.Combine(dir, "mail.pdf");
            string broken = Path.Combine(dir, "broken.pdf");
            File.WriteAllBytes(pdf, PdfWithAttachments("", ("a.xml", "<a/>")));
            File.WriteAllText(broken, "this is no PDF");

            // Two arguments and a blank extension list both give 10. A missing input gives 30, a
            // missing output folder gives 50, and a file that is no PDF gives 40.
            Assert.Equal(10, Run(Quote(pdf), Quote(dir)));
            Assert.Equal(10, Run(Quote(pdf), Quote(dir), Quote(" ")));
            Assert.Equal(30, Run(Quote(Path.Combine(dir, "missing.pdf")), Quote(dir), "xml"));
            Assert.Equal(50, Run(Quote(pdf), Quote(Path.Combine(dir, "missing")), "xml"));
            Assert.Equal(40, Run(Quote(broken), Quote(dir), "xml"));
        }
    }
}
