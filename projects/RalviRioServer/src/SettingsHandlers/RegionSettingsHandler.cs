/*
 * Renders the region and language settings page by loading a page template and filling its tokens.
 * Specific cultures become one option list sorted by display name. Time zones become a second list
 * in the order the time zone source returns them. A flag token is set from whether time zone
 * support is limited. Every inserted culture, time zone and localized label goes through
 * HtmlFormatter.EncodeText first, and the finished page is sent with status 200.
 */
using RalviRio;
using RalviRio.Core;
using RalviRio.Mui;
using System;
using System.Globalization;
using System.Text;
using Backup;
using PathUtils;
using App.Http;

namespace SettingsHandlers
{
    public class RegionSettingsHandler : AuthenticatingHandler
    {
        public RegionSettingsHandler(BackupSource service) : base(service) { }

        public override void WrappedProcessRequest(RequestContext context)
        {
            string source = LoadTemplate(string.Intern(array_init.field_40506F65DE90B54CDEF136E727358F65BD4A0F6B));
            // Each entry joins the display name and the culture name with a fixed separator, so
            // sorting the combined strings orders the list by display name, case-insensitively
            // under the current culture.
            SortedStringList list = new SortedStringList();
            foreach (CultureInfo info in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                list.Add(info.DisplayName + string.Intern(array_init.field_0757C8ADE18444C32445164C105F18DA69F537E5) + info.Name);
            }
            list.Sort(StringComparison.CurrentCultureIgnoreCase);
            StringBuilder builder = new StringBuilder();
            foreach (string str2 in list)
            {
                // The entry is split at its last '|': the text after it becomes the first format
                // argument and the text before it the second, each HTML-encoded.
                int index = str2.LastIndexOf('|');
                builder.AppendFormat(string.Intern(array_init.field_B12414CB755490CF5FB090F3D427F971156F76E5), HtmlFormatter.EncodeText(str2.Substring(index + 1)), HtmlFormatter.EncodeText(str2.Substring(0, index)));
            }
            // ReplaceTemplateToken takes source by ref and rewrites it in place, so each
            // replacement builds on the ones before it.
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_67B2BD199463E89408CAF0228A078B143405B85A), builder.ToString());
            StringBuilder builder2 = new StringBuilder();
            // Time zones are not sorted here; the options follow the order GetTimeZones returns.
            foreach (MSTimeZoneInfo info2 in MSTimeZoneInfo.GetTimeZones())
            {
                // Id goes in as the first format argument and DisplayName as the second.
                builder2.AppendFormat(string.Intern(array_init.field_C09FC45AC863CFE2266211CDCF24B56BDBEEFB73), HtmlFormatter.EncodeText(info2.Id), HtmlFormatter.EncodeText(info2.DisplayName));
            }
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_22B33394E8C98E404599AC903BF24035B0C5B23F), builder2.ToString());
            // One of two fixed strings is chosen depending on MSTimeZoneInfo.LimitedSupport.
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_5780277E02A97BF622994EA7BC038412C3D27F71), MSTimeZoneInfo.LimitedSupport ? string.Intern(array_init.field_C56EC3B1BB465B5F08861063E3E5CF466ECC890C) : string.Intern(array_init.field_1B5745EF6BEAE436638468842C09DE4EDC32A9DF));
            // The remaining tokens receive localized label text from SR, encoded so that markup
            // characters in a translation cannot change the page structure.
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_1493666E201914EE757DE14F5A34C48FF508BE66), HtmlFormatter.EncodeText(SR.SettingsUiH1));
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_843635AB3710FA5177F074781D583BED47F8037C), HtmlFormatter.EncodeText(SR.SettingsUiRegionAndLanguage));
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_75687796E06E03E8BE229F06275A1FF2A25A0E84), HtmlFormatter.EncodeText(SR.SettingsUiDisplayLanguage));
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_A60F56B05EBE5BFBB29B6A0536AECF0E55BD335C), HtmlFormatter.EncodeText(SR.SettingsUiAutoDetect));
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_49428507705C0F1DAD8C5B9216BC71E732576C98), HtmlFormatter.EncodeText(SR.SettingsUiDateTimeOrNumberFormat));
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_1F3C8A090F42BFC15137DAD95EACF64637FB12EA), HtmlFormatter.EncodeText(SR.SettingsUiDateAndTime));
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_68527CC470B46A088303DD335A1782CF25BD57D9), HtmlFormatter.EncodeText(SR.SettingsUiTimeZone));
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_1C225DED3B9D8E060E32E9E9EADF7DBA5904F9AF), HtmlFormatter.EncodeText(SR.SettingsUiTimeZoneLimitedSupport));
            AuthenticatingHandler.ReplaceTemplateToken(ref source, string.Intern(array_init.field_6C82508618172DF4680A9CDD35BB9DD178EEC13D), HtmlFormatter.EncodeText(SR.SettingsUiSettingsChanged));
            context.Respond(200, string.Intern(array_init.field_4C5C98BBB376E11D87CBA0B5E89C69191B1D87A0), source);
        }
    }
}
