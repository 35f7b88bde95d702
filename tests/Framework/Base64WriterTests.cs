/*
 * Tests Base64Writer, which encodes written text in a chosen character set and writes it as
 * base64, either to a stream in CRLF lines or to a TextWriter, and which checks the bounds of a
 * char range.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Priveren.Messaging.Framework.TransferEncoding;
using Xunit;

namespace Priveren.Messaging.Tests.Framework
{
    public class Base64WriterTests
    {
        [Fact]
        public void Write_EncodesTextInCharacterSetAsBase64Lines()
        {
            // Each repeat is 27 UTF-8 bytes mixing 1-, 2- and 3-byte characters, enough in total
            // to fill several lines.
            string text = string.Concat(Enumerable.Repeat("Grüße aus Köln, 東京! ", 12)) + "Ende";
            var output = new MemoryStream();
            var writer = new Base64Writer(output, Encoding.UTF8);
            writer.Write(text);
            writer.FlushFinalBlock();

            string[] lines = Encoding.ASCII.GetString(output.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)), string.Concat(lines));
            // 70 less CRLF leaves 68; a line breaks once less than one UTF-8 char's most (8 base64 chars) is left
            Assert.All(lines.Take(lines.Length - 1), line => Assert.Equal(64, line.Length));
            // 12 × 27 bytes plus 4 for "Ende" is 328, one byte over a multiple of 3, so the last
            // line ends in "==".
            Assert.EndsWith("=", lines.Last());
        }

        [Fact]
        public void Write_CharRange_EncodesOnlyThatRangeAndChecksBounds()
        {
            var output = new StringWriter();
            var writer = new Base64Writer(output, Encoding.GetEncoding(1252));
            // Offset 1 and count 4 pick "Köln" out from between the guillemets; code page 1252
            // encodes ö as a single byte.
            writer.Write("«Köln»!".ToCharArray(), 1, 4);
            writer.FlushFinalBlock();

            Assert.Equal(Convert.ToBase64String(Encoding.GetEncoding(1252).GetBytes("Köln")), output.ToString());
            // Offset 1 plus count 3 runs past the 3-char array, so the range check throws.
            Assert.Throws<ArgumentException>(() => writer.Write(new char[3], 1, 3));
        }
    }
}
