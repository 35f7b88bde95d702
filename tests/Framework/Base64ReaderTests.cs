/*
 * Exercises Base64Reader, which decodes base64 read from a string or a stream into characters of a
 * given encoding. The tests cover CRLFs inside the base64, a small buffer that splits multibyte
 * UTF-8 characters, Peek and Read at the end of input, and restarting after the underlying stream
 * is rewound.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Priveren.Messaging.Framework.TransferEncoding;
using Xunit;

namespace Priveren.Messaging.Tests.Framework
{
    public class Base64ReaderTests
    {
        [Fact]
        public void ReadToEnd_DecodesBase64TextAndStream()
        {
            string text = "Grüße aus Köln – 東京";
            // Inserting at 16 before inserting at 8 keeps both positions counted in the unbroken
            // base64, so the breaks fall after chars 8 and 16.
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).Insert(16, "\r\n").Insert(8, "\r\n");

            Assert.Equal(text, new Base64Reader(base64, Encoding.UTF8).ReadToEnd());
            Assert.Equal(text, new Base64Reader(new MemoryStream(Encoding.ASCII.GetBytes(base64)), Encoding.UTF8).ReadToEnd());
        }

        [Fact]
        public void Read_SmallBuffer_JoinsCharsSplitAcrossBlocks()
        {
            string text = "ü東京€x";
            // The buffer size of 4 is far below the 12 UTF-8 bytes of this text, so multibyte
            // characters must be joined across refills.
            using (var reader = new Base64Reader(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)), Encoding.UTF8, 4))
            {
                Assert.Equal((int)'ü', reader.Peek());
                Assert.Equal(text, reader.ReadToEnd());
                Assert.Equal(-1, reader.Read());
            }
        }

        [Fact]
        public void DiscardBufferedData_AfterRewind_ReadsFromTheStart()
        {
            string text = string.Concat(Enumerable.Range(0, 40).Select(n => "Zeile " + n + ": Grüße aus Köln\r\n"));
            var stream = new MemoryStream(Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(text), Base64FormattingOptions.InsertLineBreaks)));
            using (var reader = new Base64Reader(stream, Encoding.UTF8))
            {
                Assert.Equal(text.Substring(0, 10), new string(Enumerable.Range(0, 10).Select(n => (char)reader.Read()).ToArray()));
                // Rewinding the stream alone leaves already decoded data in the reader;
                // DiscardBufferedData is what makes ReadToEnd start again from the first
                // character.
                stream.Position = 0;
                reader.DiscardBufferedData();
                Assert.Equal(text, reader.ReadToEnd());
            }
        }
    }
}
