using Priveren.Messaging.Utilities;
using Xunit;

namespace Priveren.Messaging.Tests.Utilities
{
    public class ParseEnumTests
    {
        [Fact]
        public void Placeholder() { }
    }
}
