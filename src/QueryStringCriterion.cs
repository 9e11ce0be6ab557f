/*
 * Matches a request by its query string. With the KeyExists condition, the model's key only needs
 * to be present; with any other condition, that key's value must equal the model's value. Both
 * comparisons ignore case under the current culture.
 */
using System.Linq;
using System.Security.Principal;
using System.Web;
using EPiServer.Logging;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Web.Mvc.VisitorGroups;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Visitor group criterion that is based on the query string
    /// </summary>
    [VisitorGroupCriterion(Category = "URL Criteria",
        Description = "Matches the request to see if it contains a querystring key with the specified value",
        DisplayName = "QueryString",
        LanguagePath = "/visitorgroupscriteriapack/querystringcriterion",
        ScriptUrl = "ClientResources/EditView/QueryString.js")]
    public class QueryStringCriterion : CriterionBase<QueryStringModel>
    {
        private static readonly ILogger _logger = LogManager.GetLogger();

        #region CriterionBase<QueryStringModel> members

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

            var nameValueCollection = httpContext.Request.QueryString;

            _logger.Debug("Target query param: Condition= {0}, Key = {1}, Value = {2}", Model.Condition, Model.Key, Model.Value);
            _logger.Debug("Testing query param: {0}", nameValueCollection);

            if (Model.Condition == QueryStringValueCondition.KeyExists)
            {
                // Presence alone counts, so ?key= with an empty value matches.
                return nameValueCollection.AllKeys.Any(key => string.Equals(Model.Key, key, System.StringComparison.CurrentCultureIgnoreCase));
            }

            // For a repeated key the collection joins the values with commas, so ?k=1&k=2 gives
            // 1,2, and a model value of 1 then fails.
            var val = nameValueCollection[Model.Key];
            // A missing key gives null and never matches, even when the model value is empty.
            return val != null && string.Equals(Model.Value, val, System.StringComparison.CurrentCultureIgnoreCase);
        }

       
        #endregion
    }
}
