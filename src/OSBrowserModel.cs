using System.ComponentModel.DataAnnotations;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Web.Mvc.VisitorGroups;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Operating sytem & Browser model
    /// </summary>
    public class OSBrowserModel : CriteriaPackModelBase
    {
        /// <summary> Operating system</summary>
        [DojoWidget(SelectionFactoryType = typeof(OSBrowserPropertyNameFactory))]
        [Required]
        public string OperatingSystem { get; set; }

        /// <summary> Type of match</summary>
        [DojoWidget(SelectionFactoryType = typeof(EnumSelectionFactory), AdditionalOptions = "{ selectOnClick: true }")]
        [Required]
        public MatchStringType BrowserMatchType { get; set; }

        /// <summary> Specific browser</summary>
        public string Browser { get; set; }
    }
}
