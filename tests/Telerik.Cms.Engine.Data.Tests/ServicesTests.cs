// Jobs 14 and 15: the content URL service, and listing and comments through the SQL Server 2000 and Oracle providers.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Telerik.Cms.Engine.Data.Providers;
using Telerik.Web;
using Xunit;

namespace Telerik.Cms.Engine.Data.Tests
{
    /// <summary>
    /// Each provider gets its own "svc" application. The theories repeat one scenario over the SQL
    /// Server 2000 and Oracle connection strings.
    /// </summary>
    public class ServicesTests
    {
        // The host's part, over the named connection string, in an application of its own.
        static DefaultProvider Start(string name, string connectionName)
        {
            var provider = TestDatabase.StartProvider(name, "svc" + Guid.NewGuid().ToString("N").Substring(0, 8), connectionName);
            provider.MetaKeys["Title"] = new MetaInfo("Title", MetaValueTypes.ShortText);
            provider.MetaKeys["Summary"] = new MetaInfo("Summary", MetaValueTypes.Text);
            provider.DefaultMetaField = "Title";
            return provider;
        }

        /// <summary>
        /// A null url leaves the item without a URL.
        /// </summary>
        static IContent Add(DefaultProvider provider, string title, string summary, Guid parent, string url = null)
        {
            IContent item = provider.CreateContent("text/html");
            item.ParentID = parent;
            item.Url = url;
            item.SetMetaData("Title", title);
            item.SetMetaData("Summary", summary);
            provider.SaveContent(item, true);
            // The pause keeps the newest-first order stable: in the theory below, alpha, gamma,
            // beta.
            Thread.Sleep(10);
            return item;
        }

        static string Titles(IList list) { return string.Join(",", list.Cast<IContent>().Select(i => (string)i.GetMetaData("Title"))); }
        static string Authors(IList list) { return string.Join(",", list.Cast<IComment>().Select(i => i.Author)); }

        // Under Mono a request context swaps in the web configuration for good, so the request runs in an app domain of its own.
        [Fact]
        public void Content_links_resolve_to_the_application_path_and_anything_else_comes_back_unchanged()
        {
            // The new domain reuses this domain's setup information. Unloading it in finally
            // discards whatever the request context changed.
            AppDomain domain = AppDomain.CreateDomain("request", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // ResolveInRequest runs inside the domain. Its results come back as string arrays
                // stored in the domain's data.
                domain.DoCallBack(ResolveInRequest);
                var links = (string[])domain.GetData("links");
                // Only the first link resolves: the item's URL News/Hello under the application
                // path /site gives /site/News/Hello. The other three links are expected back
                // exactly as given.
                Assert.Equal(new[] { "/site/News/Hello", links[1], links[2], links[3] }, (string[])domain.GetData("urls"));
            }
            finally { AppDomain.Unload(domain); }
        }

        // In a request of the application "/site": a link to a stored item, other text, a link of an unknown provider, one to missing content.
        static void ResolveInRequest()
        {
            // The item is saved and its provider started inside this domain, because nothing
            // created in the test's own domain is shared here.
            IContent item = Add(Start("ServicesContent", TestDatabase.ConnectionName), "Hello", "", Guid.Empty, "News/Hello");
            IUrlService service = UrlServices.GetService("ContentService");
            // This request gives the service the application path "/site" that appears in the
            // resolved URL.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/site", Path.GetTempPath(), "default.aspx", "", new StringWriter()));
            string[] links = { "[ServicesContent]" + item.ID, "News/Hello", "[NoSuchProvider]" + item.ID, "[ServicesContent]" + Guid.NewGuid() };
            AppDomain.CurrentDomain.SetData("links", links);
            AppDomain.CurrentDomain.SetData("urls", links.Select(service.ResolveLanguageUrl).ToArray());
        }

        [Fact]
        public void Dynamic_links_in_a_text_resolve_to_the_content_urls()
        {
            IContent item = Add(Start("ServicesContent", TestDatabase.ConnectionName), "Hello", "", Guid.Empty, "News/Hello");
            Guid missing = Guid.NewGuid();
            string text = "<a href=\"[ServicesContent]" + item.ID + "\">x</a> <a href=\"[ServicesContent]" + missing + "\">y</a>";

            // No request context is set here. The known link is rewritten to the
            // application-relative "~/News/Hello", and the link with an unknown ID is left as it
            // is.
            Assert.True(UrlServices.GetService("ContentService").TryResolveDynamicLinks(ref text));
            Assert.Equal("<a href=\"~/News/Hello\">x</a> <a href=\"[ServicesContent]" + missing + "\">y</a>", text);
        }

