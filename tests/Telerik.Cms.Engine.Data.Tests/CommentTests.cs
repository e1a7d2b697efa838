// Job 7: comments — create, save, load, delete, the four listings (incl. the filter expression), read
// tracking and spam, through DefaultProvider over GCSql2005Provider (and a plain provider for the slow filter).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Cms.Engine.Data.Providers;
using Telerik.Cms.Engine.SpamProtector;
using Xunit;

namespace Telerik.Cms.Engine.Data.Tests
{
    /// <summary>
    /// Drives the comment handling of a DefaultProvider against the test database. Each test builds
    /// content items and comments through the helpers, then reads them back through the provider's
    /// lookup, listing, read-tracking and spam methods, or by counting rows directly. xUnit creates
    /// a new instance of the class for every test, so the field initializer starts a fresh provider
    /// under a new application name each time, and application-wide listings see only that test's
    /// comments. The helpers are used in order: Content stores the item, and Comment then creates
    /// and saves comments against it. Authors reduces each listing to a comma-joined string of
    /// authors, which the assertions compare.
    /// </summary>
    public class CommentTests
    {
        /// <summary>
        /// Because this runs once per test, assertions such as the full listing "a,b,c,d,e" can
        /// count on no other test's comments being in this application.
        /// </summary>
        readonly DefaultProvider provider = Start("CommentContent", TestDatabase.ConnectionName);

        // A provider over its own application; DefaultMetaField Title is what the Parent filter searches.
        static DefaultProvider Start(string name, string connectionName)
        {
            // The application name is "cmt" plus the first eight hex digits of a new guid, so two
            // starts never share an application and its stored rows.
            var provider = TestDatabase.StartProvider(name, "cmt" + Guid.NewGuid().ToString("N").Substring(0, 8), connectionName);
            provider.MetaKeys["Title"] = new MetaInfo("Title", MetaValueTypes.ShortText);
            provider.DefaultMetaField = "Title";
            return provider;
        }

        /// <summary>
        /// Saves an HTML item whose body and Title both carry the title. The parent defaults to
        /// Guid.Empty; giving several items the same guid puts them in one group, which the GroupID
        /// filter matches.
        /// </summary>
        static IContent Content(DefaultProvider provider, string title, Guid parent = default(Guid))
        {
            IContent content = provider.CreateContent("text/html");
            content.Content = "<p>" + title + "</p>";
            content.ParentID = parent;
            content.SetMetaData("Title", title);
            // The false argument saves without raising Executing or Executed, so these fixtures
            // stay out of any event counts.
            provider.SaveContent(content, false);
            return content;
        }

        /// <summary>
        /// Sets every field before the single SaveComment, so listings and filters see the stored
        /// values. DateCreated is only overwritten when a date is given; otherwise it keeps what
        /// CreateComment set.
        /// </summary>
        static IComment Comment(DefaultProvider provider, IContent content, string author, string text = "text", bool visible = true, string ip = "10.0.0.1", DateTime? created = null)
        {
            IComment comment = provider.CreateComment(content);
            comment.Author = author;
            comment.Text = text;
            comment.IpAddress = ip;
            comment.Visible = visible;
            if (created != null) comment.DateCreated = created.Value;
            provider.SaveComment(comment);
            return comment;
        }

        /// <summary>
        /// By default the authors are sorted alphabetically, so the string stays stable whatever
        /// order the provider returns. Passing false keeps the provider's order so a sort
        /// expression can be checked. An empty list gives "".
        /// </summary>
        static string Authors(IList comments, bool sorted = true)
        {
            var authors = comments.Cast<IComment>().Select(c => c.Author);
            return string.Join(",", sorted ? authors.OrderBy(a => a) : authors);
        }

        [Fact]
        public void A_comment_is_saved_loaded_changed_and_deleted_by_id_and_by_object()
        {
            IContent content = Content(provider, "News");
            IComment first = Comment(provider, content, "bob", "first!");
            IComment second = Comment(provider, content, "ann");

            IComment loaded = provider.GetComment(first.ID);
            Assert.Equal("first!", loaded.Text);
            Assert.Equal(content.ID, loaded.Parent.ID);
            loaded.Text = "edited";
            provider.SaveComment(loaded);
            Assert.Equal("edited", provider.GetComment(first.ID).Text);

            // Both delete overloads are covered, by id and by a loaded object, and GetComment is
            // expected to return null for a deleted id rather than throw.
            provider.DeleteComment(first.ID);
            provider.DeleteComment(provider.GetComment(second.ID));
            Assert.Null(provider.GetComment(first.ID));
            Assert.Null(provider.GetComment(second.ID));
        }

