/*
 * Checks the three command-line arguments, confirms that the input PDF and output folder exist,
 * then runs Extractor and maps each outcome to its own exit code. The checks run in order, so the
 * first one that fails sets the code; any exception, whether from argument handling or from
 * extraction, gives 40.
 */
using System;
using System.IO;
using System.Linq;

namespace RalviRio.PDFEmbeddedFilesExtractor
{
    class Program
    {
        private const int ReturnCodeSuccess = 0;
        private const int ReturnCodeInvalidArguments = 10;
        private const int ReturnCodeInputPdfNotFound = 30;
        private const int ReturnCodeExtractionFailed = 40;
        private const int ReturnCodeOutputFolderNotFound = 50;

        static int Main(string[] args)
        {
            try
            {
                // The count check has to come first because ExtractCommandLine reads args[0] to
                // args[2] with no bounds checks.
                if (args.Length != 3)
                {
                    Console.WriteLine("Invalid number of arguments. 3 arguments needed.");
                    return ReturnCodeInvalidArguments;
                }

                if (!ExtractCommandLine(args, out string sourcepdf, out string outputFolder, out string[] indexAttachments))
                {
                    return ReturnCodeInvalidArguments;
                }

                if (!File.Exists(sourcepdf))
                {
                    Console.WriteLine($"File \"{sourcepdf}\" cannot be found.");
                    return ReturnCodeInputPdfNotFound;
                }

                if (!Directory.Exists(outputFolder))
                {
                    Console.WriteLine($"Folder \"{outputFolder}\" cannot be found.");
                    return ReturnCodeOutputFolderNotFound;
                }

                Extractor extractor = new Extractor()
                {
                    SourcePdf = sourcepdf,
                    OutputFolder = outputFolder,
                    IndexAttachments = indexAttachments
                };
                extractor.Run();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return ReturnCodeExtractionFailed;
            }

            // Also reached when the PDF has no attachments or none match, so 0 means no error
            // rather than files written.
            return ReturnCodeSuccess;
        }

        private static bool ExtractCommandLine(string[] args, out string sourcepdf, out string outputFolder, out string[] indexAttachments)
        {
            sourcepdf = args[0];
            outputFolder = args[1];
            string indexExtensions = args[2];
            // The third argument is a space-separated list: "pdf  docx" gives ["pdf","docx"],
            // while a value of only spaces gives an empty array and fails the check below.
            indexAttachments = indexExtensions.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (string.IsNullOrEmpty(sourcepdf))
            {
                Console.WriteLine("sourcepdf missing");
            }
            if (string.IsNullOrEmpty(outputFolder))
            {
                Console.WriteLine("outputfolder missing");
            }
            if (!indexAttachments.Any())
            {
                Console.WriteLine("indexAttachments missing");
            }
            // Every missing value is reported before returning, so the user sees all the problems
            // at once rather than only the first.
            return !string.IsNullOrEmpty(sourcepdf) && !string.IsNullOrEmpty(outputFolder) && indexAttachments.Any();
        }
    }
}
