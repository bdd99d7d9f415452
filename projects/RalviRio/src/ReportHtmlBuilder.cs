/*
 * Builds an HTML error report for a finished job: the encoded result message, the user messages,
 * then each folder with errors followed by its failing items. Each folder or item that carries
 * ErrorDetails is added to the caller's errorInfos list. Its position there is written into a
 * Details link that calls window.external.ShowDetails, so the hosting viewer can find the entry by
 * that number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using RalviRio.Common.Dialogs;

internal static class ReportHtmlBuilder
{
    /// <summary>
    /// Its CSS holds literal braces, so it goes straight into the StringBuilder and must never pass
    /// through String.Format; the templates below use {0} and {1} as placeholders.
    /// </summary>
    private const string HtmlHeader = @"
<html><head><style>
body { font-family: Tahoma; font-size: 8.25pt; margin-left: 16px; margin-top: 16px; margin-right: 16px; margin-bottom: 8px; }
div, td { font-family: Tahoma; font-size: 8.25pt; }
div.logheadermessage { font-size: 9pt; font-weight: bold; margin-bottom: 16px; }
a { color: #0000ff; background-color: transparent; }
</style></head><body>
";

    private const string HtmlLogHeaderTemplate = @"
<div class=""logheadermessage"">{0}</div>
";

    private const string HtmlFolderHeaderTemplate = @"
<div>
    <table cellspacing=""0"" cellpadding=""0"" border=""0"">
    <tr>
        <td valign=""top""><img src=""res://RalviRioResources.dll/10/FOLDER16.PNG""></td>
        <td valign=""top"" width=""100%"" style=""padding-left: 8px; padding-bottom: 8px; font-weight: bold"">{0}</td>
    </tr>
    </table>
</div>
";

    private const string HtmlFolderErrorTemplate = @"
<div style=""margin-left: 16px;"">
    <table cellspacing=""0"" cellpadding=""0"" border=""0"">
    <tr>
        <td valign=""top""><img src=""res://RalviRioResources.dll/10/ERROR16.PNG""></td>
        <td valign=""top"" width=""100%"" style=""padding-left: 8px; padding-bottom: 8px;"">{0}</td>
    </tr>
    </table>
</div>
";

    private const string HtmlItemTemplate = @"
<div style=""margin-left: 16px;"">
    <table cellspacing=""0"" cellpadding=""0"" border=""0"">
    <tr>
        <td valign=""top""><img src=""res://RalviRioResources.dll/10/ERROR16.PNG""></td>
        <td valign=""top"" width=""100%"" style=""padding-left: 8px; padding-bottom: 8px; ""><span style=""font-weight: bold"">{0}</span><br/>{1}</td>
    </tr>
    </table>
</div>
";

    private const string HtmlFooter = @"
</ul>
</body>
</html>";

    public static String GetResultHtml(IWorkerReport report, List<ErrorDetail> errorInfos)
    {
        var bodyText = new StringBuilder(HtmlHeader);

        // Display texts are HTML-encoded before they go into the templates.
        var encodedResultMessage = HtmlHelper.Encode(report.ResultMessage);
        bodyText.Append(String.Format(HtmlLogHeaderTemplate, encodedResultMessage));

        HtmlViewerDialog.FormatUserMessages(report.GetMessages(), bodyText);

        foreach (var folderResult in report.GetFoldersWithErrors())
        {
            bodyText.AppendFormat(HtmlFolderHeaderTemplate, HtmlHelper.Encode(folderResult.DisplayText));

            if (folderResult.ErrorMessage != null)
            {
                // -1 means no Details link. Otherwise the index is Count - 1 right after the add,
                // which stays correct even when the caller's list was not empty. Example: in an
                // empty list, a folder with details gets 0, and its first item with details then
                // gets 1.
                var errorInfoIndex = -1;
                if (folderResult.ErrorDetails != null)
                {
                    errorInfos.Add(folderResult);
                    errorInfoIndex = errorInfos.Count - 1;
                }
                bodyText.AppendFormat(HtmlFolderErrorTemplate, InternalFormatError(folderResult.ErrorMessage, errorInfoIndex));
            }

            foreach (var itemResult in folderResult.GetItemsWithErrors())
            {
                var errorInfoIndex = -1;
                if (itemResult.ErrorDetails != null)
                {
                    errorInfos.Add(itemResult);
                    errorInfoIndex = errorInfos.Count - 1;
                }
                // An item row is written even when its ErrorMessage is null; the message cell is
                // then empty.
                bodyText.AppendFormat(HtmlItemTemplate, HtmlHelper.Encode(itemResult.DisplayText), InternalFormatError(itemResult.ErrorMessage, errorInfoIndex));
            }
        }

        bodyText.Append(HtmlFooter);

        return bodyText.ToString();
    }

    private static String InternalFormatError(String errorMessage, int errorInfoIndex)
    {
        if (errorMessage == null)
        {
            return String.Empty;
        }

        // The message goes through HtmlHelper with window.external.OpenURL passed as a script
        // name; InvariantCulture below keeps the index as plain digits in the script call.
        var errorMessageHtml = HtmlHelper.ConvertPlainTextToHtml(errorMessage, true, "window.external.OpenURL");
        if (errorInfoIndex != -1)
        {
            errorMessageHtml +=
                "&nbsp;&nbsp;<a href=\"#\" onclick=\"window.external.ShowDetails(" +
                errorInfoIndex.ToString(CultureInfo.InvariantCulture) + "); return false;\">Details...</a>";
        }
        return errorMessageHtml;
    }
}
