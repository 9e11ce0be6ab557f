using System.ComponentModel.DataAnnotations;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Web.Mvc.VisitorGroups;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// "QueryString" model
    /// </summary>
    public class QueryStringModel : CriteriaPackModelBase
    {
        /// <summary> Querystring Key</summary>
        [Required]
        public string Key { get; set; }

        /// <summary> Condition value</summary>
        [Required]
        [DojoWidget(SelectionFactoryType = typeof(EnumSelectionFactory))]
        public QueryStringValueCondition Condition { get; set; }

        /// <summary>
        /// Querystring value
        /// </summary>
        public string Value { get; set; }
    }
}
