/*
 * Builds the settings page with two drop-downs, the server's current time zone name and localized
 * labels, and reads no request data. The culture list holds every specific culture, sorted
 * case-insensitively by display name. The time zone list holds the system zones, sorted by base
 * UTC offset and then by display name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using RalviRio.Common;
using RalviRio.Web;

internal sealed class SettingsPageHandler : HandlerBase
{
    public SettingsPageHandler(ServiceClient2 serviceClient) : base(serviceClient)
    {
    }

    public override void WrappedProcessRequest(RequestContext context)
    {
        string template = GetTemplate("Settings.html");

        SortableStringList cultureEntries = new SortableStringList();
        foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            cultureEntries.Add(ci.DisplayName + "|" + ci.Name);
        cultureEntries.Sort(StringComparison.CurrentCultureIgnoreCase);

        StringBuilder cultureOptionsSB = new StringBuilder();
        foreach (string entry in cultureEntries)
        {
            // Splitting at the last '|' keeps a display name that contains '|' whole.
            int p = entry.LastIndexOf('|');
            cultureOptionsSB.AppendFormat("<option value=\"{0}\">{1}</option>\r\n", HtmlEncoder.Encode(entry.Substring(p + 1)), HtmlEncoder.Encode(entry.Substring(0, p)));
        }
        SetTemplateValue(ref template, "cultureOptions", cultureOptionsSB.ToString());

        TimeZoneInfo tzi = TimeZoneInfo.Local;
        // Shows the daylight or the standard name, depending on whether the current instant falls
        // in daylight time in the server's zone.
        string timeZoneName = tzi.IsDaylightSavingTime(DateTime.UtcNow) ? tzi.DaylightName : tzi.StandardName;
        SetTemplateValue(ref template, "strServerLocalTimeZone", HtmlEncoder.Encode(SR.SettingsUiServerLocalTimeZone + " (" + timeZoneName + ")"));
        
        StringBuilder timeZoneOptionsSB = new StringBuilder();
        List<TimeZoneInfo> ltzi = new List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());
        // Base offset ignores daylight saving, so UTC-05:00 zones come before UTC+01:00 all year.
        // Zones with equal offsets are ordered by display name, ignoring case under the invariant
        // culture.
        ltzi.Sort((a, b) =>
        {
            int r = a.BaseUtcOffset.CompareTo(b.BaseUtcOffset);
            if (r == 0)
                r = String.Compare(a.DisplayName, b.DisplayName, StringComparison.InvariantCultureIgnoreCase);
            return r;
        });
        foreach (TimeZoneInfo zone in ltzi)
        {
            timeZoneOptionsSB.AppendFormat("<option value=\"{0}\">{1}</option>\r\n", HtmlEncoder.Encode(zone.Id), HtmlEncoder.Encode(zone.DisplayName));
        }
        SetTemplateValue(ref template, "timeZoneOptions", timeZoneOptionsSB.ToString());

        SetTemplateValue(ref template, "strH1", HtmlEncoder.Encode(SR.SettingsUiH1(ApplicationName)));
        SetTemplateValue(ref template, "strRegionAndLanguage", HtmlEncoder.Encode(SR.SettingsUiRegionAndLanguage));
        SetTemplateValue(ref template, "strDisplayLanguage", HtmlEncoder.Encode(SR.SettingsUiDisplayLanguage));
        SetTemplateValue(ref template, "strAutoDetect", HtmlEncoder.Encode(SR.SettingsUiAutoDetect));
        SetTemplateValue(ref template, "strDateTimeOrNumberFormat", HtmlEncoder.Encode(SR.SettingsUiDateTimeOrNumberFormat));
        SetTemplateValue(ref template, "strDateAndTime", HtmlEncoder.Encode(SR.SettingsUiDateAndTime));
        SetTemplateValue(ref template, "strTimeZone", HtmlEncoder.Encode(SR.SettingsUiTimeZone));
        SetTemplateValue(ref template, "strSettingsChanged", HtmlEncoder.Encode(SR.SettingsUiSettingsChanged));

        context.WriteResponse(200, "text/html", template);
    }
}