        [Fact]
        public void Comments_of_an_item_are_listed_sorted_and_only_visible_ones_when_asked()
        {
            IContent content = Content(provider, "News");
            Comment(provider, content, "bob");
            Comment(provider, content, "ann", visible: false);
            Comment(provider, content, "cid");
            Comment(provider, Content(provider, "Other"), "dan");

            // With all comments included and "Author DESC", the list is cid,bob,ann; dan belongs
            // to another item. With only visible ones and ascending order, the hidden ann drops
            // out, giving bob,cid.
            Assert.Equal("cid,bob,ann", Authors(provider.GetComments(content.ID, false, "Author DESC"), false));
            Assert.Equal("bob,cid", Authors(provider.GetComments(content.ID, true, "Author ASC"), false));
        }

        [Fact]
        public void Read_and_unread_counts_are_kept_per_user()
        {
            IContent content = Content(provider, "News");
            IComment a = Comment(provider, content, "a"), b = Comment(provider, content, "b"), c = Comment(provider, content, "c");
            int unread;

            // Marking the same comment read twice must count only once: ann's unread count below
            // is 3 - 1 = 2, not 1.
            provider.MarkCommentAsRead(a, "ann");
            provider.MarkCommentAsRead(a, "ann");
            provider.MarkCommentsAsRead(new List<IComment> { b, c }, "bob");
            // This overload lists all three comments whatever the user has read and reports that
            // user's unread count through the out parameter; an empty sort string is accepted.
            Assert.Equal(3, provider.GetComments(content.ID, false, "", "ann", out unread).Count);
            Assert.Equal(2, unread);
            provider.GetComments(content.ID, false, "", "bob", out unread);
            Assert.Equal(1, unread);
            // The item's own count gives the same per-user figures: 2 for ann, and all 3 for cid,
            // who has read nothing.
            Assert.Equal(2, content.UnreadCommentsCount("ann"));
            Assert.Equal(3, content.UnreadCommentsCount("cid"));
            Assert.True(provider.GetComment(a.ID).IsReadByUser("ann"));
            Assert.False(provider.GetComment(a.ID).IsReadByUser("bob"));

            // One unmark goes through a freshly loaded comment and the other through the objects
            // in hand; afterwards both users have 3 unread again.
            provider.MarkCommentAsUnread(provider.GetComment(a.ID), "ann");
            provider.MarkCommentsAsUnread(new List<IComment> { b, c }, "bob");
            Assert.Equal(3, content.UnreadCommentsCount("ann"));
            Assert.Equal(3, content.UnreadCommentsCount("bob"));
            // Once every mark is undone, no read row is expected to remain for this application,
            // so being unread is not stored as a row.
            Assert.Equal(0L, TestDatabase.Scalar("SELECT COUNT(*) FROM sf_ReadComments WHERE Application = @p0", new MySqlConnector.MySqlParameter("@p0", provider.Application)));
        }

        [Fact]
        public void All_comments_of_the_application_are_paged()
        {
            IContent content = Content(provider, "News");
            foreach (string author in new[] { "a", "b", "c", "d", "e" }) Comment(provider, content, author);

            // Paging starts at a zero-based index, and a count of 0 returns everything. Start 4
            // with count 2 gives only e because there are five comments. An empty filter string
            // behaves like no filter.
            Assert.Equal("a,b,c,d,e", Authors(provider.GetComments("Author ASC", 0, 0), false));
            Assert.Equal("a,b", Authors(provider.GetComments("Author ASC", 0, 2), false));
            Assert.Equal("c,d", Authors(provider.GetComments("Author ASC", 2, 2), false));
            Assert.Equal("e", Authors(provider.GetComments("Author ASC", 4, 2, ""), false));
        }

