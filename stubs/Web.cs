/*
 * Stand-in for the host CMS (not the real product): display channels, content routing events,
 * the virtual path provider and the shell's module paths, written from the pack's calls alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Logging;

namespace EPiServer.Web
{
    /// <summary>A channel of the site; its own rule says whether a request is shown through it.</summary>
    public abstract class DisplayChannel
    {
        public abstract string ChannelName { get; }
        public virtual string DisplayName => ChannelName;
        public abstract bool IsActive(HttpContextBase context);
    }

    public interface IDisplayChannelService
    {
        IEnumerable<DisplayChannel> Channels { get; }
        IEnumerable<DisplayChannel> GetActiveChannels(HttpContextBase httpContext);
    }

    public class DisplayChannelService : IDisplayChannelService
    {
        public DisplayChannelService(params DisplayChannel[] channels)
        {
            Channels = channels;
        }

        public IEnumerable<DisplayChannel> Channels { get; }

        public IEnumerable<DisplayChannel> GetActiveChannels(HttpContextBase httpContext)
        {
            return Channels.Where(channel => channel.IsActive(httpContext)).ToList();
        }
    }

    /// <summary>The host's web module, started after the framework.</summary>
    [InitializableModule]
    [ModuleDependency(typeof(FrameworkInitialization))]
    public class InitializationModule : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            LogManager.GetLogger().Information("Initialize web");
        }

        public void Uninitialize(InitializationEngine context) { }
    }
}

namespace EPiServer.Web.Routing
{
    public class SegmentContext
    {
        public SegmentContext(Uri requestUrl)
        {
            RequestUrl = requestUrl;
        }

        public Uri RequestUrl { get; }
    }

    public class RoutingEventArgs : EventArgs
    {
        public RoutingEventArgs(SegmentContext routingSegmentContext)
        {
            RoutingSegmentContext = routingSegmentContext;
        }

        public SegmentContext RoutingSegmentContext { get; }
    }

    public interface IContentRouteEvents
    {
        event EventHandler<RoutingEventArgs> RoutedContent;
    }

    /// <summary>The router's side: it raises RoutedContent once it has routed a request's URL.</summary>
    public class ContentRouteEvents : IContentRouteEvents
    {
        public event EventHandler<RoutingEventArgs> RoutedContent;
        public void RaiseRoutedContent(Uri requestUrl) => RoutedContent?.Invoke(this, new RoutingEventArgs(new SegmentContext(requestUrl)));
    }
}

namespace EPiServer.Web.Hosting
{
    /// <summary>Only its constructor: the pack's one caller is never run.</summary>
    public class VirtualPathNonUnifiedProvider : VirtualPathProvider
    {
        public VirtualPathNonUnifiedProvider(string name, NameValueCollection configParameters) { }
    }
}

namespace EPiServer.Shell
{
    /// <summary>A module's resources lie under the protected root, in a folder named after its assembly.</summary>
    public static class Paths
    {
        public static string ProtectedRootPath { get; set; } = "/modules/";

        public static string ToResource(Type moduleType, string moduleRelativeResourcePath)
        {
            return ProtectedRootPath + moduleType.Assembly.GetName().Name + "/" + moduleRelativeResourcePath;
        }

        public static string ToClientResource(Type moduleType, string moduleRelativeResourcePath)
        {
            return ToResource(moduleType, "ClientResources/" + moduleRelativeResourcePath);
        }
    }
}
