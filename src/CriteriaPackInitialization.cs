/*
 * Registers the criteria pack as a CMS initialization module that runs after framework and core
 * initialization. It logs when it starts and does nothing on shutdown, preload or HTTP event
 * setup. It also holds a routine that maps a public virtual folder onto the module's public-view
 * client resources through a virtual path provider.
 */
using System.Collections.Specialized;
using System.Web.Hosting;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Logging;
using EPiServer.Web;
using EPiServer.Web.Hosting;

namespace EPiServer.VisitorGroupsCriteriaPack
{
    /// <summary>
    /// The attribute lets the initialization engine discover this class; ModuleDependency makes it
    /// run after the two listed modules.
    /// </summary>
    [InitializableModule]
    [ModuleDependency(typeof(FrameworkInitialization), typeof(InitializationModule))]
    internal class CriteriaPackInitialization : IInitializableModule, IInitializableHttpModule
    {
        private static readonly ILogger _logger = LogManager.GetLogger();
        public void Initialize(InitializationEngine context)
        {
            _logger.Debug("Initialize Criteria Pack");
        }

        public void Uninitialize(InitializationEngine context)
        { }
        public void Preload(string[] parameters)
        { }

        /// <summary>
        /// <see cref="IInitializableHttpModule.InitializeHttpEvents"/>
        /// </summary>
        /// <param name="application">HttpApplication</param>
        public void InitializeHttpEvents(System.Web.HttpApplication application)
        { }

        /// <summary>
        /// Override the VPP for util folder to make sure 'Public' VPP get all the required files
        /// </summary>
        private static void AddCustomVppMapping()
        {
            // Maps ~/util/VisitorGroupsCriteriaPack/ to the PublicViewMode client-resource folder,
            // with the provider's access check bypassed.
            var parameters = new NameValueCollection {
                                                            { "virtualPath", "~" + ModuleHelper.PublicVirtualPath },
                                                            { "physicalPath", ModuleHelper.ToPhysicalVPPClientResource("ClientResources/PublicViewMode") },
                                                            { "bypassAccessCheck", "true" }
                                                        };
            HostingEnvironment.RegisterVirtualPathProvider(new VirtualPathNonUnifiedProvider("PublicVisitorGroupsCriteriaPackClientResourceVpp", parameters));
            _logger.Information("Create VPP {0} ==> {1}", parameters["virtualPath"], parameters["physicalPath"]);
        }
    }
}
