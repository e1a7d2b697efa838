// Jobs 2, 3, 11 and 12: content with language versions, meta-data, events and bulk operations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using MySqlConnector;
using Telerik.Cms.Engine.Data.Providers;
using Xunit;

namespace Telerik.Cms.Engine.Data.Tests
{
    /// <summary>
    /// Tests content items of a DefaultProvider through saving, loading, language versions,
    /// meta-data, events and bulk changes. Results are checked through the provider and by counting
    /// rows in the database tables directly. The constructor fixes the UI culture to en-US and the
    /// current principal to alice, which the tests expect back as the item's language, creator and
    /// owner; Dispose restores both thread values, and xUnit runs this pair around every test.
    /// Every instance starts the provider on the application contentapp and adds Title as a
    /// localizable text key and Year as an integer key. Other supplies a second provider on that
    /// application for reads that must come from storage and not from objects already in hand.
    /// </summary>
    public class ContentTests : IDisposable
    {
        readonly DefaultProvider provider;
        /// <summary>
        /// These are captured before the constructor replaces them, so Dispose can put back the
        /// thread's culture and principal for whatever runs next on that thread.
        /// </summary>
        readonly CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
        readonly IPrincipal principal = Thread.CurrentPrincipal;

        public ContentTests()
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("alice"), new string[0]);
            // All tests share the application contentapp, so items are told apart by new guids
            // rather than by a separate application.
            provider = TestDatabase.StartProvider("ContentTests", "contentapp");
            // Title is localizable, so it keeps one value per language. Year is not, so a value
            // set in one language shows in every language, as the meta-data test checks.
            provider.MetaKeys.Add("Title", new MetaInfo("Title", MetaValueTypes.ShortText) { Localizable = true });
            provider.MetaKeys.Add("Year", new MetaInfo("Year", MetaValueTypes.Integer));
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentPrincipal = principal;
        }

        static long Rows(string table, Guid id, string idColumn = "ID")
        {
            // The id is passed as its string form. The (long) cast unboxes the 64-bit COUNT
            // result; unboxing it as int would throw InvalidCastException.
            return (long)TestDatabase.Scalar("SELECT COUNT(*) FROM " + table + " WHERE " + idColumn + " = @id", new MySqlParameter("@id", id.ToString()));
        }

        // The application through another provider instance: its loads are new objects, not the ones in hand
        // (one live instance per provider and stored row), as another process would see them.
        DefaultProvider Other()
        {
            // Same application under another provider name. Copying the meta keys lets it read
            // Title and Year with the same types as provider.
            DefaultProvider other = TestDatabase.StartProvider("ContentOther", "contentapp");
            foreach (var key in provider.MetaKeys) other.MetaKeys.Add(key.Key, key.Value);
            return other;
        }

        /// <summary>
        /// Events are off by default, so the tests that count events see only the saves that ask
        /// for them.
        /// </summary>
        IContent SaveText(string text, bool fireEvents = false)
        {
            IContent c = provider.CreateContent("text/html");
            c.Content = text;
            provider.SaveContent(c, fireEvents);
            return c;
        }

        [Fact]
        public void Content_with_a_text_or_binary_body_is_saved_and_loaded_with_its_url_users_and_dates()
        {
            // The window starts a second early; both stored dates must fall between this and the
            // moment of the check.
            DateTime before = DateTime.Now.AddSeconds(-1);
            Guid id = Guid.NewGuid();
            IContent text = provider.CreateContent("text/html", id);
            text.Content = "<p>Hi</p>";
            text.Url = "News/Hello-" + id;
            text.Status = ContentStatus.Published;
            provider.SaveContent(text, true);
            IContent binary = provider.CreateContent("image/png");
            binary.Content = new byte[] { 1, 2, 3 };
            provider.SaveContent(binary, true);

            IContent loaded = provider.GetContent(id);
            Assert.Equal("<p>Hi</p>", loaded.Content);
            Assert.Equal("text/html", loaded.MimeType);
            Assert.Equal(ContentStatus.Published, loaded.Status);
            // A Url given without "~/" comes back with it. The binary item was saved without a
            // Url, and it is expected to get "~/" plus its id plus ".aspx".
            Assert.Equal("~/News/Hello-" + id, loaded.Url);
            Assert.Equal("alice", loaded.Creator);
            Assert.Equal("alice", loaded.Owner);
            Assert.InRange(loaded.DateCreated, before, DateTime.Now);
            Assert.InRange(loaded.DateModified, before, DateTime.Now);
            Assert.Equal("en-US", loaded.Language);
            Assert.Equal(new byte[] { 1, 2, 3 }, provider.GetContent(binary.ID).Content);
            Assert.Equal("~/" + binary.ID + ".aspx", provider.GetContent(binary.ID).Url);
        }

        [Fact]
        public void Content_is_found_by_item_info_by_url_and_in_the_current_language()
        {
            Guid id = Guid.NewGuid();
            IContent c = provider.CreateContent("text/html", id);
            c.Content = "<p>Hi</p>";
            c.Url = "News/Hello-" + id;
            c.ItemInfo = "news";
            provider.SaveContent(c, true);

            // The URL lookup ignores case: "~/NEWS/hello-" finds the item saved as "News/Hello-".
            Assert.Equal(id, provider.GetContent("~/NEWS/hello-" + id).ID);
            // The lookup with a second argument also requires ItemInfo to match: "news" finds the
            // item and "sports" gives null.
            Assert.Equal(id, provider.GetContent(id, "news").ID);
            Assert.Null(provider.GetContent(id, "sports"));
            // Even with another provider started on otherapp, the current-language lookup reports
            // this provider's name on the item it finds.
            TestDatabase.StartProvider("OtherContent", "otherapp");
            Assert.Equal("ContentTests", provider.GetContentWithCurrentlLanguage(id).ProviderName);
            // The item exists only in en-US, so under fr-FR the current-language lookup returns
            // null instead of falling back to another language.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
            Assert.Null(provider.GetContentWithCurrentlLanguage(id));
        }

        [Fact]
        public void A_second_language_version_is_kept_beside_the_first()
        {
            Guid id = SaveText("Hello").ID;

            // The en-US version was saved as alice; bob now saves a de-DE version under the same
            // id.
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("bob"), new string[0]);
            IContent c = provider.GetContent(id);
            c.Language = "de-DE";
            c.Content = "Hallo";
            provider.SaveContent(c, true);

            IContent loaded = provider.GetContent(id);
            // Switching Language on the loaded object swaps both the body and the owner. The de-DE
            // version is owned by bob but still has alice as creator, so the owner is kept per
            // version and the creator comes from the first save.
            Assert.Equal(new[] { "de-DE", "en-US" }, new SortedSet<string>(loaded.Languages));
            loaded.Language = "de-DE";
            Assert.Equal("Hallo", loaded.Content);
            Assert.Equal("bob", loaded.Owner);
            Assert.Equal("alice", loaded.Creator);
            loaded.Language = "en-US";
            Assert.Equal("Hello", loaded.Content);
            Assert.Equal("alice", loaded.Owner);
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("de-DE");
            // Other reads the item from storage under de-DE and gets the German body. The version
            // table holds two rows, one for each language.
            Assert.Equal("Hallo", Other().GetContent(id).Content);
            Assert.Equal(2L, Rows("sf_CmsContentVersion", id));
        }

        [Fact]
        public void Deleting_content_removes_its_versions_bodies_and_meta_data()
        {
            IContent c = provider.CreateContent("text/html");
            c.Content = "Hello";
            c.SetMetaData("Title", "Hello");
            provider.SaveContent(c, true);
            c = provider.GetContent(c.ID);
            c.Language = "de-DE";
            // The de-DE version gets a byte[] body, so the item has both a text body and a binary
            // body; the row check confirms the binary row exists before the delete.
            c.Content = new byte[] { 9 };
            provider.SaveContent(c, true);
            Guid id = c.ID;
            Assert.Equal(1L, Rows("sf_CmsBinaryContent", id));

            // After this delete, no row for the id is expected in any of the five tables,
            // including the meta-data keyed by ContentID.
            provider.DeleteContent(provider.GetContent(id), true);

            Assert.Null(provider.GetContent(id));
            Assert.Equal(0L, Rows("sf_CmsContentBase", id));
            Assert.Equal(0L, Rows("sf_CmsContentVersion", id));
            Assert.Equal(0L, Rows("sf_CmsTextContent", id));
            Assert.Equal(0L, Rows("sf_CmsBinaryContent", id));
            Assert.Equal(0L, Rows("sf_GCMetaData", id, "ContentID"));
        }

        [Fact]
        public void Meta_data_is_kept_per_language_and_shared_keys_are_the_same_in_every_language()
        {
            IContent c = provider.CreateContent("text/html");
            c.Content = "Hello";
            c.SetMetaData("Title", "Hello");
            c.SetMetaData("Year", 2008);
            provider.SaveContent(c, true);
            Guid id = c.ID;

            c = provider.GetContent(id);
            c.Language = "de-DE";
            c.Content = "Hallo";
            // Title is null in de-DE because it is localizable and was only set in en-US, while
            // Year's 2008 carries over. It was set as an int and comes back as a long.
            Assert.Null(c.GetMetaData("Title"));
            Assert.Equal(2008L, c.GetMetaData("Year"));
            c.SetMetaData("Title", "Hallo");
            provider.SaveContent(c, true);
            c = provider.GetContent(id);
            c.Language = "de-DE";
            // Year is changed only through the de-DE version; the en-US read from Other must then
            // also give 2009.
            c.SetMetaData("Year", 2009);
            provider.SaveContent(c, true);

            // Two separate loads are needed, because switching Language on one object changes what
            // it returns.
            IContent en = Other().GetContent(id);
            IContent de = Other().GetContent(id);
            de.Language = "de-DE";
            Assert.Equal("Hello", en.GetMetaData("Title"));
            Assert.Equal("Hallo", de.GetMetaData("Title"));
            Assert.Equal(2009L, en.GetMetaData("Year"));
            Assert.Equal(2009L, de.GetMetaData("Year"));
        }

        [Fact]
        public void Publishing_or_moving_content_restamps_the_status_and_parent_of_its_meta_data()
        {
            Guid from = Guid.NewGuid(), to = Guid.NewGuid();
            IContent c = provider.CreateContent("text/html");
            c.ParentID = from;
            c.Content = "Hello";
            c.SetMetaData("Title", "Hello");
            provider.SaveContent(c, false);
            c = provider.GetContent(c.ID);
            c.Language = "de-DE";
            c.Content = "Hallo";
            c.SetMetaData("Title", "Hallo");
            provider.SaveContent(c, false);

            c = provider.GetContent(c.ID);
            c.Language = "en-US";   // the item in hand keeps the language it was last given
            c.Status = ContentStatus.Published;
            c.ParentID = to;
            provider.SaveContent(c, false);

            // One Title row is expected for each language, both now under the new parent, ordered
            // by LangID and paired with their Status. The two statuses differ, so the move reached
            // both rows while publishing reached only the language in hand.
            Assert.Equal("1031:0,1033:1", TestDatabase.Scalar("SELECT GROUP_CONCAT(LangID, ':', Status ORDER BY LangID) FROM sf_GCMetaData "
                + "WHERE ContentID = @id AND KeyValue = 'Title' AND CntPrntID = @to", new MySqlParameter("@id", c.ID.ToString()), new MySqlParameter("@to", to.ToString())));
        }

        [Fact]
        public void A_value_of_the_wrong_type_or_a_mandatory_key_left_empty_throws_and_changes_nothing()
        {
            IContent c = provider.CreateContent("text/html");
            c.Content = "Hello";
            c.SetMetaData("Year", 2008);
            provider.SaveContent(c, false);

            c = provider.GetContent(c.ID);
            // SetMetaData rejects a string for the integer key straight away, and the following
            // save leaves the stored 2008 in place.
            Assert.Throws<InvalidCastException>(() => c.SetMetaData("Year", "2009"));
            provider.SaveContent(c, false);
            Assert.Equal(2008L, provider.GetContent(c.ID).GetMetaData("Year"));

            // Published is added as a mandatory key after the earlier saves. Publishing an item
            // with it null makes SaveContent throw ArgumentNullException, and no base row is
            // written.
            provider.MetaKeys.Add("Published", new MetaInfo("Published", MetaValueTypes.DateTime) { Mandatory = true });
            IContent empty = provider.CreateContent("text/html");
            empty.Content = "Hello";
            empty.SetMetaData("Published", null);
            empty.Status = ContentStatus.Published;
            Assert.Throws<ArgumentNullException>(() => provider.SaveContent(empty, false));
            Assert.Equal(0L, Rows("sf_CmsContentBase", empty.ID));
        }

        [Fact]
        public void A_value_of_the_wrong_type_for_a_key_without_a_value_leaves_no_row()
        {
            IContent c = provider.GetContent(SaveText("Hello").ID);
            // Here Year had no value before the rejected set. It stays null, and the save must not
            // write a Year row at all.
            Assert.Throws<InvalidCastException>(() => c.SetMetaData("Year", "2009"));
            Assert.Null(c.GetMetaData("Year"));
            provider.SaveContent(c, false);
            Assert.Equal(0L, TestDatabase.Scalar("SELECT COUNT(*) FROM sf_GCMetaData WHERE ContentID = @id AND KeyValue = 'Year'", new MySqlParameter("@id", c.ID.ToString())));
        }

        [Fact]
        public void Meta_data_set_on_a_saved_item_in_no_transaction_is_stored_by_the_next_save()
        {
            IContent c = SaveText("Hello");
            // Meta-data set on the saved object outside any transaction must be written by the
            // next save, as the fresh load through Other shows.
            c.SetMetaData("Title", "Hello");
            provider.SaveContent(c, false);
            Assert.Equal("Hello", Other().GetContent(c.ID).GetMetaData("Title"));
        }

        [Fact]
        public void Saving_and_deleting_raise_Executing_and_Executed_with_the_command_names()
        {
            List<string> events = new List<string>();
            provider.Executing += (s, e) => events.Add("Executing " + e.CommandName);
            provider.Executed += (s, e) => events.Add("Executed " + e.CommandName);

            IContent c = SaveText("Hello", true);
            c = provider.GetContent(c.ID);
            c.Content = "Hello again";
            provider.SaveContent(c, true);
            provider.DeleteContent(provider.GetContent(c.ID), true);
            IContent silent = SaveText("quiet", false);
            provider.DeleteContent(provider.GetContent(silent.ID), false);

            // Only the three calls made with true raise events, each as an Executing and Executed
            // pair. The first save reports CreateContent and the second UpdateContent; the silent
            // save and delete add nothing.
            Assert.Equal(new[] { "Executing CreateContent", "Executed CreateContent", "Executing UpdateContent", "Executed UpdateContent",
                "Executing DeleteContent", "Executed DeleteContent" }, events.ToArray());
        }

        [Fact]
        public void A_silent_save_keeps_the_modification_date_and_the_next_save_stamps_it()
        {
            IContent c = SaveText("Hello");
            DateTime created = provider.GetContent(c.ID).DateModified;
            // The pause gives a later save time to produce a different stamp. The silent save must
            // keep DateModified, and only the save with events moves it later.
            Thread.Sleep(20);
            c.ItemInfo = "quiet";
            provider.SaveContent(c, false);
            Assert.Equal(created, provider.GetContent(c.ID).DateModified);

            c.ItemInfo = "loud";
            provider.SaveContent(c, true);
            Assert.True(provider.GetContent(c.ID).DateModified > created);
        }

        [Fact]
        public void A_cancelled_Executing_leaves_nothing_stored()
        {
            IContent kept = SaveText("Hello");
            // From here every command is cancelled. The create writes no base or meta-data row,
            // the update leaves "Hello" stored, and the delete leaves the item so that GetContent
            // still finds it.
            provider.Executing += (s, e) => e.Cancel = true;

            IContent created = provider.CreateContent("text/html");
            created.Content = "never";
            created.SetMetaData("Title", "never");
            provider.SaveContent(created, true);
            IContent changed = provider.GetContent(kept.ID);
            changed.Content = "changed";
            provider.SaveContent(changed, true);
            provider.DeleteContent(provider.GetContent(kept.ID), true);

            Assert.Equal(0L, Rows("sf_CmsContentBase", created.ID));
            Assert.Equal(0L, Rows("sf_GCMetaData", created.ID, "ContentID"));
            Assert.Equal("Hello", provider.GetContent(kept.ID).Content);
        }

        [Fact]
        public void Bulk_updates_and_deletes_commit_the_accepted_items_together()
        {
            Guid a = SaveText("a").ID, b = SaveText("b").ID;
            IList list = new ArrayList { provider.GetContent(a), provider.GetContent(b) };
            Assert.Equal(ContentStatus.Draft, ((IContent)list[0]).Status);
            // Both statuses are stored even though the first action returns false. In the second
            // call the predicate limits the ItemInfo change to a.
            provider.BulkUpdate<IContent>(list, c => { c.Status = ContentStatus.Published; return false; });
            provider.BulkUpdate<IContent>(list, c => c.ID == a, c => { c.ItemInfo = "bulk"; return true; });

            Assert.Equal(ContentStatus.Published, Other().GetContent(a).Status);
            Assert.Equal(ContentStatus.Published, Other().GetContent(b).Status);
            Assert.Equal("bulk", provider.GetContent(a).ItemInfo);
            Assert.Null(provider.GetContent(b).ItemInfo);

            // With a predicate only a is deleted; without one every item in the list is deleted,
            // here b and the newly saved d.
            provider.BulkDelete<IContent>(list, c => c.ItemInfo == "bulk");
            Assert.Null(provider.GetContent(a));
            Assert.NotNull(provider.GetContent(b));
            Guid d = SaveText("d").ID;
            provider.BulkDelete(new ArrayList { provider.GetContent(b), provider.GetContent(d) });
            Assert.Null(provider.GetContent(b));
            Assert.Null(provider.GetContent(d));
        }

        [Fact]
        public void An_empty_id_finds_nothing()
        {
            // Guid.Empty is expected to give null from both lookups rather than throw.
            Assert.Null(provider.GetContent(Guid.Empty));
            Assert.Null(provider.GetContentWithCurrentlLanguage(Guid.Empty));
        }
    }
}
