/*
 * Matches visitors during a one-off date window or on a recurring day, using server local time
 * from a nested clock provider. IsMatch reads the model's start date, end date and recurrence,
 * asks the provider for the current time, and applies one test chosen by the recurrence type.
 */
using System.Security.Principal;
using System.Web;
using EPiServer.Logging;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Personalization.VisitorGroups.Criteria;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Visitor group criterion that detect event start
    /// </summary>
    [VisitorGroupCriterion(Category = "Time and Place Criteria", Description = "Match specific period time", DisplayName = "Event", ScriptUrl = "ClientResources/EditView/Event.js", LanguagePath = "/visitorgroupscriteriapack/eventcriterion")]
    public class EventCriterion : CriterionBase<EventModel>
    {
        private static readonly ILogger _logger = LogManager.GetLogger();

        /// <summary>
        /// Set only in the constructor, to ServerCurrentTimeProvider.
        /// </summary>
        private ICurrentTimeProvider _currentTimeProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventCriterion"/> class
        /// </summary>
        public EventCriterion()
        {
            // default is "ServerCurrentTimeProvider" e.g. Indicates that the search should be done with the server's datetime.
            _currentTimeProvider = new ServerCurrentTimeProvider();
        }

        #region CriterionBase<EventModel> members

        /// <summary>
        /// Evaluate visitor group criterion
        /// </summary>
        /// <param name="principal">current principal</param>
        /// <param name="httpContext">current httpcontext</param>
        /// <returns>true if match otherwise false</returns>
        public override bool IsMatch(IPrincipal principal, HttpContextBase httpContext)
        {
            var result = false;
            var startTime = Model.StartTime;
            var endTime = Model.EndTime;
            var nowTime = _currentTimeProvider.GetNow(httpContext.Request);
            
            _logger.Debug("Target event definition: Start time = {0}, End time = {1}, Recurrence = {2}", startTime.ToString("s"), endTime.ToString("s"), Model.RepeatType);
            _logger.Debug("Testing date time: {0}", nowTime.ToString("s"));
            switch(Model.RepeatType)
            {
                case RepeatType.EveryMonth:
                    // Requires the same day of month, on or after the start date: a start day of
                    // 15 matches the 15th of every later month, and a start day of 31 never
                    // matches in shorter months.
                    result = nowTime.Day == startTime.Day && nowTime.Date >= startTime.Date;
                    break;
                case RepeatType.EveryYear:
                    // Requires the same day and month in the start year or any later year, which
                    // is the anniversary each year.
                    result = nowTime.Day == startTime.Day && nowTime.Month == startTime.Month && nowTime.Year >= startTime.Year;
                    break;
                case RepeatType.Never:
                    // This is an inclusive range on dates alone, so the whole end day still
                    // matches; an end date before the start date never matches.
                    result = startTime.Date <= nowTime.Date && nowTime.Date <= endTime.Date;
                    break;
            }
            // Any other RepeatType value leaves the result false.
            return result;
        }

        #endregion

        private class ServerCurrentTimeProvider : ICurrentTimeProvider
        {
            public System.DateTime GetNow(HttpRequestBase request)
            {
                // Returns server local time and ignores the request, so visitor time zones play no
                // part.
                return System.DateTime.Now;
            }
        }
    }
}
