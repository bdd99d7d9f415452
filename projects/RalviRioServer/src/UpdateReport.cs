using System;
using System.Collections.Generic;
using System.Net;
using RalviRio.Core;

/// <summary>
/// The mail that tells the administrators about a newer version found by the online update check
/// (ArchiveFileGroupManager.HeartbeatMaybeOnlineUpdateCheck): the version, its build date, whether the support
/// contract must be extended first, and the download, change log and notice addresses. MessageFormatter renders it
/// (PlainText, Html); it sends no attachments.
/// </summary>
internal sealed class UpdateReport : IDisposable
{
	public UpdateReport(LicenseDetails license, int userCount, UpdateStatus status)
	{
		License = license;
		UserCount = userCount;
		Status = status;
	}

	public LicenseDetails License { get; }

	public int UserCount { get; }

	public UpdateStatus Status { get; }

	public MailAttachment[] Attachments
	{
		get { return null; }
	}

	/// <summary>
	/// The report's lines, label and value.
	/// </summary>
	public IEnumerable<KeyValuePair<string, string>> Lines
	{
		get
		{
			yield return new KeyValuePair<string, string>("New version", Status.Version);
			if (Status.BuildDate != null)
				yield return new KeyValuePair<string, string>("Build date", Status.BuildDate.Value.ToShortDateString());
			if (Status.UpdateAvailable == UpdateAvailability.ContractExtensionRequired)
				yield return new KeyValuePair<string, string>("Note", "The update needs an extended support contract.");
			yield return new KeyValuePair<string, string>("Users", UserCount.ToString());
			yield return new KeyValuePair<string, string>("Download", Status.DownloadUrl);
			yield return new KeyValuePair<string, string>("Changes", Status.ChangelogUrl);
			yield return new KeyValuePair<string, string>("Update notices", Status.UpdateNoticesUrl);
		}
	}

	public string PlainText
	{
		get
		{
			var text = new System.Text.StringBuilder();
			text.AppendLine("A new version of " + ProductInfo.GetFullAppName(false) + " is available.");
			text.AppendLine();
			foreach (var line in Lines)
			{
				if (line.Value != null)
					text.AppendLine(line.Key + ": " + line.Value);
			}
			return text.ToString();
		}
	}

	public string Html
	{
		get
		{
			var html = new System.Text.StringBuilder();
			html.Append("<p>").Append(WebUtility.HtmlEncode("A new version of " + ProductInfo.GetFullAppName(false) + " is available.")).Append("</p><table>");
			foreach (var line in Lines)
			{
				if (line.Value != null)
					html.Append("<tr><td>").Append(WebUtility.HtmlEncode(line.Key)).Append("</td><td>").Append(WebUtility.HtmlEncode(line.Value)).Append("</td></tr>");
			}
			html.Append("</table>");
			return html.ToString();
		}
	}

	public void Dispose()
	{
	}
}
