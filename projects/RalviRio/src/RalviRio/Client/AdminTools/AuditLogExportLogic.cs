/*
 * Exports audit log data to per-day CSV files under a progress dialog, optionally deleting each
 * exported day's logs afterwards. The work runs inside a callback handed to
 * TerminalProgressDialog.Run, which supplies a terminal ID that every interface call receives. For
 * each day in the half-open range, it reports percent progress, fetches that day's data as a
 * stream and writes it to a file named after the date, replacing any existing file. A day's logs
 * are deleted only after that day's file has been written.
 */
using System;
using System.IO;
using System.Windows.Forms;

using RalviRio.Common.Progress;
using RalviRio.Core;

namespace RalviRio.Client.AdminTools
{
    public class AuditLogExportLogic
    {
        public static readonly string LogExportFilePrefix = "LogExport-";
        public static readonly string LogExportFileExtension = "csv";

        public static void Run(IWin32Window owner, DateTime fromIncluding, DateTime toExcluding, string exportTargetDir, bool deleteAfterExport, string reason)
        {
            TerminalProgressDialog.Run(owner, (terminalID) =>
            {
                // Days drops any partial day. For example, Jan 1 00:00 to Jan 4 00:00 gives 3 and
                // exports Jan 1, 2 and 3. A range shorter than one day gives 0, so no files are
                // written and progress goes straight from 0 to 100.
                var dayCount = (toExcluding - fromIncluding).Days;
                ClientContext.Current.Intf.AuditLogSetPercentProgress(terminalID, 0);

                var pgr = new ProgressRange(0, dayCount);

                if (!Directory.Exists(exportTargetDir))
                {
                    Directory.CreateDirectory(exportTargetDir);
                }

                for (var i = 0; i < dayCount; i++)
                {
                    var day = fromIncluding.AddDays(i);
                    ClientContext.Current.Intf.AuditLogSetPercentProgress(terminalID, pgr.GetProgressPercentage(i, dayCount));

                    // get data
                    var fileData = ClientContext.Current.Intf.AuditLogGetExportDataForDate(terminalID, day);
                    // A stream shorter than 5 bytes counts as no data for that day: no file is
                    // written, and that day's logs are kept even when deleteAfterExport is set.
                    if (fileData.Length >= 5)
                    {
                        // save
                        var exportFilePath = Path.Combine(exportTargetDir, $"{LogExportFilePrefix}{day:yyyyMMdd}.{LogExportFileExtension}");
                        if (File.Exists(exportFilePath))
                        {
                            FileOperations.DeleteFile(exportFilePath);
                        }

                        // Rewinds the stream so the whole stream is written, whatever position the
                        // fetch left it at.
                        fileData.Position = 0;
                        FileOperations.WriteStreamToFile(exportFilePath, fileData);

                        // delete
                        if (deleteAfterExport)
                        {
                            // Runs only after the write above has returned, so a failed write
                            // never leads to deleting that day.
                            ClientContext.Current.Intf.AuditLogDeleteLogFilesForDate(terminalID, day, reason);
                        }
                    }
                }

                ClientContext.Current.Intf.AuditLogSetPercentProgress(terminalID, 100);
                return null;
            }, "AuditLog_Export", true);
        }
    }
}
