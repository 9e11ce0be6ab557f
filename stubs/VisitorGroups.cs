/*
 * Stand-in for the host CMS (not the real product): the visitor-group types that the pack's
 * criteria build on, and the client IP service, written from the pack's calls alone. The host
 * binds a criterion's Model, calls Subscribe with its CriterionEvents and raises them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using EPiServer.Data;

namespace EPiServer.Personalization.VisitorGroups
{
    public interface ICriterion
    {
        bool IsMatch(IPrincipal principal, HttpContextBase httpContext);
        void Subscribe(ICriterionEvents criterionEvents);
        void Unsubscribe(ICriterionEvents criterionEvents);
    }

    public abstract class CriterionBase<TModel> : ICriterion where TModel : class, ICriterionModel, new()
    {
        public TModel Model { get; set; }
        public abstract bool IsMatch(IPrincipal principal, HttpContextBase httpContext);
        public virtual void Subscribe(ICriterionEvents criterionEvents) { }
        public virtual void Unsubscribe(ICriterionEvents criterionEvents) { }
    }

    public interface ICriterionModel
    {
        ICriterionModel Copy();
    }

    public abstract class CriterionModelBase : ICriterionModel
    {
        public virtual Identity Id { get; set; }
        public abstract ICriterionModel Copy();
        protected ICriterionModel ShallowCopy() => (ICriterionModel)MemberwiseClone();
    }

    public class CriterionEventArgs : EventArgs { }

    public interface ICriterionEvents
    {
        event EventHandler<CriterionEventArgs> StartSession;
        event EventHandler<CriterionEventArgs> EndRequest;
    }

    /// <summary>The host's side of the events: it raises them for the current request.</summary>
    public class CriterionEvents : ICriterionEvents
    {
        public event EventHandler<CriterionEventArgs> StartSession;
        public event EventHandler<CriterionEventArgs> EndRequest;
        public void RaiseStartSession() => StartSession?.Invoke(this, new CriterionEventArgs());
        public void RaiseEndRequest() => EndRequest?.Invoke(this, new CriterionEventArgs());
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class VisitorGroupCriterionAttribute : Attribute
    {
        public string Category { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string LanguagePath { get; set; }
        public string ScriptUrl { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DojoWidgetAttribute : Attribute
    {
        public Type SelectionFactoryType { get; set; }
        public string AdditionalOptions { get; set; }
        public string WidgetType { get; set; }
        public string LabelTranslationKey { get; set; }
    }

    public interface ISelectionFactory
    {
        IEnumerable<SelectListItem> GetSelectListItems(Type property);
    }

    public enum MatchStringType
    {
        Equal,
        StartsWith,
        EndsWith,
        Contains
    }

    public static class StringMatchHelper
    {
        /// <summary>Compares without regard to case; a missing actual value never matches.</summary>
        public static bool IsMatch(string actual, string required, MatchStringType matchType)
        {
            if (actual == null || required == null)
            {
                return false;
            }
            switch (matchType)
            {
                case MatchStringType.StartsWith:
                    return actual.StartsWith(required, StringComparison.OrdinalIgnoreCase);
                case MatchStringType.EndsWith:
                    return actual.EndsWith(required, StringComparison.OrdinalIgnoreCase);
                case MatchStringType.Contains:
                    return actual.IndexOf(required, StringComparison.OrdinalIgnoreCase) >= 0;
                default:
                    return string.Equals(actual, required, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}

namespace EPiServer.Personalization.VisitorGroups.Criteria
{
    public interface ICurrentTimeProvider
    {
        DateTime GetNow(HttpRequestBase request);
    }
}

namespace EPiServer.Personalization
{
    public interface IClientIPAddressResolver
    {
        IPAddress ResolveAddress(HttpContextBase httpContext);
    }

    /// <summary>Parses the request's client address; null when there is none.</summary>
    public class ClientIPAddressResolver : IClientIPAddressResolver
    {
        public IPAddress ResolveAddress(HttpContextBase httpContext)
        {
            IPAddress address;
            return IPAddress.TryParse(httpContext.Request.UserHostAddress, out address) ? address : null;
        }
    }
}

namespace EPiServer.Web.Mvc.VisitorGroups
{
    using EPiServer.Personalization.VisitorGroups;

    /// <summary>One item per value of the property's enum, shown and stored by name.</summary>
    public class EnumSelectionFactory : ISelectionFactory
    {
        public IEnumerable<SelectListItem> GetSelectListItems(Type property)
        {
            return Enum.GetNames(property).Select(name => new SelectListItem { Text = name, Value = name });
        }
    }
}
