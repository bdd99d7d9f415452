/*
 * Exercises Base64Stream over a MemoryStream in both directions. It reads decoded bytes with the
 * flag true and writes with the flag false, and checks what Flush and finalization do with a
 * partly used four-character group.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using App.Ranges;
using Xunit;

namespace RalviRio.Tests.Common
{
    public class Base64StreamTests
    {
        [Fact]
        public void FlushWhileReadingGivesBackTheBufferedGroupAndReadingGoesOn()
        {
            var encoded = new MemoryStream(Encoding.ASCII.GetBytes("QUJDREVG")); // "ABCDEF"
            var decoder = new Base64Stream(encoded, true);
            Assert.Equal('A', (char)decoder.ReadByte());
            decoder.Flush();
            // Flush hands the buffered group back to the source, so the position returns to 0. The
            // next Read still resumes after 'A' rather than starting the group over.
            Assert.Equal(0, encoded.Position);
            var rest = new byte[8];
            Assert.Equal("BCDEF", Encoding.ASCII.GetString(rest, 0, decoder.Read(rest, 0, rest.Length)));
        }

        [Fact]
        public void AStreamDroppedWithAByteBufferedWritesNothingFromTheFinalizer()
        {
            var encoded = new MemoryStream();
            // dropped on a thread of its own, so no stack still holds it
            var drop = new Thread(() => new Base64Stream(encoded, false).WriteByte((byte)'A'));
            drop.Start();
            drop.Join();
            // Collecting and waiting runs the dropped stream's finalizer; the target staying empty
            // shows the pending 'A' was not encoded into it.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(0, encoded.Length);
        }
    }
}
