/*
 * Checks that Base64ByteParser.Decode decodes only the slice it is given from an encoded-word
 * buffer, skipping the CRLF and space folded into the middle of the base64.
 */
using System;
using System.Text;
using Priveren.Messaging.Framework.TransferEncoding;
using Xunit;

namespace Priveren.Messaging.Tests.Framework
{
    public class Base64ByteParserTests
    {
        [Fact]
        public void Decode_DecodesRangeSkippingNonBase64Chars()
        {
            string text = "Grüße, Köln";
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            byte[] buffer = Encoding.ASCII.GetBytes("=?utf-8?B?" + base64.Insert(8, "\r\n ") + "?=");

            Assert.EndsWith("=", base64);
            // Offset 10 skips the 10-char "=?utf-8?B?" prefix, and length minus 12 also drops the
            // 2-char "?=" suffix, so only the base64 and its inserted break are decoded.
            Assert.Equal(text, Base64ByteParser.Decode(buffer, 10, buffer.Length - 12, Encoding.UTF8));
        }
    }
}
