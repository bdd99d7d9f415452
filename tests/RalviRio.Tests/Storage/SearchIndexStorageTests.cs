/*
 * Tests the pieces that keep the Lucene search index inside one container file.
 * ContainerIndexOutput writes a named stream into a ContainerFile, and ContainerIndexInput reads
 * it back after the container is reopened. Tokens runs any Analyzer through Lucene's token stream
 * sequence, and the date test uses it to check that IndexDateFormat's analyzer turns a stored date
 * into a single year-and-month token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>The search index's files in their container file, and the date analyzer of the index.</summary>
    public class SearchIndexStorageTests
    {
        static string NewContainer()
        {
            // The random name keeps runs apart; Create makes the empty container that the
            // ContainerFile constructor later opens.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dat");
            ContainerFile.Create(path);
            return path;
        }

        [Fact]
        public void IndexFilesWrittenToTheContainerAreReadBackAfterReopening()
        {
            string path = NewContainer();
            // 5000 bytes of a repeating pattern (i * 7 cut to a byte), so a read from the wrong
            // offset shows up as wrong data.
            byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            using (var container = new ContainerFile(path))
            {
                using (var output = new ContainerIndexOutput(container, "_0.cfs"))
                {
                    output.WriteBytes(data, 0, data.Length);
                }
                using (var output = new ContainerIndexOutput(container, "segments_1"))
                {
                    output.WriteInt32(1);
                }
                // Writing segments_1 a second time replaces its content: after reopening, it reads
                // 2 and the name is listed once.
                using (var output = new ContainerIndexOutput(container, "segments_1"))
                {
                    output.WriteInt32(2);
                }
            }

            using (var container = new ContainerFile(path))
            {
                // Sorting by ordinal makes the check independent of the order in which the
                // container enumerates its streams.
                Assert.Equal(new[] { "_0.cfs", "segments_1" }, container.EnumStreams().OrderBy(n => n, StringComparer.Ordinal));
                using (var input = new ContainerIndexInput(container.OpenStreamReadOnly("_0.cfs")))
                {
                    Assert.Equal(5000, input.Length);
                    // After Seek(4000), Clone starts the copy at the same position; the copy's
                    // reads do not move the original.
                    input.Seek(4000);
                    var clone = (ContainerIndexInput)input.Clone();
                    byte[] tail = new byte[1000];
                    // Reading the last 1000 bytes takes the clone to the end of the 5000-byte
                    // stream.
                    clone.ReadBytes(tail, 0, tail.Length);
                    Assert.Equal(data.Skip(4000), tail);
                    // The original still stands at 4000, so its next byte is data[4000].
                    Assert.Equal(data[4000], input.ReadByte());
                    // The clone is exhausted, so one more byte fails with an IOException.
                    Assert.ThrowsAny<IOException>(() => clone.ReadByte());
                }
                using (var input = new ContainerIndexInput(container.OpenStreamReadOnly("segments_1")))
                {
                    Assert.Equal(2, input.ReadInt32());
                }
                // A name that was never written raises FileNotFoundException instead of giving an
                // empty stream.
                Assert.Throws<FileNotFoundException>(() => container.OpenStreamReadOnly("_1.cfs"));
            }
        }

        static List<string> Tokens(Analyzer analyzer, string field, string text)
        {
            var tokens = new List<string>();
            using (TokenStream stream = analyzer.GetTokenStream(field, new StringReader(text)))
            {
                // The term attribute is registered once and read after each IncrementToken, which
                // rewrites it in place.
                var term = stream.AddAttribute<ICharTermAttribute>();
                // Lucene requires Reset before the first IncrementToken and End after the last;
                // Dispose then closes the stream.
                stream.Reset();
                while (stream.IncrementToken())
                {
                    tokens.Add(term.ToString());
                }
                stream.End();
            }
            return tokens;
        }

        [Fact]
        public void DatesAreIndexedByMonthForEveryDocument()
        {
            var analyzer = new IndexDateFormat.DateAnalyzer();
            // ToString writes the DateTime as digits, year first, and the analyzer keeps only the
            // year and month as its one token.
            Assert.Equal(new[] { "202601" }, Tokens(analyzer, "date", IndexDateFormat.ToString(new DateTime(2026, 1, 15, 10, 30, 0))));
            // the analyzer reuses its token stream for the next value
            Assert.Equal(new[] { "199912" }, Tokens(analyzer, "date", "19991231235959"));
            // FromString reads a 14-digit year-to-second string back into the same DateTime.
            Assert.Equal(new DateTime(1999, 12, 31, 23, 59, 59), IndexDateFormat.FromString("19991231235959"));
        }
    }
}
