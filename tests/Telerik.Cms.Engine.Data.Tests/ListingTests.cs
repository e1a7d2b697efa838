// Jobs 4, 5 and 15: listing content (plain, sorted by a meta key, filtered by meta-data), counting it and
// the publishing check, through DefaultProvider over GCSql2005Provider and a plain SqlServer2005Provider.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telerik.Cms.Engine.Data.Providers;
using Xunit;

namespace Telerik.Cms.Engine.Data.Tests
{
    /// <summary>
    /// Each test starts a provider over a fresh application, so rows left by other tests in the
    /// same database stay out of its listings and counts. Expected values are titles joined by
    /// commas, in the order the provider returned them.
    /// </summary>
    public class ListingTests
    {
        /// <summary>
        /// These parents are shared by every test, but each test has its own application, so they
        /// only need to differ within one test. ParentC gets no item from AddThree.
        /// </summary>
        static readonly Guid ParentA = Guid.NewGuid(), ParentB = Guid.NewGuid(), ParentC = Guid.NewGuid();

        // A provider over its own application, with the keys the items carry; plain = the non-GC mapper provider.
        static DefaultProvider Start(bool plain = false)
        {
            // The name is "list" plus the first 8 hex digits of a new GUID (for example
            // "list3f2a9c01"), so each call gets a new application in practice.
            string application = "list" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // When plain is set, a different configuration name and the "CmsDatabasePlain"
            // connection string are used. Otherwise the two-argument overload is used.
            DefaultProvider provider = plain ? TestDatabase.StartProvider("ListingPlain", application, "CmsDatabasePlain")
                : TestDatabase.StartProvider("ListingContent", application);
            // Keys must be registered here before a listing can sort or filter by them. A later
            // test shows that a sort on an unregistered name is dropped.
            provider.MetaKeys["Title"] = new MetaInfo("Title", MetaValueTypes.ShortText);
            provider.MetaKeys["Year"] = new MetaInfo("Year", MetaValueTypes.Integer);
            // Publication_Date is only used by the last-published check; AddThree never sets it.
            provider.MetaKeys["Publication_Date"] = new MetaInfo("Publication_Date", MetaValueTypes.DateTime);
            return provider;
        }

        // Items a (1990), b (2000), c (2010), saved in that order: a, b under ParentA, c under ParentB; b is a draft.
        static IContent[] AddThree(DefaultProvider provider)
        {
            // The array follows save order: items[0] is alpha, items[1] is beta and items[2] is
            // gamma. The tests tag items by these indexes.
            return new[]
            {
                Add(provider, "alpha", 1990, ContentStatus.Published, ParentA, "x"),
                Add(provider, "beta", 2000, ContentStatus.Draft, ParentA, "y"),
                Add(provider, "gamma", 2010, ContentStatus.Published, ParentB, null),
            };
        }

        static IContent Add(DefaultProvider provider, string title, int year, ContentStatus status, Guid parent, string itemInfo)
        {
            IContent item = provider.CreateContent("text/html");
            item.Status = status;
            item.ParentID = parent;
            item.ItemInfo = itemInfo;
            item.Content = title;
            item.SetMetaData("Title", title);
            item.SetMetaData("Year", year);
            provider.SaveContent(item, true);
            // The 10 ms pause spaces out successive saves, so the newest-first order the tests
            // expect (gamma, beta, alpha) is stable.
            Thread.Sleep(10);
            return item;
        }

        /// <summary>
        /// Reads each item's Title meta value. An empty list gives "".
        /// </summary>
        static string Titles(IList list)
        {
            return string.Join(",", list.Cast<IContent>().Select(c => (string)c.GetMetaData("Title")));
        }

        static MetaSearchInfo Filter(string key, object value, SearchCondition condition = SearchCondition.Equal, JoinType join = JoinType.And)
        {
            // Only Title is sent as ShortText; any other key is sent as Integer, so this helper
            // fits Title and Year only.
            return new MetaSearchInfo(key == "Title" ? MetaValueTypes.ShortText : MetaValueTypes.Integer, key, value, condition) { JoinType = join };
        }

