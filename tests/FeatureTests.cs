/*
 * Runs each feature of the pack end to end through the Host helper and asserts on the text the
 * example program writes. The first argument is the visit text fed as standard input, and the rest
 * are the program's arguments.
 */
using System;
using EPiServer.VisitorGroupsCriteriaPack;
using Xunit;

namespace Tests
{
    /// <summary>One test per feature of the pack, each run as the host runs it.</summary>
    public class FeatureTests
    {
        /// <summary>
        /// Id of the "Contact us" form that Site.SetUp saves.
        /// </summary>
        public const string Form = "11111111-1111-1111-1111-111111111111";

        [Fact]
        public void StartRunsTheModulesInDependencyOrderAndListsTheCriteria()
        {
            var output = Host.Run("");
            // The log order proves the engine's dependency order: framework, then web, then the
            // pack's module logging at DEBUG.
            Assert.Matches("(?s)Initialize framework.*Initialize web.*DEBUG Initialize Criteria Pack", Host.Log);
            Assert.Contains("DisplayChannelCriterion: Display Channel (Technical Criteria)", output);
            Assert.Contains("EventCriterion: Event (Time and Place Criteria)", output);
        }

        [Fact]
        public void OptionsGiveTheDropDownItemsOfEachProperty()
        {
            // Enum items print their name as both text and value. BrowserMatchType follows the
            // last operating system item.
            Assert.Contains("  QNX = QNX\n  Others = Others\nBrowserMatchType\n  Equal = Equal", Host.Run("", "options", "OSBrowserCriterion"));
            // Channel items show the display name as text and the channel name as value, taken
            // from Site.Channels.
            Assert.Contains("  Mobile = mobile\n", Host.Run("", "options", "DisplayChannelCriterion"));
            var forms = Host.Run("", "options", "XFormCriterion");
            Assert.Contains("SubmissionStatus (Submission status)\n  HasSubmitted = HasSubmitted\n  HasNotSubmitted = HasNotSubmitted\n", forms);
            Assert.Contains("  Contact us = " + Form, forms);
            // Besides listing "Contact us" with its id, no item may contain "__", so "__Internal
            // poll" must not be offered.
            Assert.DoesNotContain("__", forms);
        }

        [Fact]
        public void AModelMissingARequiredValueIsRefused()
        {
            var output = Host.Run("url=http://localhost/?lang=en", "QueryStringCriterion", "Condition=KeyExists");
            // Condition is set but Key is not, so Required refuses the model and no request is
            // sent.
            Assert.Equal("Refused: The Key field is required.\n", output);
        }

        [Fact]
        public void DisplayChannelMatchesAnActiveChannelIgnoringCase()
        {
            // ChannelName PRINT matches channel "print" regardless of case. The first request has
            // the print key, so it is True; the second lacks it, so it is False.
            Assert.Equal("True False", Host.Matches("url=http://localhost/?print=1\nurl=http://localhost/", "DisplayChannelCriterion", "ChannelName=PRINT"));
        }

        [Fact]
        public void DownloadIsRecordedInACookieThatALaterRequestMatches()
        {
            var responses = Host.Responses("url=http://localhost/\nurl=http://localhost/Docs/A.pdf?x=1\nurl=http://localhost/", "DownloadCriterion", "VirtualPath=/docs/a.pdf");
            Assert.Equal(new[] { "False\nCache-Control: private\n", "True\nCache-Control: private\n" }, new[] { responses[0], responses[2] });
            // The middle request to "/Docs/A.pdf" sets the cookie with the lowercased path but
            // does not match yet, since its IsMatch runs before the response. The third request
            // sends the stored cookie back and matches.
            Assert.StartsWith("False\nCache-Control: no-cache\nSet-Cookie: __EPiDownloadCriterion=/docs/a.pdf,; path=/;", responses[1]);
        }

        [Fact]
        public void EventMatchesBetweenItsDates()
        {
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            // Start and end are both today, written as yyyy-MM-dd for the invariant date
            // converter, and with no repeat today falls inside the range.
            Assert.Equal("True", Host.Matches("url=http://localhost/", "EventCriterion", "StartTime=" + today, "EndTime=" + today, "RepeatType=Never"));
        }

