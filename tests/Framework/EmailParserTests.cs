/*
 * Tests EmailParser: splitting address lists on the given separators, round-tripping escaped
 * quotes and alternate host delimiters, decoding RFC 2047 encoded words in display names from
 * header bytes, and rejecting malformed single addresses.
 */
using System;
using System.Text;
using Priveren.Messaging.Framework.Mail;
using Xunit;

namespace Priveren.Messaging.Tests.Framework
{
    public class EmailParserTests
    {
        private static readonly char[] Separators = { ',', ';' };
        private static readonly char[] At = { '@' };

        [Fact]
        public void ParseAddressListSplitsAddressesWithQuotedNamesAndComments()
        {
            // The comma inside the quotes does not split, the parenthesised comment is not kept,
            // and the empty entry from ",," and the trailing ';' add nothing, leaving three
            // addresses.
            EmailAddressCollection addresses = EmailParser.ParseAddressList(
                "\"Smith, Bob\" <bob@example.com>, alice@example.org (Alice),, Carol Jones <carol@example.net>;",
                false, Separators, At);

            Assert.Equal(
                new[] { "\"Smith, Bob\" <bob@example.com>", "alice@example.org", "Carol Jones <carol@example.net>" },
                addresses.ConvertAll(a => a.ToString()));
        }

        [Fact]
        public void ParseFullAddressKeepsEscapedNameQuotedLocalPartAndDelimiter()
        {
            // A quoted name with escaped quotes and a quoted local part joined to the domain by
            // '%', which the delimiter array below accepts; ToString must give back the same text.
            string email = "\"Bob \\\"B\\\"\" <\"bob smith\"%example.com>";

            Assert.Equal(email, EmailParser.ParseFullAddress(email, false, new[] { '@', '%' }).ToString());
        }

        /// <summary>
        /// Cases: a quoted B-encoded name after a "From: " prefix, a Q-encoded name whose
        /// underscores become spaces followed by a second address, two adjacent encoded words plus
        /// plain text inside quotes, and an unknown charset left as it is.
        /// </summary>
        [Theory]
        [InlineData("From: \"=?utf-8?B?SsO2cmcgTcO8bGxlcg==?=\" <jorg@example.com>", "Jörg Müller <jorg@example.com>")]
        [InlineData("=?iso-8859-1?Q?J=F6rg_M=FCller?= <jorg@example.com>, bob@example.com", "Jörg Müller <jorg@example.com>|bob@example.com")]
        [InlineData("\"=?utf-8?Q?J=C3=B6rg?= =?utf-8?B?IE3DvGxsZXI=?= Jr\" <jorg@example.com>", "Jörg Müller Jr <jorg@example.com>")]
        [InlineData("=?x-unknown?Q?Bob?= <bob@example.com>", "=?x-unknown?Q?Bob?= <bob@example.com>")]
        public void ParseEmailAddressDecodesEncodedDisplayNames(string header, string expected)
        {
            // Every case is passed as ASCII bytes with a NUL appended after the header text.
            EmailAddressCollection addresses = EmailParser.ParseEmailAddress(Encoding.ASCII.GetBytes(header + "\0"));

            Assert.Equal(expected, string.Join("|", addresses.ConvertAll(a => a.ToString())));
        }

        [Theory]
        [InlineData(".bob@example.com")]
        [InlineData("bob@example.com)")]
        [InlineData("@example.com")]
        public void ParseEmailPartRejectsMalformedAddresses(string email)
        {
            // index starts at the last character and is passed by ref, so it is reset before the
            // second call.
            int index = email.Length - 1;
            string localPart, domainPart;
            char hostDelimiter;
            // With the flag true the malformed address comes back with a null local part; with
            // false the same input must throw FormatException.
            EmailParser.ParseEmailPart(email, ref index, true, At, out localPart, out hostDelimiter, out domainPart);
            Assert.Null(localPart);

            index = email.Length - 1;
            Assert.Throws<FormatException>(() =>
                EmailParser.ParseEmailPart(email, ref index, false, At, out localPart, out hostDelimiter, out domainPart));
        }
    }
}
