/*
 * The host's part for the pack and no more, since the host CMS itself can't be had here. It sets up
 * the site (display channels, forms, services, language file), runs the pack's initialization
 * modules, lists its criteria, shows a criterion's editor options, binds and validates a model as
 * the editor does on save, and sends a visit's requests through a real System.Web HttpContext,
 * raising the host's events around IsMatch.
 *
 *   mono example/bin/Example.exe
 *   mono example/bin/Example.exe options CRITERION
 *   mono example/bin/Example.exe CRITERION [Property=Value ...] < visit.txt
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using EPiServer.Data;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Localization;
using EPiServer.Personalization;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.ServiceLocation;
using EPiServer.VisitorGroupsCriteriaPack;
using EPiServer.Web;
using EPiServer.Web.Routing;
using EPiServer.XForms;
using EPiServer.XForms.Util;
using EPiServer.XForms.WebControls;

namespace Example
{
    /// <summary>
    /// Picks one of three modes from the first argument and returns the process exit code: 0 for
    /// the listing, the options and a finished visit, and 1 when the bound model is refused.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Runs before every mode because Site.Text reads LocalizationService.Current, which is
            // null until SetUp assigns it. Visit also depends on the AppDomain data and the
            // services registered there.
            Site.SetUp();
            if (args.Length == 0)
            {
                Site.Print();
                // Only the listing mode initializes modules. The engine scans the pack assembly
                // and adds each module named in ModuleDependency ahead of the module that names
                // it, even when it lies in another assembly. So the framework and web modules log
                // before the pack's own module does.
                new InitializationEngine(Site.Pack).Initialize();
                foreach (var type in Site.Pack.GetTypes().Where(t => t.IsDefined(typeof(VisitorGroupCriterionAttribute))))
                {
                    var attribute = type.GetCustomAttribute<VisitorGroupCriterionAttribute>();
                    // A DisplayName or Category set on the attribute is used as it stands. When
                    // one is unset, the text is looked up under the attribute's LanguagePath plus
                    // "/displayname" or "/category". GetString drops empty segments, so a leading
                    // slash in LanguagePath does no harm.
                    Console.WriteLine("{0}: {1} ({2})", type.Name,
                        attribute.DisplayName ?? Site.Text(attribute.LanguagePath + "/displayname"),
                        attribute.Category ?? Site.Text(attribute.LanguagePath + "/category"));
                }
                return 0;
            }
            if (args[0] == "options")
            {
                // Properties of type Identity, such as the Id declared on CriterionModelBase, are
                // left out, so only the settings a user edits are listed.
                foreach (var property in Editor.ModelType(Editor.Find(args[1])).GetProperties().Where(p => p.PropertyType != typeof(Identity)))
                {
                    var widget = property.GetCustomAttribute<DojoWidgetAttribute>();
                    // A label is added only when the property has a DojoWidget with a
                    // LabelTranslationKey. For example, a key whose text is "Submission status"
                    // prints "SubmissionStatus (Submission status)".
                    var label = widget?.LabelTranslationKey == null ? "" : " (" + Site.Text(widget.LabelTranslationKey) + ")";
                    Console.WriteLine(property.Name + label);
                    // Items returns an empty sequence when there is no selection factory, so such
                    // a property prints only its name line.
                    foreach (var item in Editor.Items(property))
                    {
                        Console.WriteLine("  {0} = {1}", item.Text, item.Value);
                    }
                }
                return 0;
            }
            var errors = new List<ValidationResult>();
            // Bind adds every validation failure to errors and still returns the criterion. The
            // caller checks the list before any request is sent.
            var criterion = Editor.Bind(Editor.Find(args[0]), args.Skip(1), errors);
            if (errors.Any())
            {
                errors.ForEach(error => Console.WriteLine("Refused: " + error.ErrorMessage));
                return 1;
            }
            // Disposing the visit after the last input line unsubscribes the criterion from the
            // events it was given.
            using (var visit = new Visit(criterion))
            {
                string line;
                // Each non-blank line of standard input is one request of the same visit, so
                // session items and cookies carry over from line to line.
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        Console.Write(visit.Send(line));
                    }
                }
            }
            return 0;
        }
    }

    /// <summary>The site's own content and the host's services, set up as the host does at start.</summary>
    public static class Site
    {
        /// <summary>
        /// All reflection lookups, both the listing and Editor.Find, search only the assembly that
        /// holds ModuleHelper.
        /// </summary>
        public static readonly Assembly Pack = typeof(ModuleHelper).Assembly;
        /// <summary>
        /// The same instance is registered as IContentRouteEvents and raised by Visit.Send. This
        /// sharing is what routes each request's URL to whatever handlers the criteria attached
        /// through the service.
        /// </summary>
        public static readonly ContentRouteEvents RouteEvents = new ContentRouteEvents();

        /// <summary>
        /// Rule is display text for Print only; the delegate decides. The mobile check is
        /// case-sensitive and treats a missing user agent as empty. The print check needs only the
        /// presence of the print key, so "?print=1" makes the channel active.
        /// </summary>
        public static readonly Channel[] Channels =
        {
            new Channel("web", "Web", "always", context => true),
            new Channel("mobile", "Mobile", "the user agent holds \"Mobile\"", context => (context.Request.UserAgent ?? "").Contains("Mobile")),
            new Channel("print", "Print", "the query string has print", context => context.Request.QueryString["print"] != null)
        };

        /// <summary>
        /// SetUp saves these into XForm's static list, which is what XForm.GetForms returns during
        /// a visit. The first id is the one the tests submit.
        /// </summary>
        public static readonly XForm[] Forms =
        {
            new XForm { Id = new Guid("11111111-1111-1111-1111-111111111111"), FormName = "Contact us" },
            new XForm { Id = new Guid("22222222-2222-2222-2222-222222222222"), FormName = "Newsletter" },
            new XForm { Id = new Guid("33333333-3333-3333-3333-333333333333"), FormName = "__Internal poll" }
        };

        /// <summary>
        /// Must run before any mode. Registrations are keyed by type and replace earlier ones. Save
        /// removes a form with the same Id first, so running SetUp again adds no duplicates.
        /// </summary>
        public static void SetUp()
        {
            // An ASP.NET-hosted AppDomain, which System.Web under Mono needs for HttpContext and cookies.
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            var domain = AppDomain.CurrentDomain;
            domain.SetData(".appPath", directory);
            domain.SetData(".appVPath", "/");
            domain.SetData(".appId", "example");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", directory);
            // The language file is loaded at once from lang under the base directory, so a missing
            // file fails here rather than at the first lookup.
            LocalizationService.Current = new LocalizationService(Path.Combine(directory, "lang", "VisitorGroupsCriteriaPack.xml"));
            // The explicit type argument matters: the locator stores each service under typeof(T),
            // and GetInstance looks it up by the interface, not by the concrete class.
            ServiceLocator.Current.Register<IDisplayChannelService>(new DisplayChannelService(Channels));
            ServiceLocator.Current.Register<IClientIPAddressResolver>(new ClientIPAddressResolver());
            ServiceLocator.Current.Register<IContentRouteEvents>(RouteEvents);
            foreach (var form in Forms)
            {
                form.Save();
            }
        }

        public static void Print()
        {
            foreach (var channel in Channels)
            {
                Console.WriteLine("Display channel {0} ({1}): active when {2}", channel.ChannelName, channel.DisplayName, channel.Rule);
            }
            foreach (var form in Forms)
            {
                Console.WriteLine("Form {0}: {1}", form.Id, form.FormName);
            }
        }

        /// <summary>
        /// Returns null when the language file has no text at that path.
        /// </summary>
        public static string Text(string path) => LocalizationService.Current.GetString(path);
    }

    /// <summary>
    /// Wraps a delegate so each channel's rule can be written inline in Site.Channels. Rule is kept
    /// only to be printed.
    /// </summary>
    public class Channel : DisplayChannel
    {
        private readonly Func<HttpContextBase, bool> _isActive;

        public Channel(string channelName, string displayName, string rule, Func<HttpContextBase, bool> isActive)
        {
            ChannelName = channelName;
            DisplayName = displayName;
            Rule = rule;
            _isActive = isActive;
        }

        public override string ChannelName { get; }
        public override string DisplayName { get; }
        public string Rule { get; }
        public override bool IsActive(HttpContextBase context) => _isActive(context);
    }

    /// <summary>What the host's criterion editor does: find a criterion, fill its drop-downs, bind and validate its model.</summary>
    public static class Editor
    {
        /// <summary>
        /// Matches the short type name, for example "QueryStringCriterion", and only among types
        /// carrying VisitorGroupCriterionAttribute. Single throws when there is no match or more
        /// than one.
        /// </summary>
        public static Type Find(string name) => Site.Pack.GetTypes().Single(t => t.Name == name && t.IsDefined(typeof(VisitorGroupCriterionAttribute)));

        /// <summary>
        /// For a criterion deriving from CriterionBase&lt;TModel&gt;, the Model property's type is
        /// TModel.
        /// </summary>
        public static Type ModelType(Type criterionType) => criterionType.GetProperty("Model").PropertyType;

        /// <summary>
        /// Creates the selection factory named by DojoWidget with its parameterless constructor and
        /// asks it for items for the property's type. For an enum, EnumSelectionFactory gives each
        /// name as both text and value.
        /// </summary>
        public static IEnumerable<System.Web.Mvc.SelectListItem> Items(PropertyInfo property)
        {
            var factoryType = property.GetCustomAttribute<DojoWidgetAttribute>()?.SelectionFactoryType;
            return factoryType == null ? Enumerable.Empty<System.Web.Mvc.SelectListItem>()
                : ((ISelectionFactory)Activator.CreateInstance(factoryType)).GetSelectListItems(property.PropertyType);
        }

        /// <summary>Sets each Property=Value from its invariant text, then validates the model as on save.</summary>
        public static ICriterion Bind(Type criterionType, IEnumerable<string> settings, List<ValidationResult> errors)
        {
            // Properties not named in the settings keep the values the model's constructor gives
            // them.
            var model = Activator.CreateInstance(ModelType(criterionType));
            // Splitting at the first '=' only lets values contain '='. For example,
            // "OperatingSystem=Windows NT 10.0" gives the name OperatingSystem and the value
            // "Windows NT 10.0".
            foreach (var setting in settings.Select(s => s.Split(new[] { '=' }, 2)))
            {
                var property = model.GetType().GetProperty(setting[0]);
                // The invariant converter parses the same text on any locale: enum members by
                // name, such as "Condition=GT", and dates written as yyyy-MM-dd.
                property.SetValue(model, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(setting[1]));
            }
            // Runs after every setting is applied, so Required sees the final values. Passing true
            // checks all validation attributes, not only Required.
            Validator.TryValidateObject(model, new ValidationContext(model), errors, true);
            var criterion = (ICriterion)Activator.CreateInstance(criterionType);
            // The validated model is attached through the Model property, just as the host hands a
            // stored model to a new criterion.
            criterionType.GetProperty("Model").SetValue(criterion, model);
            return criterion;
        }
    }

    /// <summary>One visitor: one session, and the cookies its responses set, sent on like a browser.</summary>
    public class Visit : IDisposable
    {
        private readonly ICriterion _criterion;
        private readonly CriterionEvents _events = new CriterionEvents();
        /// <summary>
        /// The same items collection backs the session of every request, so values a criterion
        /// stores in the session persist across the visit's lines.
        /// </summary>
        private readonly SessionStateItemCollection _session = new SessionStateItemCollection();
        /// <summary>
        /// Keeps the latest value of each cookie a response set, keyed by name, so it can be sent
        /// back on later requests.
        /// </summary>
        private readonly Dictionary<string, string> _cookies = new Dictionary<string, string>();
        private bool _started;

        public Visit(ICriterion criterion)
        {
            _criterion = criterion;
            // Subscribing in the constructor lets the criterion attach its handlers before the
            // first StartSession is raised.
            criterion.Subscribe(_events);
        }

        /// <summary>The visit is over: the host unsubscribes the criterion.</summary>
        public void Dispose() => _criterion.Unsubscribe(_events);

        /// <summary>Sends one request: url=... | ua=... | ip=... | cookie=... | post=FORM | webform=FORM</summary>
        public string Send(string line)
        {
            var fields = line.Split(new[] { " | " }, StringSplitOptions.None).Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0].Trim(), f => f[1].Trim());
            var url = new Uri(fields["url"]);
            // Cookies stored from earlier responses go first, then the line's own cookie text, all
            // joined with "; " as a browser sends them.
            var cookies = _cookies.Select(c => c.Key + "=" + c.Value).ToList();
            if (fields.TryGetValue("cookie", out var cookie))
            {
                cookies.Add(cookie);
            }
            // A missing ua or ip leaves null, and VisitRequest then answers from its base class.
            fields.TryGetValue("ua", out var userAgent);
            fields.TryGetValue("ip", out var address);
            var request = new VisitRequest(url, userAgent, address, string.Join("; ", cookies));
            var context = new HttpContext(request);
            // The session is new only until the first request has started it. After that, the same
            // items come back under the same id.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("visit", _session, new HttpStaticObjectsCollection(), 20, !_started, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // Lets code that reads the static current context during the raised events see this
            // request. It is cleared again once the response is flushed.
            HttpContext.Current = context;
            // StartSession is raised once per visit, on its first request, after the session is
            // attached.
            if (!_started)
            {
                _started = true;
                _events.RaiseStartSession();
            }
            // Handlers of RoutedContent see this request's full URL, path and query included,
            // before IsMatch is asked.
            Site.RouteEvents.RaiseRoutedContent(url);
            if (fields.TryGetValue("post", out var posted))
            {
                new XFormActionHelper().SubmitPostedData(new XFormData { FormId = new Guid(posted) });
            }
            if (fields.TryGetValue("webform", out var webForm))
            {
                // Single throws for an id that SetUp did not save.
                var control = new XFormControl { FormDefinition = XForm.GetForms().Single(f => f.Id == new Guid(webForm)) };
                // SetupControl raises the static ControlSetup event before the submit. A handler
                // of ControlSetup can therefore attach to this control's AfterSubmitPostedData in
                // time to receive it.
                control.SetupControl();
                control.SubmitPostedData();
            }
            var output = "IsMatch: " + _criterion.IsMatch(context.User, new HttpContextWrapper(context)) + Environment.NewLine;
            // EndRequest comes after IsMatch, so IsMatch does not yet see cookies that
            // end-of-request handlers set. Flush then sends the headers to VisitRequest.
            _events.RaiseEndRequest();
            context.Response.Flush();
            HttpContext.Current = null;
            // Only these two headers are echoed, in the order the response sent them.
            foreach (var header in request.ResponseHeaders.Where(h => h.Key == "Set-Cookie" || h.Key == "Cache-Control"))
            {
                output += header.Key + ": " + header.Value + Environment.NewLine;
                if (header.Key == "Set-Cookie")
                {
                    // Keeps only the name and value before the first ';', dropping attributes such
                    // as path. For example, "__EPiDownloadCriterion=/docs/a.pdf,; path=/;" stores
                    // the value "/docs/a.pdf," under "__EPiDownloadCriterion".
                    var setCookie = header.Value.Split(';')[0].Split(new[] { '=' }, 2);
                    _cookies[setCookie[0]] = setCookie[1];
                }
            }
            return output;
        }
    }

    /// <summary>A request as the web server hands it to ASP.NET, with the response headers it is sent back.</summary>
    public class VisitRequest : SimpleWorkerRequest
    {
        private readonly string _userAgent, _address, _cookies;

        public VisitRequest(Uri url, string userAgent, string address, string cookies)
            : base(url.AbsolutePath.TrimStart('/'), url.Query.TrimStart('?'), new StringWriter())
        {
            _userAgent = userAgent;
            _address = address;
            _cookies = cookies;
        }

        /// <summary>
        /// A list rather than a dictionary, so that several Set-Cookie headers of one response are
        /// all kept.
        /// </summary>
        public List<KeyValuePair<string, string>> ResponseHeaders { get; } = new List<KeyValuePair<string, string>>();

        public override string GetKnownRequestHeader(int index)
        {
            // Only the User-Agent and Cookie request headers come from the visit line; every other
            // known header is left to the base class.
            return index == HeaderUserAgent ? _userAgent : index == HeaderCookie ? _cookies : base.GetKnownRequestHeader(index);
        }

        public override string GetRemoteAddress() => _address ?? base.GetRemoteAddress();

        /// <summary>
        /// Known headers arrive as indexes and are turned into their names, such as "Set-Cookie" or
        /// "Cache-Control", which is what Send filters on.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value)
        {
            ResponseHeaders.Add(new KeyValuePair<string, string>(GetKnownResponseHeaderName(index), value));
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            ResponseHeaders.Add(new KeyValuePair<string, string>(name, value));
        }
    }
}