        [Fact]
        public void IPRangeFirstDifferingSegmentDecides()
        {
            const string visit = "url=http://localhost/ | ip=11.0.0.1\nurl=http://localhost/ | ip=10.0.0.4\nurl=http://localhost/ | ip=9.9.9.9";
            Assert.Equal("True False False", Host.Matches(visit, "IPRangeCriterion", "Condition=GT", "IP=10.0.0.5"));
            Assert.Equal("False True True", Host.Matches(visit, "IPRangeCriterion", "Condition=LT", "IP=10.0.0.5"));
        }

        [Fact]
        public void OSBrowserMatchesTheOperatingSystemAndTheBrowserInTheUserAgent()
        {
            // Both user agents contain "Firefox", so the browser check passes both times. Only the
            // first has "Windows NT 10.0", so the Linux request fails the operating system check.
            Assert.Equal("True False", Host.Matches("url=http://localhost/ | ua=Mozilla/5.0 (Windows NT 10.0; Win64) Firefox/120.0\nurl=http://localhost/ | ua=Mozilla/5.0 (X11; Linux) Firefox/120.0",
                "OSBrowserCriterion", "OperatingSystem=Windows NT 10.0", "Browser=firefox", "BrowserMatchType=Contains"));
        }

        [Fact]
        public void QueryStringMatchesTheKeysValueIgnoringCase()
        {
            // "Lang=EN" matches key lang with value en regardless of case, while "lang=fr" has the
            // key but a different value.
            Assert.Equal("True False", Host.Matches("url=http://localhost/?Lang=EN\nurl=http://localhost/?lang=fr",
                "QueryStringCriterion", "Key=lang", "Condition=ValueEquals", "Value=en"));
        }

        [Fact]
        public void SubmittedFormIsFoundFromMvcWebFormsOrTheFormCookie()
        {
            string[] settings(string status) => new[] { "XFormCriterion", "SubmissionStatus=" + status, "SelectedXForm=" + Form };
            // The form reads as submitted from the post onwards, including the later request, so
            // the submission is remembered for the rest of the visit.
            Assert.Equal("False True True", Host.Matches($"url=http://localhost/\nurl=http://localhost/ | post={Form}\nurl=http://localhost/", settings("HasSubmitted")));
            Assert.Equal("True False False", Host.Matches($"url=http://localhost/\nurl=http://localhost/ | webform={Form}\nurl=http://localhost/", settings("HasNotSubmitted")));
            // A single request carrying only the form cookie already counts as submitted, without
            // any post during the visit.
            Assert.Equal("True", Host.Matches($"url=http://localhost/ | cookie=FormCookie={Form}=1", settings("HasSubmitted")));
        }

        [Fact]
        public void CopyGivesASeparateModelWithTheSameSettings()
        {
            var model = new IPRangeModel { Condition = IPCompareCondition.LT, IP = "10.0.0.5" };
            // Copy must return a new instance that still holds both settings.
            var copy = (IPRangeModel)model.Copy();
            Assert.NotSame(model, copy);
            Assert.Equal(new object[] { IPCompareCondition.LT, "10.0.0.5" }, new object[] { copy.Condition, copy.IP });
        }

        [Fact]
        public void ModuleHelperGivesTheModulesUrlsAndBackslashPaths()
        {
            // Paths join "/modules/" and the pack's assembly name, and ToClientResource adds
            // ClientResources in between. The physical path uses backslashes throughout.
            Assert.Equal("/modules/EPiServer.VisitorGroupsCriteriaPack/", ModuleHelper.MyModulePath);
            Assert.Equal("/modules/EPiServer.VisitorGroupsCriteriaPack/ClientResources/EditView/Event.js", ModuleHelper.ToClientResource("EditView/Event.js"));
            var path = ModuleHelper.ToPhysicalVPPResource("ClientResources/EditView/Event.js");
            Assert.StartsWith(@"\modules\", path);
            Assert.EndsWith(@"\EPiServer.VisitorGroupsCriteriaPack\ClientResources\EditView\Event.js", path);
        }
    }
}
