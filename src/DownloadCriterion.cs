/*
 * Records which watched files a visitor has requested and matches on that later. When the router
 * resolves content, each instance checks the request URL for its model path. On a hit it appends
 * the lowercased path to a month-long cookie and flags the request; at end of request, a flagged
 * response is marked no-cache. IsMatch searches the cookie value for the model path.
 */
using System;
using System.Security.Principal;
using System.Web;
using EPiServer.Logging;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Visitor group criterion that detect file download
    /// </summary>
    [VisitorGroupCriterion(DisplayName = "Downloaded file", Category = "URL Criteria", LanguagePath = "/visitorgroupscriteriapack/downloadcriterion")]
    public class DownloadCriterion : CriterionBase<DownloadModel>
    {
        private static readonly ILogger _logger = LogManager.GetLogger();

        /// <summary>
        /// Prefix for the HttpContext.Items key; the interpolated key is the literal text
        /// "__df:Model.VirtualPath", the same for every instance.
        /// </summary>
        const string _prefix = "__df:";

        private Injected<IContentRouteEvents> _contentRouteEvents;

        public virtual string CookieKey { get { return "__EPiDownloadCriterion"; } }

        #region Visitor Group Criterion members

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
            var cookie = httpContext.Request.Cookies[CookieKey];

            // This is a substring test without regard to case, so a model path of /a.pdf also
            // matches a stored /docs/a.pdf entry.
            return cookie != null
                   && cookie.Value.IndexOf(Model.VirtualPath, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Subscribe for criterion events
        /// </summary>
        /// <param name="criterionEvents">criterion events</param>
        public override void Subscribe(ICriterionEvents criterionEvents)
        {
            // Both handlers are attached together, because a capture in TryToCaptureFileDownload
            // sets the request flag that AssignHeaders reads.
            _contentRouteEvents.Service.RoutedContent += TryToCaptureFileDownload;
            criterionEvents.EndRequest += AssignHeaders;
        }

        /// <summary>
        /// Unsubscribe from criterion events
        /// </summary>
        /// <param name="criterionEvents">criterion events</param>
        public override void Unsubscribe(ICriterionEvents criterionEvents)
        {
            _contentRouteEvents.Service.RoutedContent -= TryToCaptureFileDownload;
            criterionEvents.EndRequest -= AssignHeaders;
        }

        #endregion

        /// <summary>
        /// Check download request and store result in cookie
        /// </summary>
        /// <param name="sender">Excuted object</param>
        /// <param name="e">routing event</param>
        void TryToCaptureFileDownload(object sender, RoutingEventArgs e)
        {
            var targetPath = Model.VirtualPath.ToLower();
            // The whole request URL is compared, so a target path found anywhere in it, including
            // the query string, counts as a download.
            var requestPath = e.RoutingSegmentContext.RequestUrl.ToString().ToLower();

            _logger.Debug("Target path: {0}", targetPath);
            _logger.Debug("Testing path: {0}", requestPath);

            if (requestPath.Contains(targetPath))
            {
                // add to cookie
                this.StoreInCookie();
            }
        }

        /// <summary>
        /// Assigns cache control
        /// </summary>
        /// <param name="sender">Excuted object</param>
        /// <param name="e">Criterion events' args</param>
        private void AssignHeaders(object sender, CriterionEventArgs e)
        {
            if (HttpContext.Current?.Items[$"{_prefix}Model.VirtualPath"] != null)
            {
                HttpContext.Current.Response.CacheControl = "no-cache";
            }
        }
        
        /// <summary>
        /// Store data in cookie
        /// </summary>
        private void StoreInCookie()
        {
            if (HttpContext.Current == null || HttpContext.Current.Request == null || HttpContext.Current.Response == null)
            { 
                return;
            }

            var targetPath = Model.VirtualPath.ToLower();
            var cookie = HttpContext.Current.Request.Cookies[CookieKey];

            // Buffering keeps the headers unsent, so the cookie and the later Cache-Control header
            // can still be written.
            HttpContext.Current.Response.BufferOutput = true;
            // The flag is set before the duplicate check, so a repeat download still gets the
            // no-cache header even though the cookie is not rewritten.
            HttpContext.Current.Items[$"{_prefix}Model.VirtualPath"] = new object();

            if (cookie == null)
            {
                cookie = new HttpCookie(CookieKey);//init one
            }
            else if (cookie.Value.Contains(targetPath))
            {
                // The path is already recorded. This check is case-sensitive, which works because
                // stored paths are always lowercased.
                return;
            }

            cookie.Path = "/";
            cookie.Expires = DateTime.Now.AddMonths(1);
            // Entries end with a comma, so after two downloads the value reads /a.pdf,/b.pdf, and
            // a new cookie starts with no value.
            cookie.Value = cookie.Value + targetPath + ",";
            HttpContext.Current.Response.AppendCookie(cookie);
        }
    }
}
