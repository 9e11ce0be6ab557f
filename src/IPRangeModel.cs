using System.ComponentModel.DataAnnotations;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Web.Mvc.VisitorGroups;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// IP Range model
    /// </summary>
    public class IPRangeModel : CriteriaPackModelBase
    {
        /// <summary>
        /// Gets or Sets the comparision IP value
        /// </summary>
        [DojoWidget(SelectionFactoryType = typeof(EnumSelectionFactory), AdditionalOptions = "{ selectOnClick: true }")]
        [Required]
        public IPCompareCondition Condition { get; set; }

        /// <summary> IP address</summary>
        [DojoWidget(WidgetType = "dijit.form.ValidationTextBox", AdditionalOptions = "{ selectOnClick: true, pattern: '(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)' }")]
        [Required]
        public string IP { get; set; }
    }
}
