/*
 * Extracts PDF text by running an external parser that writes a temporary UTF-8 file. When
 * attachment indexing is enabled, a second program unpacks the embedded files, and their text,
 * obtained through the global filter registry, is appended to the result. Nesting settings are set
 * before Extract is called and are passed to each nested filter that accepts them, with the depth
 * raised by one. Depth 0 creates the base temp folder that deeper levels nest inside, and finally
 * blocks remove all temp files and folders.
 */
using RalviRio.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

internal sealed class PdfDocumentFilter : DocumentFilter, IIndexingSettings
{
	public PdfDocumentFilter(string extension)
		: base(extension)
	{
	}

	public override string InternalName
	{
		get
		{
			return "Built-in PDF Filter";
		}
	}

	public string BaseTargetFolder { get; set; }
	/// <summary>
	/// Holds extensions without the dot, such as "docx". Array.IndexOf compares case-sensitively
	/// against a lower-cased extension, so entries must be lower case to match.
	/// </summary>
	public string[] IndexAttachments { get; set; }
	public bool AttachmentsShouldBeIndexed { get; set; }
	public int RecursionDepth { get; set; }

	public override BinaryContent Extract(string path)
	{
		string tempOutputPath = MSTemp.GetTempFileName();
		try
		{
			// The parser folder matches the bitness of the running process. A missing parser gives
			// a null result, not an exception.
			string processPath = System.IO.Path.Combine(MSEnv.AppDir, "PDFParser_" + (MSEnv.Is64BitProcess ? "x64" : "x86"), "PDFParser.exe");
			if (!File.Exists(processPath))
			{
				return null;
			}

			ProcessStartInfo si = new ProcessStartInfo(processPath, "\"" + path + "\" \"" + tempOutputPath + "\"");
			si.CreateNoWindow = true;
			si.UseShellExecute = false;

			string terminalServicesAppServerFix = System.IO.Path.GetDirectoryName(processPath);
			if (terminalServicesAppServerFix != null)
			{
				si.WorkingDirectory = terminalServicesAppServerFix;
			}

			using (Process ps = Process.Start(si))
			{
			// After 60 seconds the process is killed. A timeout and a non-zero exit code both
			// return null.
			if (!ps.WaitForExit(60000))
			{
				Logger.Error("PDFParser.exe did not return for 60 seconds. Killing process.");
				ps.Kill();
				return null;
			}
			else if (ps.ExitCode != 0)
			{
				Logger.Error("PDFParser.exe returned error code $ while extracting text.", ps.ExitCode);
				return null;
			}
			}

			BinaryContent plaintext;
			using (Stream tempStream = FileOperations.OpenRead(tempOutputPath))
			using (StreamReader sr = new StreamReader(tempStream, Encoding.UTF8))
			{
				plaintext = new BinaryContent(sr);
			}

			if (AttachmentsShouldBeIndexed)
			{
				ExtractEmbeddedAttachments(path, plaintext);
			}

			return plaintext;
		}
		finally
		{
			if (File.Exists(tempOutputPath))
			{
				FileOperations.DeleteFile(tempOutputPath);
			}
		}
	}

	private void ExtractEmbeddedAttachments(string path, BinaryContent plaintext)
	{
		// Depth 0 is the top-level PDF, so with the limit of 10, depths 0 to 10 are unpacked and
		// depth 11 stops.
		if (RecursionDepth > MaxRecursionDepth)
		{
			Logger.Info($"Reached recursion depth {RecursionDepth}. Stop parsing embedded attachments for file \"{path}\".");
			return;
		}

		// Failures are logged and swallowed, so the parser's own text is still returned.
		try
		{
			MaybeExtractEmbeddedPlaintext(path, plaintext);
		}
		catch (Exception e)
		{
			Logger.Exception("BuiltInPdfFilter.ExtractEmbeddedAttachments", e);
		}
	}

