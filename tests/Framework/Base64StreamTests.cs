/*
 * Tests Base64Stream both ways: bytes written in chunks of any size come out as base64 in
 * fixed-length CRLF-separated lines, and reading a read-only base64 stream yields the original
 * bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Priveren.Messaging.Framework.TransferEncoding;
using Xunit;

namespace Priveren.Messaging.Tests.Framework
{
    public class Base64StreamTests
    {
        /// <summary>
        /// The byte cast keeps the low 8 bits, so values wrap, e.g. 37 * 7 = 259 becomes 3.
        /// </summary>
        static readonly byte[] Data = Enumerable.Range(0, 200).Select(i => (byte)(i * 7)).ToArray();

        [Theory]
        [InlineData(25)]
        [InlineData(1)]
        public void Write_EncodesBytesInLinesOfMaxLength(int chunk)
        {
            var inner = new MemoryStream();
            var stream = new Base64Stream(inner);
            for (int offset = 0; offset < Data.Length; offset += chunk)
            {
                // 200 is a multiple of both 25 and 1, so no write reaches past the end of Data.
                stream.Write(Data, offset, chunk);
            }
            // Called before reading inner, so the final partial line of 47 bytes, whose count is
            // not a multiple of 3 and so ends in padding, is in the output.
            stream.FlushFinalBlock();

            string[] lines = Encoding.ASCII.GetString(inner.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(Convert.ToBase64String(Data), string.Concat(lines));
            // (70 - CRLF) / 4 * 3 = 51 bytes a line = 68 chars; the last 47 bytes give 64
            Assert.Equal(new[] { 68, 68, 68, 64 }, lines.Select(line => line.Length));
        }

        [Fact]
        public void Read_DecodesBase64Lines_AndRefusesWritesToReadOnlyStream()
        {
            string base64 = Convert.ToBase64String(Data, Base64FormattingOptions.InsertLineBreaks);
            var stream = new Base64Stream(new MemoryStream(Encoding.ASCII.GetBytes(base64), false));
            var decoded = new MemoryStream();
            stream.CopyTo(decoded);

            Assert.Equal(Data, decoded.ToArray());
            // The inner MemoryStream was created with writable false, so a write through the
            // wrapper must raise IOException.
            Assert.Throws<IOException>(() => stream.Write(Data, 0, 1));
        }
    }
}