        [Fact]
        public void Plain_listing_is_newest_first_paged_and_limited_by_status_parent_and_tag()
        {
            var provider = Start();
            var items = AddThree(provider);
            provider.TagContent(items[0].ID, new List<string> { "red" });
            provider.TagContent(items[2].ID, new List<string> { "red" });

            // Paging (0, 0) returns everything. In (1, 1) the first number skips and the second
            // takes: from gamma, beta, alpha, skipping one and taking one gives beta.
            Assert.Equal("gamma,beta,alpha", Titles(provider.GetContent(0, 0, "", null, null, null)));
            Assert.Equal("beta", Titles(provider.GetContent(1, 1, "", null, null, null)));
            // The Published status drops beta, the draft.
            Assert.Equal("gamma,alpha", Titles(provider.GetContent(0, 0, "", null, ContentStatus.Published, null)));
            Assert.Equal("beta,alpha", Titles(provider.GetContent(0, 0, "", null, null, new[] { ParentA })));
            // "red" is on alpha and gamma. An unknown tag gives an empty list, not an error.
            Assert.Equal("gamma,alpha", Titles(provider.GetContent(0, 0, "", "red", null, null)));
            Assert.Equal("", Titles(provider.GetContent(0, 0, "", "blue", null, null)));
        }

        [Fact]
        public void Item_info_is_compared_under_each_condition()
        {
            var provider = Start();
            AddThree(provider);
            // This overload compares the item-info string under the given condition. In AddThree,
            // alpha holds "x", beta holds "y" and gamma holds null.
            Func<SearchCondition, string, string> list = (condition, value) => Titles(provider.GetContent(0, 0, "", null, null, value, condition, null));

            Assert.Equal("alpha", Titles(provider.GetContent(0, 0, "", null, null, "x", null)));
            // NotEqual "x" returns only beta, so gamma's null item info matches none of the
            // comparison conditions, only IsNull.
            Assert.Equal("beta", list(SearchCondition.NotEqual, "x"));
            // The comparisons are on strings: "y" > "x" keeps beta. LessThan "y" keeps alpha, and
            // LessThanOrEqual "y" keeps both.
            Assert.Equal("beta", list(SearchCondition.GreaterThan, "x"));
            Assert.Equal("beta,alpha", list(SearchCondition.GreaterThanOrEqual, "x"));
            Assert.Equal("alpha", list(SearchCondition.LessThan, "y"));
            Assert.Equal("beta,alpha", list(SearchCondition.LessThanOrEqual, "y"));
            // The item-info Like is given its % wildcards by the caller.
            Assert.Equal("alpha", list(SearchCondition.Like, "%x%"));
            // IsNull and IsNotNull are passed a null value, which they do not use.
            Assert.Equal("gamma", list(SearchCondition.IsNull, null));
            Assert.Equal("beta,alpha", list(SearchCondition.IsNotNull, null));
        }

        [Fact]
        public void Several_parents_are_listed_with_an_IN_list_and_refused_by_a_provider_without_IN_fields()
        {
            var provider = Start();
            AddThree(provider);
            // The empty ParentC adds nothing, so all three items come back.
            Assert.Equal("gamma,beta,alpha", Titles(provider.GetContent(0, 0, "", null, null, new[] { ParentA, ParentB, ParentC })));
            // Excluding Year 2000 leaves gamma (2010) and alpha (1990), sorted descending. The
            // order of the parents in the array does not matter.
            Assert.Equal("gamma,alpha", Titles(provider.GetContent(0, 0, "Year DESC", null, null, new[] { ParentB, ParentA }, Filter("Year", 2000, SearchCondition.NotEqual))));
            // The count uses the same parents and filter as the listing above and agrees with it.
            Assert.Equal(2, provider.ContentCount(null, new[] { ParentB, ParentA }, Filter("Year", 2000, SearchCondition.NotEqual)));

            var plain = Start(plain: true);
            // The plain provider refuses a list of more than one parent with
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => plain.GetContent(0, 0, "", null, null, new[] { ParentA, ParentB }));
        }

