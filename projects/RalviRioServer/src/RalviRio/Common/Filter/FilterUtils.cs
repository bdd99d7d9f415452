/*
 * Splits search filter text into sorted lowercase terms and decides whether a changed filter
 * differs once the terms the service picks out are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalviRio.Common.Interfaces;

namespace RalviRio.Common.Filter
{
    public sealed class FilterUtils
    {
        #region Methods

        /// <summary>
        /// "Report.MSG, 'budget'" yields budget, msg and report; null yields an empty array, and
        /// duplicate terms are kept.
        /// </summary>
        public static string[] SplitQueryString(string queryString)
        {
            if (queryString == null)
            {
                return new string[0];
            }
            List<string> terms = new List<string>();
            foreach (var        s in queryString.Split(
                                         new char[]
                                         {
                                             '*', // Illegal wild card
                                             '.', // MSG file extensions
                                             ' ', // space separator
                                             ',', // misc
                                             ';', // misc
                                             '"', // quote command or explicit substring
                                             '\'' // quote command or explicit substring
                                         },
                                         StringSplitOptions.RemoveEmptyEntries))
            {
                terms.Add(s.ToLowerInvariant());
            }
            // Sorting makes the result independent of the order of terms in the input.
            terms.Sort(StringComparer.InvariantCulture);
            return terms.ToArray();
        }

        public static bool IsDifferentConfiguration(
            string              oldFilterFillContent,
            string              newFilterFillContent,
            IRalviRioService   ralviRioService)
        {
            // Identical text, including both values null, is never a change.
            if (oldFilterFillContent == newFilterFillContent)
            {
                return false;
            }
            var                 oldFilterFillContentParts = new HashSet<string>(SplitQueryString(oldFilterFillContent));
            var                 newFilterFillContentParts = new HashSet<string>(SplitQueryString(newFilterFillContent));

            // Each term gets a leading tab before the union goes to FilterKeywords, and
            // Substring(1) removes that one character from each returned string before it is
            // removed from both sets.
            var                 oldNewFilterFillContentParts = new HashSet<string>(oldFilterFillContentParts.Select( s => '\t' + s ));
            oldNewFilterFillContentParts.UnionWith(newFilterFillContentParts.Select( s => '\t' + s ));
            if (oldNewFilterFillContentParts.Count > 0)
            {
                // filter the keywords pairs and remove the common-ones from the compare list,
                // leaving only the modified and different sets
                string[]        oldNewFilterFillContentMatchPartsMatching = oldNewFilterFillContentParts.ToArray();
                foreach (string matched in ralviRioService.FilterKeywords(oldNewFilterFillContentMatchPartsMatching))
                {
                    string      skeyword = matched.Substring(1);
                    oldFilterFillContentParts.Remove(skeyword);
                    newFilterFillContentParts.Remove(skeyword);
                }
                // Terms are compared as sets, so reordering or repeating terms is not a change: "a
                // b" against "b a a" gives false.
                return !oldFilterFillContentParts.SetEquals(newFilterFillContentParts);
            }
            // Reached when neither text holds a term, for example "" against " ; ".
            return false;
        }
        #endregion
    }
}
