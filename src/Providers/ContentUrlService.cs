/*
 * Turns content links of the form "[provider]id" into absolute application URLs and resolves
 * dynamic links in text. Both use static lookups on ContentManager, and resolving a single link
 * reads the current HTTP request.
 */
using System;
using Telerik.Web;
using Telerik.Cms.Engine;
using System.Web;
using System.Web.Caching;
using Telerik.Cms.Web;
using System.Globalization;

namespace Telerik.Cms.Engine.Data.Providers
{
    /// <summary>
    /// Provides URL service functionality at the level of the Cms Engine.
    /// </summary>
    public class ContentUrlService : IUrlService
    {
        public string ResolveLanguageUrl(string url)
        {
            if (url.StartsWith("["))
            {
                // A "[" with no "]", or an ID that is not a GUID, is not such a link.
                int closeBracai = url.IndexOf("]");
                if (closeBracai < 0)
                    return url.ToString();
                // For "[News]" followed by a GUID, provider is "News" and id is everything after
                // the closing bracket.
                string provider = url.Substring(1, closeBracai - 1);
                string id = url.Substring(closeBracai + 1);
                Guid cntId;
                // The provider name must be a key in ContentManager.Providers; an unknown name
                // leaves the URL as given.
                if (Guid.TryParse(id, out cntId) && ContentManager.Providers.ContainsKey(provider))
                {
                    ContentProviderBase prov = ContentManager.Providers[provider];
                    IContent cnt = prov.GetContent(cntId);

                    if (cnt != null)
                    {
                        // The content's UrlWithExtension is made absolute against the current
                        // request's application path, so this branch needs HttpContext.Current.
                        return System.Web.VirtualPathUtility.ToAbsolute(cnt.UrlWithExtension, System.Web.HttpContext.Current.Request.ApplicationPath);
                    }
                }
                // A well-formed link whose content the provider cannot find is also returned
                // unchanged.
                return url.ToString();
            }

            return url.ToString();
        }

        public string ResolveLanguageUrl(string url, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public string UnresolveLanguageUrl(string path)
        {
            throw new NotImplementedException();
        }

        public string UnresolveLanguageUrl(string path, out string languageCode)
        {
            throw new NotImplementedException();
        }

        public bool SetCurrentCulture(HttpContext context, bool rewritePath)
        {
            throw new NotImplementedException();
        }

        public Telerik.Cms.Web.ICmsUrlContext GetUrlContext(Guid pageId)
        {
            throw new NotImplementedException();
        }
        #region IUrlService Members

        public bool TryResolveDynamicLinks(ref string text)
        {
            // Every link found in the text is rewritten through ContentManager.ResolveItemUrl, and
            // the method returns true whatever the parser does.
            text = Telerik.Cms.Web.LinkParser.ResolveLinks(text, new GetItemUrl(ContentManager.ResolveItemUrl));
            return true;
        }

        public void SubscribeExternalEvent(string eventKey, EventHandler<ExternalEventArgs> eventHandler)
        {
            throw new NotImplementedException();
        }

        public void UnsubscribeExternalEvent(string eventKey, EventHandler<ExternalEventArgs> eventHandler)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
