/*
 * Tests ParseEnum.Parse over Misc.LogMsgStatus. Names match regardless of case, as the upper-case
 * STATUS_NOT_AVAILABLE row shows, and an integer maps to the enum value it numbers. An unknown
 * name, null and an empty string all give null. A type argument that is not an enum throws.
 */
using System;
using Priveren.Messaging.Utilities;
using Priveren.Messaging.Utilities.Log_Parsing;
using Xunit;

namespace Priveren.Messaging.Tests.Utilities
{
    public class ParseEnumTests
    {
        [Theory]
        [InlineData("delivered_successfully", Misc.LogMsgStatus.delivered_successfully)]
        [InlineData("STATUS_NOT_AVAILABLE", Misc.LogMsgStatus.status_not_available)]
        [InlineData(2, Misc.LogMsgStatus.failed_delivery_returned)]
        [InlineData("no_such_status", null)]
        [InlineData(null, null)]
        [InlineData("", null)]
        public void Parse_ReturnsEnumValueOrNull(object value, Misc.LogMsgStatus? expected)
        {
            Assert.Equal(expected, ParseEnum.Parse<Misc.LogMsgStatus>(value));
        }

        [Fact]
        public void Parse_RejectsNonEnumType()
        {
            Assert.Equal("Type given must be an Enum", Assert.Throws<Exception>(() => ParseEnum.Parse<int>("1")).Message);
        }
    }
}
