/*
 * Checks QPByteParser.Decode on quoted-printable text: =XX hex escapes, underscores read as spaces
 * only in Q encoding, and soft line breaks removed.
 */
using System.Text;
using Priveren.Messaging.Framework.TransferEncoding;
using Xunit;

namespace Priveren.Messaging.Tests.Framework
{
    public class QPByteParserTests
    {
        [Theory]
        [InlineData("caf=C3=A9 =3D", false, "café =")]
        [InlineData("a_b=5Fc", true, "a b_c")]
        [InlineData("a_b", false, "a_b")]
        [InlineData("soft=\r\nbreak", false, "softbreak")]
        public void DecodeUnescapesHexAndQEncodingUnderscores(string text, bool qEncoding, string expected)
        {
            // The leading 'x' makes offset 1 and length minus 1 select the text alone, so the test
            // also shows the range is honoured.
            byte[] buffer = Encoding.ASCII.GetBytes("x" + text);

            Assert.Equal(expected, QPByteParser.Decode(buffer, 1, buffer.Length - 1, Encoding.UTF8, qEncoding));
        }
    }
}