        [Fact]
        public void The_filter_expression_selects_by_each_field_and_combines_them()
        {
            Guid group = Guid.NewGuid();
            IContent news = Content(provider, "Daily news", group), sport = Content(provider, "Sport news", group), other = Content(provider, "Weather");
            Comment(provider, news, "bob", "great article", ip: "10.0.0.1", created: new DateTime(2020, 1, 15));
            Comment(provider, news, "ann", "spam here", ip: "192.168.1.5", created: new DateTime(2020, 3, 1));
            Comment(provider, sport, "bobby", "nice", ip: "10.0.0.2", created: new DateTime(2020, 1, 20));
            Comment(provider, other, "cid", "great weather", ip: "10.0.0.3", created: new DateTime(2021, 6, 1));

            // Authors sorts here, so each expected string is alphabetical whatever order the
            // filtered listing comes back in.
            Func<string, string> filter = f => Authors(provider.GetComments("", 0, 0, f));
            // Text:great finds bob and cid by part of their text. Author:bob finds both bob and
            // bobby, so the author match is not exact, and a trailing semicolon is accepted.
            Assert.Equal("bob,cid", filter("Text:great"));
            Assert.Equal("bob,bobby", filter("Author:bob;"));
            // Two dates select a range: only the January 2020 comments, bob and bobby. A single
            // date selects everything from that date on: ann in March 2020 and cid in 2021.
            Assert.Equal("bob,bobby", filter("DateCreated:2020-01-01,2020-02-01"));
            Assert.Equal("ann,cid", filter("DateCreated:2020-02-01"));
            Assert.Equal("ann", filter("IpAddress:192.168"));
            // Parent matches the item's Title: "Daily news" and "Sport news" both contain news,
            // "Weather" does not. ParentID is the item's own id, giving ann and bob; GroupID is
            // the item's parent guid, which adds bobby.
            Assert.Equal("ann,bob,bobby", filter("Parent:news"));
            Assert.Equal("ann,bob", filter("ParentID:" + news.ID));
            Assert.Equal("ann,bob,bobby", filter("GroupID:" + group));
            // Fields separated by semicolons must all match: Parent keeps ann, bob and bobby,
            // Author drops ann, and both remaining addresses start with 10.0.
            Assert.Equal("bob,bobby", filter("Parent:news;Author:bob;IpAddress:10.0"));
            Assert.Equal("", filter("Parent:nothing"));
        }

        [Fact]
        public void A_filtered_listing_is_paged_on_a_provider_with_dynamic_fields()
        {
            IContent content = Content(provider, "News");
            foreach (string author in new[] { "a", "b", "c" }) Comment(provider, content, author, ip: "10.0.0.7");
            Comment(provider, content, "d", ip: "192.168.0.1");

            // a, b and c match 10.0.0. and d does not. Sorted ascending, start 1 with count 2
            // skips a and gives b,c, so paging applies after filtering.
            Assert.Equal("b,c", Authors(provider.GetComments("Author ASC", 1, 2, "IpAddress:10.0.0."), false));
        }

        [Fact]
        public void The_filter_expression_is_combined_and_paged_in_memory_on_a_provider_without_dynamic_fields()
        {
            // A second provider on the CmsDatabasePlain connection, with its own application and
            // Title key; the same filter syntax must give the same results on it.
            DefaultProvider plain = Start("CommentPlain", "CmsDatabasePlain");
            IContent content = Content(plain, "News");
            Comment(plain, content, "bob", "great article");
            Comment(plain, content, "ann", "spam here");
            Comment(plain, content, "cid", "so great");
            Comment(plain, content, "dan", "great too");

            Assert.Equal("bob,cid,dan", Authors(plain.GetComments("", 0, 0, "Text:great")));
            // Text:great matches bob, cid and dan; adding Author:d keeps cid and dan, which both
            // contain d. Start 1 with count 1 then leaves dan.
            Assert.Equal("cid,dan", Authors(plain.GetComments("Author ASC", 0, 0, "Text:great;Author:d"), false));
            Assert.Equal("dan", Authors(plain.GetComments("Author ASC", 1, 1, "Text:great;Author:d"), false));
            Comment(plain, Content(plain, "More news"), "eve");
            // Parent:news also matches the item titled "News", so the Title match ignores case;
            // with "More news" added, every comment is listed.
            Assert.Equal("ann,bob,cid,dan,eve", Authors(plain.GetComments("", 0, 0, "Parent:news")));
        }

        [Fact]
        public void Spam_is_reported_and_the_comments_deleted()
        {
            IContent content = Content(provider, "News");
            IComment spam = Comment(provider, content, "spammer", "buy now");
            // WebSite is only set on the object in hand and is not saved; the submission check
            // below still expects it, together with the author and text.
            spam.WebSite = "http://spam.example";
            IComment kept = Comment(provider, content, "bob");

            provider.BulkSpam(new List<IComment> { spam });

            // Each submission is read as website, author and text at indexes 0, 1 and 2. Contains
            // is used because the list may also hold other tests' submissions.
            Assert.Contains(Protector.Submissions, s => s[0] == "http://spam.example" && s[1] == "spammer" && s[2] == "buy now");
            Assert.Null(provider.GetComment(spam.ID));
            Assert.NotNull(provider.GetComment(kept.ID));
        }
    }
}
