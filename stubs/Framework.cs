/*
 * Stand-in for the host CMS (not the real product): initialization modules and their engine,
 * localization, service location, logging and two data types, written from the pack's calls alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EPiServer.Framework.Initialization;
using EPiServer.Logging;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies)
        {
            Dependencies = dependencies;
        }

        public Type[] Dependencies { get; }
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
    }

    public interface IInitializableHttpModule : IInitializableModule
    {
        void InitializeHttpEvents(System.Web.HttpApplication application);
    }
}

namespace EPiServer.Framework.Initialization
{
    /// <summary>The host's first module.</summary>
    [InitializableModule]
    public class FrameworkInitialization : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            LogManager.GetLogger().Information("Initialize framework");
        }

        public void Uninitialize(InitializationEngine context) { }
    }

    /// <summary>
    /// Finds the [InitializableModule] classes of the given assemblies and orders each after the
    /// modules it names in ModuleDependency, taking those in even when they lie elsewhere.
    /// </summary>
    public class InitializationEngine
    {
        private readonly List<IInitializableModule> _modules = new List<IInitializableModule>();

        public InitializationEngine(params Assembly[] assemblies)
        {
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(InitializableModuleAttribute), false)))
            {
                Add(type);
            }
        }

        private void Add(Type type)
        {
            if (_modules.Any(module => module.GetType() == type))
            {
                return;
            }
            foreach (var dependency in type.GetCustomAttributes<ModuleDependencyAttribute>().SelectMany(a => a.Dependencies))
            {
                Add(dependency);
            }
            _modules.Add((IInitializableModule)Activator.CreateInstance(type, true));
        }

        public void Initialize()
        {
            foreach (var module in _modules)
            {
                module.Initialize(this);
            }
        }
    }
}

namespace EPiServer.Framework.Localization
{
    /// <summary>Reads texts from a language file: languages/language/path/to/text.</summary>
    public class LocalizationService
    {
        private readonly XElement _language;

        public LocalizationService(string languageFile)
        {
            _language = XDocument.Load(languageFile).Root.Element("language");
        }

        public static LocalizationService Current { get; set; }

        /// <summary>The text at that path, or null when the file has none.</summary>
        public string GetString(string resourceKey)
        {
            return resourceKey.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Aggregate(_language, (element, name) => element?.Element(name))?.Value;
        }
    }
}

namespace EPiServer.ServiceLocation
{
    /// <summary>Hands out the service registered for a type.</summary>
    public class ServiceLocator
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static ServiceLocator Current { get; } = new ServiceLocator();

        public void Register<T>(T service) => _services[typeof(T)] = service;

        public T GetInstance<T>() => (T)_services[typeof(T)];
    }

    public struct Injected<T>
    {
        public T Service => ServiceLocator.Current.GetInstance<T>();
    }
}

namespace EPiServer.Logging
{
    public interface ILogger
    {
        void Debug(string format, params object[] args);
        void Information(string format, params object[] args);
    }

    /// <summary>Loggers write each line, with its level, to standard error.</summary>
    public static class LogManager
    {
        public static ILogger GetLogger() => new ErrorWriterLogger();

        private class ErrorWriterLogger : ILogger
        {
            public void Debug(string format, params object[] args) => Write("DEBUG", format, args);
            public void Information(string format, params object[] args) => Write("INFO", format, args);
            private static void Write(string level, string format, object[] args) => Console.Error.WriteLine(level + " " + string.Format(format, args));
        }
    }
}

namespace EPiServer.Data
{
    public class Identity { }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute { }
}
