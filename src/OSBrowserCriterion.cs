/*
 * Matches visitors by operating system and browser. The OS test looks in the user-agent header for
 * any of the '|'-separated fragments of the chosen option; for the Others option, it instead
 * requires that no listed OS fragment appears. The browser test then passes if the model browser
 * matches either the browser name ASP.NET detects or the raw user agent, using StringMatchHelper
 * with the chosen match type. An empty browser setting accepts any browser.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using EPiServer.Logging;
using EPiServer.Personalization.VisitorGroups;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Visitor group criterion that is based on the browser and operating system
    /// </summary>
    [VisitorGroupCriterion(Category = "Technical Criteria",
        Description = "Match Operating sytem & Browser name with specified value",
        DisplayName = "OS & Browser",
        LanguagePath = "/visitorgroupscriteriapack/osbrowsercriterion")]
    public class OSBrowserCriterion : CriterionBase<OSBrowserModel>
    {
        private static readonly ILogger _logger = LogManager.GetLogger();
        /// <summary>
        /// Option value of the catch-all entry in OSBrowserPropertyNameFactory;
        /// IsOperatingSystemMatch checks for it before searching for any fragment.
        /// </summary>
        public const string OTHERS_OS = "Others";

        #region CriterionBase<OSBrowserModel> members

        /// <summary>
        /// Separator using to parse OperatingSystem string
        /// </summary>
        private const char FragmentSeparator = '|';

        /// <summary>
        /// Evaluate visitor group criterion.
        /// </summary>
        /// <param name="principal">current principal</param>
        /// <param name="httpContext">current httpcontext</param>
        /// <returns>true if match otherwise false</returns>
        public override bool IsMatch(IPrincipal principal, HttpContextBase httpContext)
        {
            if (httpContext == null || httpContext.Request == null)
            {
                return false;
            }
           
            // The browser name comes from the request's browser capabilities and is tried first;
            // the raw user agent is the fallback.
            var browser = httpContext.Request.Browser.Browser;
            var userAgent = httpContext.Request.UserAgent;

            // The OS test runs first, and the browser tests are skipped when it fails; the
            // user-agent test runs only when the browser-name test fails.
            return IsOperatingSystemMatch(userAgent, Model.OperatingSystem) && (IsBrowserMatch(browser, Model.Browser, Model.BrowserMatchType) || IsUserAgentMatch(userAgent, Model.Browser, Model.BrowserMatchType));
        }
        #endregion

        /// <summary>
        /// Tests for Browser
        /// </summary>
        /// <param name="actualBrowser">Actual browser of visitor</param>
        /// <param name="requiredBrowser">Required browser</param>
        /// <param name="matchStringType">MatchType</param>
        /// <returns>True if success or false if not</returns>
        private bool IsBrowserMatch(string actualBrowser, string requiredBrowser, MatchStringType matchStringType)
        {
            _logger.Debug("Target Browser: {0}", requiredBrowser);
            _logger.Debug("Testing Browser: {0}", actualBrowser);

            // No browser set means every browser passes.
            if (string.IsNullOrWhiteSpace(requiredBrowser))
            {
                return true;
            }

            return StringMatchHelper.IsMatch(actualBrowser, requiredBrowser, matchStringType);
        }

        /// <summary>
        /// Tests for Operating Sytem
        /// </summary>
        /// <param name="userAgent">Actual UserAgent of visitor</param>
        /// <param name="requiredOperatingSystem">Required OS</param>
        /// <returns></returns>
        private bool IsOperatingSystemMatch(string userAgent, string requiredOperatingSystem)
        {
            _logger.Debug("Target Operating System: {0}", requiredOperatingSystem);
            _logger.Debug("Testing user agent: {0}", userAgent);

            // This is an exact, case-sensitive comparison with OTHERS_OS, the value stored when
            // the editor picks the localized Others entry.
            if (requiredOperatingSystem.Equals(OTHERS_OS))
            {
                var os = new OSBrowserPropertyNameFactory();
                // Walks every option in the factory, so an OS added there is automatically
                // excluded from Others.
                foreach (SelectListItem fragment in os.GetSelectListItems(this.GetType()))
                {
                    if (ContainsFragment(userAgent, fragment.Value))
                    {
                        return false;
                    }
                }
                // No listed OS was found in the user agent; this includes an empty user agent,
                // because ContainsFragment returns false for it.
                return true;
            }

            return ContainsFragment(userAgent, requiredOperatingSystem);
        }

        /// <summary>
        /// Tests for user agent
        /// </summary>
        /// <param name="userAgent">actual user agent</param>
        /// <param name="requiredUserAgent">Required user agent</param>
        /// <param name="matchStringType"></param>
        /// <returns>true if success or false if not</returns>
        private bool IsUserAgentMatch(string userAgent, string requiredUserAgent, MatchStringType matchStringType)
        {
            if (string.IsNullOrEmpty(requiredUserAgent))
            {
                return true;
            }

            return StringMatchHelper.IsMatch(userAgent, requiredUserAgent, matchStringType);
        }

        /// <summary>
        /// Does check that actual string contains a given string
        /// </summary>
        /// <param name="userAgent">actual UserAgent</param>
        /// <param name="fragmentString">Required fragments string </param>
        /// <returns>true if match otherwise fase</returns>
        private bool ContainsFragment(string userAgent, string fragmentString)
        {
            // A missing user agent or an empty option never matches, so an empty user agent fails
            // every named OS.
            if (string.IsNullOrEmpty(userAgent) || string.IsNullOrEmpty(fragmentString))
            {
                return false;
            }
            // Example: Windows NT 5.1|Windows XP splits into two fragments and matches a user
            // agent containing either one, case-insensitively; empty pieces from doubled
            // separators are dropped.
            var fragments = fragmentString.Split(new[] { FragmentSeparator }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var fragment in fragments)
            {
                if (userAgent.IndexOf(fragment, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
