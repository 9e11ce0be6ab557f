/*
 * Defines the settings for the display-channel criterion. The editor picks one channel name from a
 * drop-down that the CMS display channel service fills; each entry shows a channel's display name
 * and stores its channel name, which DisplayChannelCriterion compares against.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.ServiceLocation;
using EPiServer.Web;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// "Display Channel" model
    /// </summary>
    public class DisplayChannelModel : CriteriaPackModelBase
    {
        /// <summary> Display Channel name</summary>
        [DojoWidget(SelectionFactoryType = typeof(DisplayChannelSelectionFactory), AdditionalOptions = "{ selectOnClick: true }")]
        [Required]
        public string ChannelName { get; set; }
    }

    /// <summary>
    /// Dijit select factory for the channel names
    /// </summary>
    public class DisplayChannelSelectionFactory : ISelectionFactory
    {
        /// <summary>
        /// <see cref="ISelectionFactory.GetSelectListItems(Type)"/>
        /// </summary>
        public IEnumerable<SelectListItem> GetSelectListItems(Type property)
        {
            // The service is resolved on every call, so the list always reflects the channels
            // registered at that moment; if there are no channels, the drop-down is empty.
            return ServiceLocator.Current
                .GetInstance<IDisplayChannelService>()
                .Channels.Select(c => new SelectListItem { Text = c.DisplayName, Value = c.ChannelName });
        }
    }
}
