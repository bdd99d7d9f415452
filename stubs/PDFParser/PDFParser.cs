// Stand-in for the maker's separate PDF text parser PDFParser_x64/PDFParser.exe (not in the first commit), which
// PdfDocumentFilter.Extract runs beside the program: PDFParser.exe PDF OUTPUT writes the PDF's text as UTF-8 into OUTPUT
// (the words of each page, a line per page) and exits 0; a PDF that can't be read exits 1. Over PdfPig.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UglyToad.PdfPig;

static class PDFParser
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: PDFParser.exe PDF OUTPUT");
            return 2;
        }
        try
        {
            using (PdfDocument document = PdfDocument.Open(args[0]))
            using (var output = new StreamWriter(args[1], false, new UTF8Encoding(false)))
            {
                foreach (var page in document.GetPages())
                {
                    output.WriteLine(string.Join(" ", page.GetWords().Select(word => word.Text)));
                }
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}
