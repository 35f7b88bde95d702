/*
 * Tests RtfToTxt.Convert: \par and \line become Environment.NewLine and \tab a tab, font, colour
 * and generator groups and text after the closing brace are dropped, hex and Unicode escapes
 * decode, list bullets become '-', and input that is not a closed RTF document throws
 * FormatException.
 */
using System;
using Priveren.Messaging.Rtf;
using Xunit;

namespace Priveren.Messaging.Tests.Rtf
{
    public class RtfToTxtTests
    {
        private static readonly string NL = Environment.NewLine;

        [Fact]
        public void Convert_WritesParagraphsAndLineBreaks_WithoutTables()
        {
            string rtf = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fswiss Arial;}}{\\colortbl;\\red255\\green0\\blue0;}\r\n"
                + "{\\*\\generator Writer;}\\pard\\f0 First\\par\r\nSecond\\line Third\\tab end\\par\r\n}trailing";

            Assert.Equal("First" + NL + "Second" + NL + "Third\tend" + NL, RtfToTxt.Convert(rtf));
        }

        [Fact]
        public void Convert_DecodesHexEscapesInCodePage_AndUnicodeEscapesWithoutFallback()
        {
            string rtf = "{\\rtf1\\ansi\\ansicpg1251 \\'cf\\'f0\\'e8 \\u8364\\'80{\\uc2\\u26085??}x\\u-10179?\\u-8704?}";

            Assert.Equal("При €日x\U0001F600", RtfToTxt.Convert(rtf));
        }

        [Fact]
        public void Convert_WritesBulletTextForBullets_AndKeepsNumbers()
        {
            string rtf = "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}{\\f1\\fcharset2 Symbol;}}"
                + "{\\pntext\\f1\\'b7\\tab}{\\*\\pn\\pnlvlblt\\pnf1\\pnindent0{\\pntxtb\\'b7}}First\\par"
                + "{\\listtext\\f1\\'b7\\tab}Second\\par{\\listtext 2.\\tab}Third\\par\\bullet  Note\\par}";

            // List text that is a bullet becomes '-' and a tab, numbered list text "2." is kept,
            // and \bullet becomes '-'; of the two spaces after \bullet one ends the control word,
            // so one is left.
            Assert.Equal("-\tFirst" + NL + "-\tSecond" + NL + "2.\tThird" + NL + "- Note" + NL, RtfToTxt.Convert(rtf));
        }

        [Theory]
        [InlineData("<html><body>note</body></html>")]
        [InlineData("{\\rtf1 never closed")]
        [InlineData("{\\b no rtf header}")]
        [InlineData("")]
        public void Convert_ThrowsOnWhatIsNoRtf(string note)
        {
            Assert.Throws<FormatException>(() => RtfToTxt.Convert(note));
        }
    }
}
