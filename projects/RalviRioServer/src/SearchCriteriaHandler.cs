/*
 * Serves the search form page and a set of AJAX actions that keep a user's search criteria in
 * per-user data storage. WrappedProcessRequest sends three-segment paths whose middle segment is
 * "ajax" to an action chosen by the last segment, and sends everything else to the HTML page.
 * Named criteria are stored under the "SearchCriteria" area, keyed by name. The current form state
 * lives under "WebAccess"/"LastSearchCriteria", which init, clear and save-last read or write.
 * Each AJAX action checks the anti-XSRF token in the UTF-8 decoded POST data before it touches
 * storage. Criteria go to the client as a query string and come back through
 * SearchCriteriaConverter.FromQueryString.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Web;

internal sealed class SearchCriteriaHandler : HandlerBase
{
    public SearchCriteriaHandler(ServiceClient2 serviceClient)
        : base(serviceClient)
    {
    }

    public override void WrappedProcessRequest(RequestContext context)
    {
        // Only a path shaped like x/ajax/action reaches the switch. An unknown action such as
        // "ajax/rename" matches no case, does not return, and gets the full page instead of an
        // error.
        if (context.RequestVPath.Length == 3)
        {
            if (context.RequestVPath[1] == "ajax")
            {
                switch (context.RequestVPath[2])
                {
                    case "init":
                        ProcessAjaxInitRequest(context);
                        return;
                    case "clear":
                        ProcessAjaxClearRequest(context);
                        return;
                    case "load":
                        ProcessAjaxLoadRequest(context);
                        return;
                    case "save":
                        ProcessAjaxSaveRequest(context);
                        return;
                    case "save-last":
                        ProcessAjaxSaveLastRequest(context);
                        return;
                    case "list":
                        ProcessAjaxListRequest(context);
                        return;
                    case "delete":
                        ProcessAjaxDeleteRequest(context);
                        return;
                }
            }
        }
        // The fallback for every path not handled above, including paths of any other length.
        ProcessPageRequest(context);
    }

    /// <summary>
    /// Fills Search.html with four drop-down option lists and the localized labels. In each list
    /// the first option is the one marked selected.
    /// </summary>
    private void ProcessPageRequest(RequestContext context)
    {
        string template = GetTemplate("Search.html");

        StringBuilder dateRangeOptions = new StringBuilder();
        // Option values are the enum members' numeric values, because the "D" format writes the
        // number and not the member name. The form therefore posts numbers back to the converter.
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.NotSpecified.ToString("D"), SR.SearchDrNotSpecified, true));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.Today.ToString("D"), SR.SearchDrToday, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.Yesterday.ToString("D"), SR.SearchDrYesterday, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.ThisWeek.ToString("D"), SR.SearchDrThisWeek, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.LastWeek.ToString("D"), SR.SearchDrLastWeek, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.ThisMonth.ToString("D"), SR.SearchDrThisMonth, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.LastMonth.ToString("D"), SR.SearchDrLastMonth, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.ThisYear.ToString("D"), SR.SearchDrThisYear, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.LastYear.ToString("D"), SR.SearchDrLastYear, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.OlderThanRange.ToString("D"), SR.SearchDrOlderThanRange, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.NotOlderThanRange.ToString("D"), SR.SearchDrNotOlderThanRange, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.OlderThanDate.ToString("D"), SR.SearchDrOlderThanDate, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.NotOlderThanDate.ToString("D"), SR.SearchDrNotOlderThanDate, false));
        dateRangeOptions.Append(CreateOption(MessageSearchCriteria.DateRangeEnum.Custom.ToString("D"), SR.SearchDrCustom, false));
        SetTemplateValue(ref template, "dateRangeOptions", dateRangeOptions.ToString());

        StringBuilder dateIntervalOptions = new StringBuilder();
        dateIntervalOptions.Append(CreateOption(DateInterval.Day.ToString("D"), SR.SearchDateIntervalDay, true));
        dateIntervalOptions.Append(CreateOption(DateInterval.Week.ToString("D"), SR.SearchDateIntervalWeek, false));
        dateIntervalOptions.Append(CreateOption(DateInterval.Month.ToString("D"), SR.SearchDateIntervalMonth, false));
        dateIntervalOptions.Append(CreateOption(DateInterval.Year.ToString("D"), SR.SearchDateIntervalYear, false));
        SetTemplateValue(ref template, "dateIntervalOptions", dateIntervalOptions.ToString());

        StringBuilder sizeOptions = new StringBuilder();
        // Size options use short text codes, not numbers, and the criteria converter has to
        // recognise them.
        sizeOptions.Append(CreateOption("*", SR.SearchSoNotSpecified, true));
        sizeOptions.Append(CreateOption("min", SR.SearchSoMinimal, false));
        sizeOptions.Append(CreateOption("max", SR.SearchSoMaximal, false));
        sizeOptions.Append(CreateOption("bet", SR.SearchSoBetween, false));
        SetTemplateValue(ref template, "sizeOptions", sizeOptions.ToString());

        StringBuilder priorityOptions = new StringBuilder();
        priorityOptions.Append(CreateOption("0", SR.SearchPrNotSpecified, true));
        priorityOptions.Append(CreateOption("1", SR.SearchPrLow, false));
        priorityOptions.Append(CreateOption("2", SR.SearchPrMedium, false));
        priorityOptions.Append(CreateOption("3", SR.SearchPrHigh, false));
        SetTemplateValue(ref template, "priorityOptions", priorityOptions.ToString());

        // Each placeholder is looked up as a resource named "Search" plus the placeholder, so
        // "TbNewQuery" reads "SearchTbNewQuery". The text is then HTML-encoded.
        foreach (string localizePlaceholder in localizePlaceholders)
            SetTemplateValue(ref template, localizePlaceholder, HtmlEncoder.Encode(SR.ResourceManager.GetString("Search" + localizePlaceholder)));

        context.WriteResponse(200, "text/html", template);
    }

    /// <summary>
    /// Both value and text are HTML-encoded, so resource text cannot inject markup. For example,
    /// CreateOption("1", "Low", false) gives &lt;option value="1"&gt;Low&lt;/option&gt;, and with
    /// true the tag gains " selected".
    /// </summary>
    private static string CreateOption(string value, string displayText, bool selected)
    {
        return string.Format("<option value=\"{0}\"{1}>{2}</option>", HtmlEncoder.Encode(value), (selected ? " selected" : ""), HtmlEncoder.Encode(displayText));
    }


    /// <summary>
    /// Returns the last saved criteria. A load or deserialize failure is swallowed, so a missing or
    /// corrupt record is treated like no record.
    /// </summary>
    private void ProcessAjaxInitRequest(RequestContext context)
    {
        ValidateAntiXsrfToken(context.GetRequestPostData(Encoding.UTF8));

        MessageSearchCriteria criteria = null;
        try
        {
            criteria = MessageSearchCriteria.Deserialize(Service.UserDataLoad(Service.SessionGetUserName(), "WebAccess", "LastSearchCriteria"));
        }
        catch { }
        if (criteria != null)
        {
            InternalWriteMessageSearchCriteria(context, criteria);
        }
        else
        {
            // With nothing usable stored, the clear path answers instead. It also writes fresh
            // defaults over the stored last criteria.
            ProcessAjaxClearRequest(context);
        }
    }

    /// <summary>
    /// Builds default criteria: every text scope is on, subfolders are included, and all four date
    /// bounds are set to today's server-local date. The defaults are saved as the last criteria
    /// before they are returned, so a later init returns the same state.
    /// </summary>
    private void ProcessAjaxClearRequest(RequestContext context)
    {
        ValidateAntiXsrfToken(context.GetRequestPostData(Encoding.UTF8));

        MessageSearchCriteria criteria = new MessageSearchCriteria();
        criteria.QueryAttachmentContents = true;
        criteria.QueryAttachments = true;
        criteria.QueryFromToCcBcc = true;
        criteria.QueryMessageBody = true;
        criteria.QuerySubject = true;
        // Admins start in a folder named after their user name. Other users get a null folder.
        criteria.Folder = Service.SessionGetUserIsAdmin() ? Service.SessionGetUserName() : null;
        criteria.FolderRecurse = true;
        criteria.DateRangeFrom = DateTime.Now.Date;
        criteria.DateRangeTo = DateTime.Now.Date;
        criteria.ArchiveDateRangeFrom = DateTime.Now.Date;
        criteria.ArchiveDateRangeTo = DateTime.Now.Date;
        Service.UserDataSave(Service.SessionGetUserName(), "WebAccess", "LastSearchCriteria", criteria.SerializeAsString());

        InternalWriteMessageSearchCriteria(context, criteria);
    }

    /// <summary>
    /// Returns one named criteria set. When the normalized name is null the answer is 404 and
    /// storage is not read.
    /// </summary>
    private void ProcessAjaxLoadRequest(RequestContext context)
    {
        NameValueCollection url = context.GetRequestPostData(Encoding.UTF8);
        ValidateAntiXsrfToken(url);

        string name = StringHelper.Normalize(url["name"]);
        if (name == null)
        {
            context.WriteResponse404NotFound();
            return;
        }

        MessageSearchCriteria criteria = MessageSearchCriteria.Deserialize(Service.UserDataLoad(Service.SessionGetUserName(), "SearchCriteria", name));
        InternalWriteMessageSearchCriteria(context, criteria);
    }

    /// <summary>
    /// Turns the posted form fields straight into criteria and stores them under the posted name.
    /// The same name check and 404 answer as load apply.
    /// </summary>
    private void ProcessAjaxSaveRequest(RequestContext context)
    {
        NameValueCollection url = context.GetRequestPostData(Encoding.UTF8);
        ValidateAntiXsrfToken(url);

        string name = StringHelper.Normalize(url["name"]);
        if (name == null)
        {
            context.WriteResponse404NotFound();
            return;
        }

        string serializedCriteria = SearchCriteriaConverter.FromQueryString(url).SerializeAsString();
        Service.UserDataSave(Service.SessionGetUserName(), "SearchCriteria", name, serializedCriteria);

        context.WriteResponse(200, "text/plain", "OK");
    }

    /// <summary>
    /// Same conversion as save, but with no name. The result goes to the last-criteria slot that
    /// init reads.
    /// </summary>
    private void ProcessAjaxSaveLastRequest(RequestContext context)
    {
        NameValueCollection url = context.GetRequestPostData(Encoding.UTF8);
        ValidateAntiXsrfToken(url);

        string serializedCriteria = SearchCriteriaConverter.FromQueryString(url).SerializeAsString();
        Service.UserDataSave(Service.SessionGetUserName(), "WebAccess", "LastSearchCriteria", serializedCriteria);
        context.WriteResponse(200, "text/plain", "OK");
    }

    /// <summary>
    /// Lists saved names one per line, sorted with the default string comparer. Empty names are
    /// skipped, and no saved names gives an empty body.
    /// </summary>
    private void ProcessAjaxListRequest(RequestContext context)
    {
        ValidateAntiXsrfToken(context.GetRequestPostData(Encoding.UTF8));

        List<string> searches = new List<string>(Service.UserDataList(Service.SessionGetUserName(), "SearchCriteria"));
        searches.Sort();
        StringBuilder sb = new StringBuilder();
        foreach (string search in searches)
        {
            if (search != "")
                sb.AppendLine(search);
        }
        context.WriteResponse(200, "text/plain", sb.ToString());
    }

    /// <summary>
    /// Deletes one named set. A null normalized name answers 404 before any delete call.
    /// </summary>
    private void ProcessAjaxDeleteRequest(RequestContext context)
    {
        NameValueCollection url = context.GetRequestPostData(Encoding.UTF8);
        ValidateAntiXsrfToken(url);

        string name = StringHelper.Normalize(url["name"]);
        if (name == null)
        {
            context.WriteResponse404NotFound();
            return;
        }

        Service.UserDataDelete(Service.SessionGetUserName(), "SearchCriteria", name);

        context.WriteResponse(200, "text/plain", "OK");
    }

    /// <summary>
    /// Shared writer for init, clear and load: the criteria become name/value pairs, which
    /// JsonHelper.BuildQueryString joins into a plain-text body.
    /// </summary>
    private void InternalWriteMessageSearchCriteria(RequestContext context, MessageSearchCriteria criteria)
    {
        string serializedCriteria = JsonHelper.BuildQueryString(SearchCriteriaConverter.ToQueryString(criteria));
        context.WriteResponse(200, "text/plain", serializedCriteria);
    }

    /// <summary>
    /// Placeholder names, one per line. Each must exist in both the template and the resources
    /// under a "Search" prefix.
    /// </summary>
    private static string[] localizePlaceholders = StringHelper.ReadAllLines(
@"TbNewQuery
TbLoadCriteria
TbSaveCriteria
UiH1
UiFullText
UiSearchFor
UiSubject
UiSenderRecp
UiMessageBody
UiAttachments
UiAttContents
UiGeneral
UiFolder
UiFolderAllReadable
UiIncludeSubfolders
UiFrom
UiTo
UiArchiveDate
UiDate
UiDateTo
UiExtended
UiMessagesWithWithout
UiMessagesWith
UiMessagesWithout
UiSize
UiSizeAnd
UiPriority
UiSearch
DgSelectFolder
DgSelectFolderAll
DgLoadCriteria
DgSaveCriteria
DgSaveAsName
CmOK
CmCancel");
}
