/*
 * Builds a plain-text summary from a worker report. It lists the result message, the messages, and
 * folders and items with errors numbered in order. Each child report follows under its own
 * heading, and the full error details for that level come last.
 */
using System;
using System.Text;

namespace RalviRio.Client.Cmd {

	public static class TextReport {
		public static string GetResultText(IWorkerReport report) {
			StringBuilder sb = new StringBuilder();
			GetResultText(report, sb);
			return sb.ToString();
		}

		static void GetResultText(IWorkerReport report, StringBuilder sb) {
			// Each recursion level has its own list, so numbering restarts at 1 inside every
			// child, and a child's details print within its section, before the parent's. For
			// example, a folder error followed by an item error are numbered #1 and #2.
			System.Collections.Generic.List<string> errorDetails = new System.Collections.Generic.List<string>();

			sb.AppendLine(report.ResultMessage);
			bool newLineWritten = false;
			foreach (var message in report.GetMessages()) {
				// The blank separator line is written only when there is at least one message.
				if (!newLineWritten) {
					sb.AppendLine();
					newLineWritten = true;
				}

				sb.AppendLine(message.Type.ToString() + ": " + message.Text);
			}

			foreach (FolderReference folder in report.GetFoldersWithErrors()) {
				sb.AppendLine();
				sb.AppendLine("[" + folder.DisplayText + "]");
				if (folder.ErrorMessage != null) {
					errorDetails.Add(folder.ErrorDetails);
					sb.AppendLine();
					sb.AppendLine("Error #" + errorDetails.Count + ": " + folder.ErrorMessage);
				}
				foreach (ItemErrorEntry item in folder.GetItemsWithErrors()) {
					errorDetails.Add(item.ErrorDetails);
					sb.AppendLine();
					sb.AppendLine("    " + (item.DisplayText == null ? "(unknown item)" : item.DisplayText));
					sb.AppendLine("    Error #" + errorDetails.Count + ": " + (item.ErrorMessage == null ? "(unknown error)" : item.ErrorMessage));
				}
			}
			var childReports = new System.Collections.Generic.List<IWorkerReport>(report.GetChildReports());
			if (childReports != null && childReports.Count > 0) {
				foreach (IWorkerReport childReport in childReports) {
					sb.AppendLine();
					sb.AppendLine("*** " + (childReport.ProfileName == null ? "Unnamed Profile" : childReport.ProfileName) + " ***");
					sb.AppendLine();
					GetResultText(childReport, sb);
				}
			}
			for (int i = 0; i < errorDetails.Count; i++) {
				sb.AppendLine();
				sb.AppendLine("*** Error #" + (i + 1) + " Details ***");
				sb.AppendLine();
				sb.AppendLine(errorDetails[i].Trim());
			}
		}
	}
}
