/*
 * Matches IPv4 visitors against an address in the model, either exactly or by comparing segments.
 * The client address comes from an IPAddressResolver, either one built around the CMS client IP
 * service or one passed in. Anything that is not a resolved IPv4 address never matches. EQUAL
 * compares text, while GT and LT parse both addresses into numeric segments and walk them in
 * order.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Security.Principal;
using System.Web;
using EPiServer.Logging;
using EPiServer.Personalization;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.ServiceLocation;
using EPiServer.Web;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Visitor group criterion that is based on IP Criterion
    /// </summary>
    [VisitorGroupCriterion(Category = "Technical Criteria",DisplayName = "IP Range", Description = "Criterion that matches certain IPv4 ranges", LanguagePath = "/visitorgroupscriteriapack/iprangecriterion")]
    public class IPRangeCriterion : CriterionBase<IPRangeModel>
    {
        private static readonly ILogger _logger = LogManager.GetLogger();

        private readonly IPAddressResolver _addressResolver;

        /// <summary>
        /// Constructor used by the administration UI
        /// </summary>
        public IPRangeCriterion() : this(new IPAddressResolver(ServiceLocator.Current.GetInstance<IClientIPAddressResolver>()))
        {
        }

        /// <summary>
        /// Constructor used in test scenarios
        /// </summary>
        public IPRangeCriterion(IPAddressResolver addressResolver)
        {
            _addressResolver = addressResolver;
        }

        #region CriterionBase<IPRangeModel> members

        /// <summary>
        /// Evaluate visitor group criterion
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

            _logger.Debug("Target IP: {0}", Model.IP);

            var actualIP = _addressResolver.ResolveClientAddress(httpContext);
            // A resolver that yields nothing counts as no match.
            if (actualIP == null || actualIP == System.Net.IPAddress.None)
            {
                _logger.Debug("Testing IP: Invalid IP address");
                return false;
            }

            var actualAddressFamily = actualIP.AddressFamily;
            // IPv6 clients, including IPv4-mapped forms, stop here, since the model describes only
            // IPv4.
            if (actualAddressFamily != AddressFamily.InterNetwork)
            {
                _logger.Debug("Testing IP: Invalid IP address");
                return false;
            }
            _logger.Debug("Testing IP: {0}", actualIP.ToString());

            if (Model.Condition == IPCompareCondition.EQUAL)
            {
                // This is an exact text match, so leading zeros in the model value prevent a
                // match.
                return actualIP.ToString() == Model.IP;
            }

            const char separator = '.';
            var actualSegments = actualIP.ToString().Split(separator).Select(s => Int32.Parse(s)).ToArray();
            // Int32.Parse throws if a model value has a non-numeric segment; a model value with
            // fewer segments compares only those segments.
            var targetSegments = Model.IP.Split(separator).Select(s => Int32.Parse(s)).ToArray();
            // A resolved IPv4 address always has four segments, so this rejects only a model value
            // with more than four.
            if (actualSegments.Length < targetSegments.Length)
            {
                return false;
            }

            // A segment equal to the model's is passed over; the first differing segment decides:
            // it fails GT when it is smaller and LT when it is larger, and passes otherwise.
            for (int i = 0; i < targetSegments.Length; i++)
            {
                if (actualSegments[i] != targetSegments[i])
                {
                    if ((Model.Condition == IPCompareCondition.GT) && actualSegments[i] < targetSegments[i])
                    {
                        return false;
                    }
                    if ((Model.Condition == IPCompareCondition.LT) && actualSegments[i] > targetSegments[i])
                    {
                        return false;
                    }
                    return true;
                }
            }
            // Reached when every compared segment is equal.
            return true;
        }
        #endregion
    }
}
