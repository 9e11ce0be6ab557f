/*
 * Matches a visitor when the channel chosen in DisplayChannelModel is among the channels the CMS
 * reports as active for the current request. Channel names are compared without regard to case.
 */
using System.Linq;
using System.Security.Principal;
using System.Web;
using EPiServer.Logging;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.ServiceLocation;
using EPiServer.Web;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Visitor group criterion that is based on the display channel
    /// </summary>
    [VisitorGroupCriterion(LanguagePath = "/visitorgroupscriteriapack/displaychannelcriterion")]
    public class DisplayChannelCriterion : CriterionBase<DisplayChannelModel>
    {
        private static readonly ILogger _logger = LogManager.GetLogger();

        #region CriterionBase<DisplayChannelModel> members

        /// <summary>
        /// Evaluate visitor group criterion
        /// </summary>
        /// <param name="principal">current principal</param>
        /// <param name="httpContext">current httpcontext</param>
        /// <returns>true if match otherwise false</returns>
        public override bool IsMatch(IPrincipal principal, HttpContextBase httpContext)
        {
            // Without a request context there are no channels to ask about, so the criterion never
            // matches.
            if ( httpContext == null)
            {
                return false;
            }

            // The service decides which channels are active for each request; if the result is
            // empty, Any below returns false.
            var activeDisplayChannels = ServiceLocator.Current.GetInstance<IDisplayChannelService>().GetActiveChannels(httpContext);

            _logger.Debug("Target channel: {0}", Model.ChannelName);
            // ToArray gives string.Join an array of names; the same sequence is enumerated again
            // by Any below.
            _logger.Debug("Testing channels: {0}", string.Join(", ", activeDisplayChannels.Select(c => c.ChannelName).ToArray()));

            return activeDisplayChannels.Any(channel => string.Equals(Model.ChannelName, channel.ChannelName, System.StringComparison.OrdinalIgnoreCase));
        }
        #endregion
    }
}