        [Fact]
        public void Listing_sorts_by_a_registered_meta_key_and_drops_any_other_sort()
        {
            var provider = Start();
            AddThree(provider);
            Add(provider, "delta", 1980, ContentStatus.Published, ParentB, null);

            // Traced: delta 1980, alpha 1990, beta 2000, gamma 2010.
            Assert.Equal("delta,alpha,beta,gamma", Titles(provider.GetContent(0, 0, "Year ASC", null, null, null)));
            // Year DESC gives gamma, beta, alpha, delta; skipping 1 and taking 2 leaves beta,
            // alpha.
            Assert.Equal("beta,alpha", Titles(provider.GetContent(1, 2, "Year DESC", null, null, null)));
            // Year >= 2000 keeps beta and gamma. Title DESC puts gamma before beta.
            Assert.Equal("gamma,beta", Titles(provider.GetContent(0, 0, "Title DESC", null, null, null, Filter("Year", 2000, SearchCondition.GreaterThanOrEqual))));
            // DateCreated is not a registered key, so the sort is dropped and the default
            // newest-first order gives delta, gamma, beta, alpha.
            Assert.Equal("delta,gamma,beta,alpha", Titles(provider.GetContent(0, 0, "DateCreated ASC", null, null, null)));
        }

        [Fact]
        public void Each_filter_condition_lists_what_the_count_counts()
        {
            var provider = Start();
            AddThree(provider);
            var cases = new Dictionary<MetaSearchInfo, string>
            {
                { Filter("Year", 2000), "beta" },
                { Filter("Year", 2000, SearchCondition.NotEqual), "alpha,gamma" },
                { Filter("Year", 1995, SearchCondition.GreaterThan), "beta,gamma" },
                { Filter("Year", 2010, SearchCondition.GreaterThanOrEqual), "gamma" },
                { Filter("Year", 2010, SearchCondition.LessThan), "alpha,beta" },
                { Filter("Year", 1990, SearchCondition.LessThanOrEqual), "alpha" },
                { Filter("Title", "mm", SearchCondition.Like), "gamma" },
            };
            foreach (var filter in cases)
            {
                // The meta-data Like is given "mm" with no wildcards, yet it matches inside
                // "gamma".
                Assert.Equal(filter.Value, Titles(provider.GetContent(0, 0, "Year ASC", null, null, null, filter.Key)));
                // Every case matches at least one item, so Split never counts an empty string as
                // one title.
                Assert.Equal(filter.Value.Split(',').Length, provider.ContentCount(null, null, filter.Key));
            }
        }

        [Fact]
        public void Filters_combine_keys_merge_a_repeated_key_into_a_list_and_join_any()
        {
            var provider = Start();
            var items = AddThree(provider);
            provider.TagContent(items[1].ID, new List<string> { "red" });
            provider.TagContent(items[2].ID, new List<string> { "red" });
            Guid red = provider.GetTag("red").ID;
            // Year > 1995 keeps beta and gamma, and the Title condition removes gamma, leaving
            // beta.
            var twoKeys = new[] { Filter("Year", 1995, SearchCondition.GreaterThan), Filter("Title", "gamma", SearchCondition.NotEqual) };
            // Three Equal filters on one key act as a list of allowed values. "it's" contains an
            // apostrophe and matches nothing, so alpha and gamma remain.
            var repeated = new[] { Filter("Title", "alpha"), Filter("Title", "it's"), Filter("Title", "gamma") };
            // With JoinType.Any either condition is enough: "lph" finds alpha and "eta" finds
            // beta.
            var any = new[] { Filter("Title", "lph", SearchCondition.Like, JoinType.Any), Filter("Title", "eta", SearchCondition.Like, JoinType.Any) };

            Assert.Equal("beta", Titles(provider.GetContent(0, 0, "Year ASC", null, null, null, twoKeys)));
            Assert.Equal(1, provider.ContentCount(null, null, twoKeys));
            Assert.Equal("alpha,gamma", Titles(provider.GetContent(0, 0, "Year ASC", null, null, null, repeated)));
            Assert.Equal(2, provider.ContentCount(null, null, repeated));
            Assert.Equal("alpha,beta", Titles(provider.GetContent(0, 0, "Year ASC", null, null, null, any)));
            Assert.Equal(2, provider.ContentCount(null, null, any));
            // "red" here is on beta and gamma, and both pass Year > 1985. In Year ASC order,
            // skipping 1 and taking 1 gives gamma.
            Assert.Equal("gamma", Titles(provider.GetContent(1, 1, "Year ASC", "red", null, null, Filter("Year", 1985, SearchCondition.GreaterThan))));
            // Beta is the only item that is a draft under ParentA, tagged red and passing twoKeys.
            Assert.Equal(1, provider.ContentCount(ContentStatus.Draft, new[] { ParentA }, red, twoKeys));
            // Gamma fails the Title condition and beta is a draft, so nothing is counted.
            Assert.Equal(0, provider.ContentCount(ContentStatus.Published, null, red, twoKeys));

            Add(provider, "'Tis salt, pepper", 2020, ContentStatus.Published, ParentC, null);
            var quoted = new[] { Filter("Title", "alpha"), Filter("Title", "'Tis salt, pepper") };
            // A listed value containing both a comma and an apostrophe still matches whole.
            // Results are sorted 1990, then 2020.
            Assert.Equal("alpha,'Tis salt, pepper", Titles(provider.GetContent(0, 0, "Year ASC", null, null, null, quoted)));
            Assert.Equal("'Tis salt, pepper", Titles(provider.GetContent(0, 0, "Year ASC", null, null, null, Filter("Title", "'Tis", SearchCondition.Like))));
        }

