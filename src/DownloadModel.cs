using System.ComponentModel.DataAnnotations;
using EPiServer.Personalization.VisitorGroups;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// "Downloaded files" model
    /// </summary>
    public class DownloadModel : CriteriaPackModelBase
    {
        /// <summary> virtual path to the file name</summary>
        [Required]
        [DojoWidget]
        public string VirtualPath { get; set; }
    }
}
