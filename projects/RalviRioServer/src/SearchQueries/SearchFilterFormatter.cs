/*
 * Turns SearchCriteria into filter text by running four appenders in a fixed order (id range, date
 * range, result kind, flag) into one StringBuilder. ToText returns an empty string for null
 * criteria or when no appender wrote anything, and its index-aware overload wraps the fragment in
 * a format together with the search index id. ToQueryString always adds a header carrying the
 * index id and chooses between two templates by its flag; it reads criteria without a null check,
 * so null throws NullReferenceException.
 */
namespace SearchQueries {
    using System;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Text;
    using ImapServer;
    using RalviRio;

    public static class SearchFilterFormatter {
        public static string ToText(SearchCriteria criteria, int searchIndexId) {
            if (criteria == null) {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            AppendIdRange(builder, criteria.StartId, criteria.EndId);
            AppendDateRange(builder, criteria.DateMode, criteria.StartDate, criteria.EndDate);
            AppendResultKind(builder, criteria.Kind);
            AppendFlag(builder, criteria.FlagFilter);
            // An empty builder means no filter was set, so unset criteria give an empty string
            // rather than a wrapper with no content.
            if (builder.Length > 0) {
                return string.Format(@"" + Environment.NewLine + @"", searchIndexId, builder.ToString());
            }
            return string.Empty;
        }

        public static string ToText(SearchCriteria criteria) {
            if (criteria == null) {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            AppendIdRange(builder, criteria.StartId, criteria.EndId);
            AppendDateRange(builder, criteria.DateMode, criteria.StartDate, criteria.EndDate);
            AppendResultKind(builder, criteria.Kind);
            AppendFlag(builder, criteria.FlagFilter);
            if (builder.Length > 0) {
                return builder.ToString();
            }
            return string.Empty;
        }

        public static string ToQueryString(SearchCriteria criteria, int searchIndexId, bool alternative) {
            StringBuilder builder = new StringBuilder();
            AppendIdRange(builder, criteria.StartId, criteria.EndId);
            AppendDateRange(builder, criteria.DateMode, criteria.StartDate, criteria.EndDate);
            AppendResultKind(builder, criteria.Kind);
            AppendFlag(builder, criteria.FlagFilter);
            if (alternative) {
                return (@"" + Environment.NewLine + @"" + searchIndexId + @"" + Environment.NewLine + @"" + builder.ToString());
            }
            return (@"" + Environment.NewLine + @"" + searchIndexId + @"" + Environment.NewLine + @"" + builder.ToString());
        }

        /// <summary>
        /// Each bound is optional and written on its own, so a start-only or end-only range
        /// produces just one fragment.
        /// </summary>
        private static void AppendIdRange(StringBuilder builder, long? startId, long? endId) {
            if (startId.HasValue) {
                builder.AppendFormat(@"", startId);
            }
            if (endId.HasValue) {
                builder.AppendFormat(@"", endId);
            }
        }

        /// <summary>
        /// Any mode other than None writes both dates, formatted with the invariant culture so the
        /// text does not depend on the server's locale; which non-None mode it is does not change
        /// the output.
        /// </summary>
        private static void AppendDateRange(StringBuilder builder, SearchCriteria.DateRangeMode mode, DateTime startDate, DateTime endDate) {
            if (mode == SearchCriteria.DateRangeMode.None) {
                return;
            }
            string str = startDate.ToString(@"", CultureInfo.InvariantCulture);
            string str2 = endDate.ToString(@"", CultureInfo.InvariantCulture);
            builder.AppendFormat(@"", str, str2);
        }

        /// <summary>
        /// Only Received, Sent and Other add text; any other ResultKind value leaves the builder
        /// unchanged.
        /// </summary>
        private static void AppendResultKind(StringBuilder builder, SearchCriteria.ResultKind kind) {
            switch (kind) {
                case SearchCriteria.ResultKind.Received:
                    builder.AppendFormat(@"", new object[0]);
                    break;

                case SearchCriteria.ResultKind.Sent:
                    builder.AppendFormat(@"", new object[0]);
                    break;

                case SearchCriteria.ResultKind.Other:
                    builder.AppendFormat(@"", new object[0]);
                    break;
            }
        }

        /// <summary>
        /// Writes two numbers: the first is always 2, and the second is 2 when the filter is true
        /// and 0 when it is false, so true gives (2, 2); null adds nothing.
        /// </summary>
        private static void AppendFlag(StringBuilder builder, bool? flagFilter) {
            if (flagFilter.HasValue) {
                builder.AppendFormat(@"", 2, flagFilter.Value ? 2 : 0);
            }
        }
    }
}
