using Xunit;

namespace Tests
{
    public class JobTests
    {
        [Fact]
        public void QueryStringMatchesTheKeysValueIgnoringCase()
        {
            Assert.Equal("True False", Host.Matches("url=http://localhost/?Lang=EN\nurl=http://localhost/?lang=fr",
                "QueryStringCriterion", "Key=lang", "Condition=ValueEquals", "Value=en"));
        }
    }
}