        [Fact]
        public void The_invariant_culture_marker_lists_every_language()
        {
            var provider = Start();
            AddThree(provider);
            // The UI culture belongs to the thread, so it is restored in finally to keep it from
            // reaching other code on this thread.
            var saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
                Add(provider, "delta", 1980, ContentStatus.Published, ParentB, null);
                // Under de-DE the plain listing returns only delta, the one item saved in that
                // culture.
                Assert.Equal(1, provider.GetContent(0, 0, "", null, null, null).Count);
                // The Title value "InVariantCulture" is not compared as a title. It lifts the
                // language limit, so all four items come back.
                Assert.Equal(4, provider.GetContent(0, 0, "", null, null, null, Filter("Title", "InVariantCulture")).Count);
            }
            finally { Thread.CurrentThread.CurrentUICulture = saved; }
        }

        [Fact]
        public void Counts_follow_status_parents_and_tag()
        {
            var provider = Start();
            var items = AddThree(provider);
            // "red" is on alpha and beta in this test.
            provider.TagContent(items[0].ID, new List<string> { "red" });
            provider.TagContent(items[1].ID, new List<string> { "red" });
            Guid red = provider.GetTag("red").ID;

            // With no status given, the draft is counted too.
            Assert.Equal(3, provider.ContentCount(null, null));
            Assert.Equal(2, provider.ContentCount(ContentStatus.Published, null));
            Assert.Equal(1, provider.ContentCount(null, new[] { ParentB }));
            Assert.Equal(3, provider.ContentCount(null, new[] { ParentA, ParentB }));
            Assert.Equal(2, provider.ContentCount(null, null, red));
            // Under ParentA only alpha is both published and red; beta is a draft.
            Assert.Equal(1, provider.ContentCount(ContentStatus.Published, new[] { ParentA }, red));
        }

        [Fact]
        public void Last_published_looks_for_a_publication_date_after_the_given_time()
        {
            var provider = Start();
            IContent item = provider.CreateContent("text/html");
            // The publication date is set 5 minutes back; the status is left at whatever
            // CreateContent gives.
            item.SetMetaData("Publication_Date", DateTime.Now.AddMinutes(-5));
            provider.SaveContent(item, true);

            // True when an item's publication date falls after the given time: 5 minutes ago is
            // after 10 minutes ago, but not after 1 minute ago.
            Assert.True(provider.CheckLastPublished(DateTime.Now.AddMinutes(-10)));
            Assert.False(provider.CheckLastPublished(DateTime.Now.AddMinutes(-1)));
        }

        [Fact]
        public void A_provider_without_dynamic_fields_filters_and_sorts_in_memory()
        {
            var provider = Start(plain: true);
            AddThree(provider);
            Assert.Equal("gamma,beta", Titles(provider.GetContent(0, 0, "Year DESC", null, null, null, Filter("Year", 1995, SearchCondition.GreaterThan))));
            // Paging applies after the in-memory filter and sort: Year > 1995 sorted ascending
            // gives beta, gamma, and taking 1 leaves beta.
            Assert.Equal("beta", Titles(provider.GetContent(0, 1, "Year ASC", null, null, null, Filter("Year", 1995, SearchCondition.GreaterThan))));
            // The filters are passed as extra arguments, and the provider applies both in memory.
            Assert.Equal("beta", Titles(provider.GetContent(0, 0, "Year ASC", null, null, null, Filter("Year", 1995, SearchCondition.GreaterThan), Filter("Title", "gamma", SearchCondition.NotEqual))));
        }
    }
}
