/*
 * Supplies the operating-system choices for the OS & Browser criterion. Each item shows a readable
 * name and stores the user-agent fragments OSBrowserCriterion searches for, with several fragments
 * separated by '|'. The last item is the localized Others option, whose value is
 * OSBrowserCriterion.OTHERS_OS. The same list serves both the editor drop-down and the Others
 * check at match time.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using EPiServer.Framework.Localization;
using EPiServer.Personalization.VisitorGroups;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Dijit select factory for the OS & Browser names
    /// </summary>
    public class OSBrowserPropertyNameFactory : ISelectionFactory
    {
        /// <summary>
        /// Captured once, when the type is first used; the Others text is looked up on each
        /// enumeration, since the iterator reruns for every caller.
        /// </summary>
        static LocalizationService _localizationService = LocalizationService.Current;
        /// <summary>
        /// <see cref="ISelectionFactory.GetSelectListItems(Type)"/>
        /// </summary>
        public IEnumerable<SelectListItem> GetSelectListItems(Type property)
        {
            yield return new SelectListItem { Text = "Windows 2000", Value = "Windows NT 5.0|Windows 2000" };
            yield return new SelectListItem { Text = "Windows XP", Value = "Windows NT 5.1|Windows XP" };
            yield return new SelectListItem { Text = "Windows Server 2003", Value = "Windows NT 5.2" };
            yield return new SelectListItem { Text = "Windows Vista/Windows Server 2008", Value = "Windows NT 6.0" };
            yield return new SelectListItem { Text = "Windows 7/Windows Server 2008 R2", Value = "Windows NT 6.1" };
            yield return new SelectListItem { Text = "Windows 8/Windows Server 2012", Value = "Windows NT 6.2" };
            yield return new SelectListItem { Text = "Windows 8.1/Windows Server 2012 R2", Value = "Windows NT 6.3" };
            yield return new SelectListItem { Text = "Windows 10", Value = "Windows NT 10.0" };
            yield return new SelectListItem { Text = "Open BSD", Value = "OpenBSD" };
            yield return new SelectListItem { Text = "Sun OS", Value = "SunOS" };
            yield return new SelectListItem { Text = "Android", Value = "Android" };
            // Fragments are matched as substrings without regard to case, so any user agent
            // containing X11 counts as Linux.
            yield return new SelectListItem { Text = "Linux", Value = "X11" };
            yield return new SelectListItem { Text = "Mac OS", Value = "Mac_PowerPC|Macintosh" };
            yield return new SelectListItem { Text = "iOS", Value = "iPhone|iPad|iPod" };
            yield return new SelectListItem { Text = "QNX", Value = "QNX" };
            // This value is not a fragment; IsOperatingSystemMatch handles it separately.
            yield return new SelectListItem { Text = _localizationService.GetString("/visitorgroupscriteriapack/osbrowsercriterion/others"), Value = OSBrowserCriterion.OTHERS_OS };
        }
    }
}
