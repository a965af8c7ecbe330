using Privivia.Resources;
using Xunit;

namespace Privivia.ObdeRex.Tests.Resources
{
    public class ResourcesTests
    {
        [Fact]
        public void PropertiesReturnTheirTextThroughTheResourceManager()
        {
            Assert.Equal("Age", Person.Age);
            Assert.Equal("Password must be at least 8 characters long", Person.The_password_must_be_at_least);
            Assert.Equal("Squat Counter Movement Jump", ActivityName.SquatCounterMovementJump);
        }
    }
}
