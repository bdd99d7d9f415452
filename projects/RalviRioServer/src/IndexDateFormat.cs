/*
 * Formats timestamps as fixed-width invariant digit strings and indexes date fields at month
 * granularity. ToString and FromString round-trip the full 14-digit yyyyMMddHHmmss form.
 * DateAnalyzer's tokenizer parses that form and emits only its year and month, so every timestamp
 * within one month gives the same term.
 */
using System;
using System.Globalization;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;

static class IndexDateFormat
{
    // the format chosen here uses a syntax in the index that benefits greatly from binary sorting: the lexical order resembles the chronological order of the timestamps
    public static string ToString(DateTime dateTime)
    {
        return dateTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
    }

    public static DateTime FromString(string str)
    {
        return DateTime.ParseExact(str, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Keeps only year and month, so a 14-digit stored value reduces to its first six digits, which
    /// is the term DateAnalyzer indexes.
    /// </summary>
    public static string ToQueryText(DateTime dateTime)
    {
        return dateTime.ToString("yyyyMM", CultureInfo.InvariantCulture);
    }

    internal class DateAnalyzer : Analyzer
    {
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            return new TokenStreamComponents(new SingleValueTokenStream(reader));
        }

        internal sealed class SingleValueTokenStream : Tokenizer
        {
            string value;
            bool isread;
            readonly ICharTermAttribute termAttribute;

            internal SingleValueTokenStream(TextReader reader)
                : base(reader)
            {
                this.termAttribute = AddAttribute<ICharTermAttribute>();
            }

            public override void Reset()
            {
                base.Reset();
                // The whole input must be exactly one 14-digit timestamp; anything else makes
                // ParseExact throw a FormatException here.
                this.value = IndexDateFormat.ToQueryText(IndexDateFormat.FromString(m_input.ReadToEnd()));
                this.isread = false;
            }

            public override bool IncrementToken()
            {
                return LuceneTokenAdapter.IncrementToken(this, termAttribute, Next());
            }

            /// <summary>
            /// Returns the single month token once after each Reset, and null on every later call.
            /// </summary>
            public Token Next()
            {
                if (isread)
                {
                    return null;
                }
                else
                {
                    isread = true;
                    return new Token(value, 0, value.Length);
                }
            }
        }
    }
}
