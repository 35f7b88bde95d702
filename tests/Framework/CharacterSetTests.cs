/*
 * Checks that CharacterSet.GetEncoding trims names, resolves "cp" names of Windows code pages with
 * or without a hyphen, and returns null for unknown names and code pages.
 */
using Priveren.Messaging.Framework.TransferEncoding;
using Xunit;

namespace Priveren.Messaging.Tests.Framework
{
    public class CharacterSetTests
    {
        [Theory]
        [InlineData(" utf-8 ", 65001)]
        [InlineData("cp1252", 1252)]
        [InlineData("CP-1252", 1252)]
        [InlineData("x-no-such-charset", null)]
        [InlineData("cp-latin", null)]
        [InlineData("cp99999", null)]
        public void GetEncoding_ResolvesNamesAndWindowsCodePages(string name, int? codePage)
        {
            Assert.Equal(codePage, CharacterSet.GetEncoding(name)?.CodePage);
        }
    }
}