        // The listing (several parents newest first, a meta filter with a sort by a ShortText key, a sort by a Text key)
        // and the comments (filtered, paged) run through the provider's own statement builder.
        [Theory]
        [InlineData("CmsDatabase2000")]
        [InlineData("CmsDatabaseOracle")]
        public void Listing_and_comments_run_through_the_provider_named_by_the_connection_string(string connectionName)
        {
            var provider = Start("ServicesGC", connectionName);
            Guid parentA = Guid.NewGuid(), parentB = Guid.NewGuid();
            // The save order is beta, gamma, alpha, so alpha is newest. Beta and alpha share
            // parentA.
            IContent b = Add(provider, "beta", "a b", parentA), c = Add(provider, "gamma", "c", parentB), a = Add(provider, "alpha", "z", parentA);
            // Delta's title holds apostrophes and a comma, and its random parent keeps it out of
            // both parent lists.
            Add(provider, "'delta, d'", "d", Guid.NewGuid());
            var notDelta = new MetaSearchInfo(MetaValueTypes.ShortText, "Title", "'delta, d'", SearchCondition.NotEqual);
            var repeated = new[] { "gamma", "'delta, d'" }.Select(t => new MetaSearchInfo(MetaValueTypes.ShortText, "Title", t, SearchCondition.Equal)).ToArray();

            Assert.Equal("alpha,gamma,beta", Titles(provider.GetContent(0, 0, "", null, null, new[] { parentA, parentB })));
            Assert.Equal(3, provider.ContentCount(null, new[] { parentA, parentB }));
            // Delta is excluded, and the remaining items sort by title descending.
            Assert.Equal("gamma,beta,alpha", Titles(provider.GetContent(0, 0, "Title DESC", null, null, null, notDelta)));
            // Summary is a Text key: "a b" (beta), "c" (gamma), "z" (alpha).
            Assert.Equal("beta,gamma,alpha", Titles(provider.GetContent(0, 0, "Summary ASC", null, null, new[] { parentA, parentB })));
            // The two Equal filters act as a list of allowed titles. The comma and apostrophes
            // inside "'delta, d'" do not split it.
            Assert.Equal("gamma,'delta, d'", Titles(provider.GetContent(0, 0, "Title DESC", null, null, null, repeated)));
            Assert.Equal("'delta, d'", Titles(provider.GetContent(0, 0, "", null, null, null, new MetaSearchInfo(MetaValueTypes.ShortText, "Title", "'delta", SearchCondition.Like))));

            // Bob and ann comment on alpha, al on beta and cal on gamma.
            foreach (var pair in new[] { Tuple.Create("bob", a), Tuple.Create("ann", a), Tuple.Create("al", b), Tuple.Create("cal", c) })
            {
                IComment comment = provider.CreateComment(pair.Item2);
                comment.Author = pair.Item1;
                comment.Text = "hi";
                provider.SaveComment(comment);
            }
            // Authors containing "a" are ann, al and cal. GroupID keeps comments whose item is
            // under parentA, which drops cal (gamma is under parentB), leaving ann and al.
            Assert.Equal("ann,al", Authors(provider.GetComments("Author DESC", 0, 0, "Author:a;GroupID:" + parentA)));
            Assert.Equal("al", Authors(provider.GetComments("Author DESC", 1, 1, "Author:a;GroupID:" + parentA)));
            // With no filter all four comments sort as cal, bob, ann, al; skipping 1 and taking 2
            // gives bob, ann.
            Assert.Equal("bob,ann", Authors(provider.GetComments("Author DESC", 1, 2)));
        }

        // Any filters on one key with a sort on another: the sort key's condition holds outside the OR group.
        [Theory]
        [InlineData("CmsDatabase2000")]
        [InlineData("CmsDatabaseOracle")]
        public void Any_filters_with_a_sort_on_another_key_list_each_item_once(string connectionName)
        {
            var provider = Start("ServicesAny", connectionName);
            provider.MetaKeys["Year"] = new MetaInfo("Year", MetaValueTypes.Integer);
            foreach (var pair in new[] { Tuple.Create("Apple pie", 2004), Tuple.Create("Bean cake", 2001), Tuple.Create("Corn bread", 2003), Tuple.Create("Duck pie", 2002) })
            {
                IContent item = provider.CreateContent("text/html");
                item.SetMetaData("Title", pair.Item1);
                item.SetMetaData("Year", pair.Item2);
                provider.SaveContent(item, true);
            }
            // "pie" or "cake" matches Apple pie, Bean cake and Duck pie. Year ASC orders them
            // 2001, 2002, 2004, with no item repeated.
            var any = new[] { "pie", "cake" }.Select(t => new MetaSearchInfo(MetaValueTypes.ShortText, "Title", t, SearchCondition.Like) { JoinType = JoinType.Any }).ToArray();

            Assert.Equal("Bean cake,Duck pie,Apple pie", Titles(provider.GetContent(0, 0, "Year ASC", null, null, null, any)));
        }
    }
}
