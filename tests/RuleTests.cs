/*
 * Each test runs the example through Host with a visit of newline-separated requests and criterion
 * settings as arguments, then checks the per-request IsMatch words or the headers that follow
 * them. Requests in one visit run in order, so earlier ones can change later answers, as the
 * download and form cases show.
 */
using System;
using Xunit;

namespace Tests
{
    /// <summary>The rules, branches and error paths that the features rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// A single request to the site root, with no ip, ua, cookie or post part.
        /// </summary>
        private const string Home = "url=http://localhost/";

        [Fact]
        public void DownloadRecordsAPathOnceAndOnlyFromAUrlHoldingIt()
        {
            // Responses[0], the first a.pdf fetch, is unchecked; the repeat and the b.pdf request
            // both answer True but expect different Cache-Control headers.
            var responses = Host.Responses("url=http://localhost/docs/a.pdf\nurl=http://localhost/docs/a.pdf\nurl=http://localhost/docs/b.pdf", "DownloadCriterion", "VirtualPath=/docs/a.pdf");
            Assert.Equal("True\nCache-Control: no-cache\n", responses[1]);
            Assert.Equal("True\nCache-Control: private\n", responses[2]);
        }

        [Fact]
        public void EventRecurrencesMatchOnTheirDayOnly()
        {
            var today = DateTime.Today;
            // Sends one Home request with both dates written as yyyy-MM-dd.
            string matches(string repeat, DateTime start, DateTime end) =>
                Host.Matches(Home, "EventCriterion", "RepeatType=" + repeat, "StartTime=" + start.ToString("yyyy-MM-dd"), "EndTime=" + end.ToString("yyyy-MM-dd"));
            // January always has 31 days, so today's day number fits it; only the day matches
            // today, not the month or year.
            var sameDayOfMonth = new DateTime(today.Year - 1, 1, today.Day);
            // 2000 is a leap year, so this date is valid even when today is 29 February.
            var sameDayOfYear = new DateTime(2000, today.Month, today.Day);
            Assert.Equal("False", matches("Never", today.AddDays(-2), today.AddDays(-1)));
            Assert.Equal("True", matches("EveryMonth", sameDayOfMonth, sameDayOfMonth));
            Assert.Equal("False", matches("EveryMonth", sameDayOfMonth.AddDays(1), sameDayOfMonth));
            // The start lies next year, after today, so the event has not begun.
            Assert.Equal("False", matches("EveryMonth", new DateTime(today.Year + 1, 1, today.Day), today));
            Assert.Equal("True", matches("EveryYear", sameDayOfYear, sameDayOfYear));
            Assert.Equal("False", matches("EveryYear", sameDayOfYear.AddDays(1), sameDayOfYear));
        }

        [Fact]
        public void IPRangeEqualComparesTheAddressAndIPv6NeverMatches()
        {
            const string visit = "url=http://localhost/ | ip=10.0.0.5\nurl=http://localhost/ | ip=10.0.0.50\nurl=http://localhost/ | ip=::1";
            Assert.Equal("True False False", Host.Matches(visit, "IPRangeCriterion", "Condition=EQUAL", "IP=10.0.0.5"));
            Assert.Equal("False", Host.Matches("url=http://localhost/ | ip=::1", "IPRangeCriterion", "Condition=GT", "IP=0.0.0.0"));
        }

        [Fact]
        public void OthersMatchesNoListedSystemAndTheBrowserIsFoundByNameOrNotAskedFor()
        {
            // The PlayStation agent counts as Others; the Linux agent is expected not to.
            Assert.Equal("True False", Host.Matches("url=http://localhost/ | ua=Mozilla/5.0 (PlayStation 4)\nurl=http://localhost/ | ua=Mozilla/5.0 (X11; Linux)",
                "OSBrowserCriterion", "OperatingSystem=Others"));
            // Browser is given in lower case but must still match "Firefox" in the agent.
            Assert.Equal("True", Host.Matches("url=http://localhost/ | ua=Mozilla/5.0 (Windows; U; Windows NT 6.1; en-US; rv:1.9.1b4) Gecko/20090423 Firefox/3.5b4",
                "OSBrowserCriterion", "OperatingSystem=Windows NT 6.1", "Browser=firefox", "BrowserMatchType=Equal"));
        }

        [Fact]
        public void QueryStringKeyExistsWithAnEmptyValueAndAMissingKeyNeverMatches()
        {
            // "?lang=" has the key with an empty value, which still counts as existing.
            Assert.Equal("True False", Host.Matches("url=http://localhost/?lang=\nurl=http://localhost/?other=1", "QueryStringCriterion", "Key=lang", "Condition=KeyExists"));
            Assert.Equal("False", Host.Matches("url=http://localhost/?other=1", "QueryStringCriterion", "Key=lang", "Condition=ValueEquals", "Value="));
        }

        [Fact]
        public void SubmittedFormIgnoresOtherFormsAndHasNotSubmittedFailsOnTheFormCookie()
        {
            string[] settings(string status) => new[] { "XFormCriterion", "SubmissionStatus=" + status, "SelectedXForm=" + FeatureTests.Form };
            Assert.Equal("False False", Host.Matches("url=http://localhost/ | post=22222222-2222-2222-2222-222222222222\n" + Home, settings("HasSubmitted")));
            // A form cookie naming the form makes HasNotSubmitted answer False.
            Assert.Equal("False", Host.Matches($"url=http://localhost/ | cookie=FormCookie={FeatureTests.Form}=1", settings("HasNotSubmitted")));
        }
    }
}
