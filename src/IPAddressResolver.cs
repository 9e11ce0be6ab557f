using System.Net;
using System.Web;
using EPiServer.Personalization;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// Resolves the visitor's IP address through the CMS client IP service
    /// </summary>
    public class IPAddressResolver
    {
        private readonly IClientIPAddressResolver _clientIPAddressResolver;

        public IPAddressResolver(IClientIPAddressResolver clientIPAddressResolver)
        {
            _clientIPAddressResolver = clientIPAddressResolver;
        }

        /// <summary>
        /// The client address of the request in that context
        /// </summary>
        public IPAddress ResolveClientAddress(HttpContextBase httpContext)
        {
            return _clientIPAddressResolver.ResolveAddress(httpContext);
        }
    }
}
