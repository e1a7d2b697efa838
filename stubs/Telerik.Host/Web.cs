// Stand-in for the CMS host's web libraries (namespaces Telerik.Web and Telerik.Cms.Web): URL services,
// the URL rewriter base and the parser of dynamic links, kept plain.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using Telerik.Cms.Engine;

namespace Telerik.Web
{
    public class ExternalEventArgs : EventArgs { }

    public interface IUrlService
    {
        string ResolveLanguageUrl(string url);
        string ResolveLanguageUrl(string url, CultureInfo culture);
        string UnresolveLanguageUrl(string path);
        string UnresolveLanguageUrl(string path, out string languageCode);
        bool SetCurrentCulture(HttpContext context, bool rewritePath);
        Telerik.Cms.Web.ICmsUrlContext GetUrlContext(Guid pageId);
        bool TryResolveDynamicLinks(ref string text);
        void SubscribeExternalEvent(string eventKey, EventHandler<ExternalEventArgs> eventHandler);
        void UnsubscribeExternalEvent(string eventKey, EventHandler<ExternalEventArgs> eventHandler);
    }

    /// <summary>The URL services registered by name.</summary>
    public static class UrlServices
    {
        private static readonly Dictionary<string, IUrlService> services = new Dictionary<string, IUrlService>();

        public static void RegisterService(string name, IUrlService service)
        {
            lock (services) services[name] = service;
        }

        /// <summary>The service registered under the name, or null.</summary>
        public static IUrlService GetService(string name)
        {
            IUrlService service;
            lock (services) services.TryGetValue(name, out service);
            return service;
        }
    }

    /// <summary>Gives content items their URLs.</summary>
    public abstract class UrlRewriterService
    {
        public abstract string GetItemUrl(IContent item, bool resolveAsAbsoluteUrl);
    }
}

namespace Telerik.Cms.Web
{
    public interface ICmsUrlContext { }

    public delegate string GetItemUrl(string providerName, Guid itemId);

    /// <summary>
    /// Dynamic links in text point at a content item as "[providerName]guid", the form
    /// ContentUrlService.ResolveLanguageUrl reads; the guid is written with hyphens (format "D").
    /// </summary>
    public static class LinkParser
    {
        private static readonly Regex link = new Regex(@"\[([^\[\]\s""'<>]+)\]([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})");

        public static bool ContainsDynamicLinks(string text)
        {
            return text != null && link.IsMatch(text);
        }

        /// <summary>Replaces each link the resolver gives a URL for; the others stay as they are.</summary>
        public static string ResolveLinks(string text, GetItemUrl resolver)
        {
            if (text == null)
                return null;
            return link.Replace(text, m => resolver(m.Groups[1].Value, new Guid(m.Groups[2].Value)) ?? m.Value);
        }
    }
}
