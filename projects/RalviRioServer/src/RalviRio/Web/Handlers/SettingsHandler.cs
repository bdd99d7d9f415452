/*
 * Builds the settings page from the Settings.htm template by filling its placeholders, then
 * returns it with status 200. It lists every specific culture as a display-language and format
 * choice, labels the server's own time zone, and lists every system time zone ordered by UTC
 * offset. It also inserts the localized captions. Every inserted text is HTML-encoded first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using RalviRio.Common;

namespace RalviRio.Web.Handlers
{
    public sealed class SettingsHandler : HandlerBase
    {
        public SettingsHandler(Service.ServiceClient serviceClient)
            : base(serviceClient)
        { }

        public override void HandleRequest(RestConnection connection)
        {
            string html = GetHtmlPage("Settings.htm");

            // Each entry is stored as "display name|culture name", so a single sort by display
            // name keeps each label paired with its value.
            List<string> cultures = new List<string>();
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                cultures.Add(culture.DisplayName + "|" + culture.Name);
            }

            // Because the display name comes first in each entry, this orders the list by display
            // name, using the current culture's rules and ignoring case.
            cultures.Sort(StringComparer.CurrentCultureIgnoreCase);

            StringBuilder sbCultures = new StringBuilder();
            foreach (string cultureString in cultures)
            {
                // Splitting at the last '|' separates the pair: "German (Germany)|de-DE" gives the
                // value "de-DE" and the label "German (Germany)".
                int pos = cultureString.LastIndexOf('|');
                sbCultures.AppendFormat("<option value=\"{0}\">{1}</option>",
                    StringUtil.HtmlEncode(cultureString.Substring(pos + 1)),
                    StringUtil.HtmlEncode(cultureString.Substring(0, pos)));
            }

            ReplacePlaceholder(ref html, "###CultureOptions###", sbCultures.ToString());

            TimeZoneInfo tz = TimeZoneInfo.Local;
            // Picks the daylight or the standard name by checking whether the present UTC moment
            // falls in daylight time for the server's zone, so the label matches the current
            // season.
            string daysLightSavingTimeSuffix = tz.IsDaylightSavingTime(DateTime.UtcNow) ? tz.DaylightName : tz.StandardName;
            ReplacePlaceholder(
                ref html,
                "###LocalTimeZone###",
                StringUtil.HtmlEncode(MSLA_WS.SettingsUiServerLocalTimeZone + " (" + daysLightSavingTimeSuffix + ")"));

            StringBuilder sbTimeZones = new StringBuilder();
            List<TimeZoneInfo> allTimeZones = new List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());
            // Orders by base UTC offset, which ignores daylight saving. Zones with equal offsets
            // are ordered by display name, ignoring case, so two +01:00 zones appear
            // alphabetically.
            allTimeZones.Sort((a, b) =>
                {
                    int comparisonResult = a.BaseUtcOffset.CompareTo(b.BaseUtcOffset);
                    if (comparisonResult == 0)
                    {
                        comparisonResult = string.Compare(a.DisplayName, b.DisplayName, StringComparison.InvariantCultureIgnoreCase);
                    }

                    return comparisonResult;
                }
            );
            foreach (TimeZoneInfo tzi in allTimeZones)
            {
                sbTimeZones.AppendFormat("<option value=\"{0}\">{1}</option>",
                    StringUtil.HtmlEncode(tzi.Id),
                    StringUtil.HtmlEncode(tzi.DisplayName));
            }

            ReplacePlaceholder(ref html, "###TimeZoneOptions###", sbTimeZones.ToString());

            // Static captions, each HTML-encoded before insertion.
            ReplacePlaceholder(ref html, "###ApplicationName###", StringUtil.HtmlEncode(MSLA_WS.ApplicationTitle(ApplicationName)));
            ReplacePlaceholder(ref html, "###Section_RegionAndLanguage###", StringUtil.HtmlEncode(MSLA_WS.SettingsUiRegionAndLanguage));
            ReplacePlaceholder(ref html, "###DisplayLanguage###", StringUtil.HtmlEncode(MSLA_WS.SettingsUiDisplayLanguage));
            ReplacePlaceholder(ref html, "###AutoDetect###", StringUtil.HtmlEncode(MSLA_WS.SettingsUiAutoDetect));
            ReplacePlaceholder(ref html, "###DateTimeOrNumFormat###", StringUtil.HtmlEncode(MSLA_WS.SettingsUiDateTimeOrNumberFormat));
            ReplacePlaceholder(ref html, "###DateTimeFormat_val###", StringUtil.HtmlEncode(MSLA_WS.SettingsUiDateAndTime));
            ReplacePlaceholder(ref html, "###TimeZone###", StringUtil.HtmlEncode(MSLA_WS.SettingsUiTimeZone));
            ReplacePlaceholder(ref html, "###SettingsChanged###", StringUtil.HtmlEncode(MSLA_WS.SettingsUiSettingsChanged));

            connection.SetResponse(200, "text/html", html);
        }
    }
}