	private void MaybeExtractEmbeddedPlaintext(string path, BinaryContent plaintext)
	{
		string targetFolder;
		if (RecursionDepth == 0)
		{
			// The top level uses a folder named after the PDF in the temp directory, for example
			// "report" for "report.pdf", and records it as the base.
			targetFolder = System.IO.Path.Combine(MSTemp.GetTempFileDirectory(), System.IO.Path.GetFileNameWithoutExtension(path));
			BaseTargetFolder = targetFolder;
		}
		else
		{
			// Deeper levels use unique subfolders inside the base, such as "2-<guid>".
			targetFolder = System.IO.Path.Combine(BaseTargetFolder, RecursionDepth + "-" + Guid.NewGuid());
		}

		Directory.CreateDirectory(targetFolder);

		try
		{
			if (ExtractEmbeddedFilesFromPDF(path, targetFolder))
			{
				foreach (string filePath in Directory.GetFiles(targetFolder))
				{
					try
					{
						// The extension is lower-cased to meet the registry's lower-case rule.
						// Files without an extension are skipped, and the finally block still
						// deletes them.
						string fileExtension = FileNameHelper.SafeGetExtension(filePath)?.ToLowerInvariant();

						if (string.IsNullOrWhiteSpace(fileExtension))
						{
							Logger.Warn($"Unexpected file {filePath} found. File will be ignored.");
							continue;
						}

						// Trims the dot so ".docx" becomes "docx" for the list lookup.
						if (Array.IndexOf(IndexAttachments, fileExtension.TrimStart(new []{'.'})) == -1)
						{
							Logger.Warn($"Unexpected file {filePath} found. Not in List of to be indexed extension. File will be ignored.");
							continue;
						}

						DocumentFilter embeddeddFilter = DocumentFilterRegistry.Global.GetFilter(fileExtension);
						if (embeddeddFilter != null)
						{
							// For PDFs the registry returns a new filter instance on each lookup,
							// so setting nesting state here leaves this filter's own settings
							// unchanged.
							IIndexingSettings embeddedSettings = embeddeddFilter as IIndexingSettings;
							if (embeddedSettings != null)
							{
								embeddedSettings.BaseTargetFolder = BaseTargetFolder;
								embeddedSettings.AttachmentsShouldBeIndexed = AttachmentsShouldBeIndexed;
								embeddedSettings.IndexAttachments = IndexAttachments;
								embeddedSettings.RecursionDepth = RecursionDepth + 1;
							}

							using (BinaryContent embeddedPlainText = embeddeddFilter.Extract(filePath))
							{
								// A single space keeps the last word of the earlier text apart
								// from the embedded text.
								using (var pdfDelim = new BinaryContent(" "))
								{
									plaintext.Append(pdfDelim);
								}
								plaintext.Append(embeddedPlainText);
							}
						}
						else
						{
							Logger.Error($"Filter for embedded document \"{filePath}\" is missing.");
						}
					}
					finally
					{
						if (File.Exists(filePath))
						{
							FileOperations.DeleteFile(filePath);
						}
					}
				}
			}

		}
		finally
		{
			// Deletes recursively; at depth 0 this removes the base folder together with anything
			// the nested levels left behind.
			Directory.Delete(targetFolder, true);
		}
	}

	private bool ExtractEmbeddedFilesFromPDF(string path, string targetFolder)
	{
		string processPath = System.IO.Path.Combine(MSEnv.AppDir, "RalviRioPDFEmbeddedFilesExtractor.exe");

		if (!File.Exists(processPath))
		{
			// Just to be sure that this will be fixed when this happens.
			throw new Exception("RalviRioPDFAttachmentExtractor.exe missing!");
		}

		string indexedAttachments = string.Join(" ", IndexAttachments);

		ProcessStartInfo si = new ProcessStartInfo(processPath, " \"" + path + "\" \"" + targetFolder + "\" \"" + indexedAttachments + "\"");
		si.CreateNoWindow = true;
		si.UseShellExecute = false;

		string terminalServicesAppServerFix = System.IO.Path.GetDirectoryName(processPath);
		if (terminalServicesAppServerFix != null)
		{
			si.WorkingDirectory = terminalServicesAppServerFix;
		}

		using (Process ps = Process.Start(si))
		{
		// Returning false tells the caller there are no embedded files to read.
		if (!ps.WaitForExit(60000))
		{
			Logger.Error("RalviRioPDFAttachmentExtractor.exe did not return for 60 seconds. Killing process.");
			ps.Kill();
			return false;
		}
		else if (ps.ExitCode != 0)
		{
			Logger.Error("RalviRioPDFAttachmentExtractor.exe returned error code $ while extracting text.", ps.ExitCode);
			return false;
		}
		}

		return true;
	}
}
