using System;
using System.Globalization;
using System.IO;
using Lucene.Net.Analysis;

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

    public static string ToQueryText(DateTime dateTime)
    {
        return dateTime.ToString("yyyyMM", CultureInfo.InvariantCulture);
    }

    internal class DateAnalyzer : Analyzer
    {
        public override TokenStream TokenStream(string fieldName, TextReader reader)
        {
            return new SingleValueTokenStream(IndexDateFormat.ToQueryText(IndexDateFormat.FromString(reader.ReadToEnd())));
        }

        internal class SingleValueTokenStream : TokenStream
        {
            string value;
            bool isread;

            internal SingleValueTokenStream(string value)
            {
                this.value = value;
                this.isread = false;
            }

            public override Token Next()
            {
                if (isread)
                {
                    return null;
                }
                else
                {
                    isread = true;
                    return new Token(value, 0, value.Length - 1);
                }
            }
        }
    }
}
