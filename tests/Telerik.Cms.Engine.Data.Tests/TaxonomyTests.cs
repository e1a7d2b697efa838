// Jobs 6, 8, 9 and 10: thumbnails, categories, tags and ratings through DefaultProvider over
// GCSql2005Provider, and what deleting content removes with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;
using Telerik.Cms.Engine.Data.Providers;
using Xunit;

namespace Telerik.Cms.Engine.Data.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own provider with a random
    /// application name, and data from other tests stays out of its lists.
    /// </summary>
    public class TaxonomyTests
    {
        readonly DefaultProvider provider;

        public TaxonomyTests()
        {
            provider = TestDatabase.StartProvider("TaxonomyContent", "tax" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // The Category meta key links content to categories by name; the content counts in the
            // category test come from these values.
            provider.MetaKeys["Title"] = new MetaInfo("Title", MetaValueTypes.ShortText);
            provider.MetaKeys["Category"] = new MetaInfo("Category", MetaValueTypes.ShortText);
        }

        IContent Content(string category = null)
        {
            IContent content = provider.CreateContent("text/html");
            content.Content = "<p>text</p>";
            content.SetMetaData("Title", "item");
            if (category != null) content.SetMetaData("Category", category);
            provider.SaveContent(content, false);
            return content;
        }

        /// <summary>
        /// COUNT(*) comes back as a long, so the cast matches the 0L and 1L in the asserts.
        /// </summary>
        long Rows(string table, string column, Guid id)
        {
            return (long)TestDatabase.Scalar("SELECT COUNT(*) FROM " + table + " WHERE " + column + " = @p0", new MySqlParameter("@p0", id.ToString()));
        }

        static string Names(IList items)
        {
            // Items are told apart by type, so a list holding anything other than tags or
            // categories fails the cast.
            return string.Join(",", items.Cast<object>().Select(i => i is ITag ? ((ITag)i).TagName : ((ICategory)i).CategoryName));
        }

        ICategory Category(string name, ICategory parent = null)
        {
            ICategory category = provider.CreateCategory(name);
            if (parent != null) category.ParentCategoryID = parent.ID;
            provider.SaveCategory(category);
            return category;
        }

        [Fact]
        public void Thumbnails_are_added_keeping_or_replacing_the_existing_ones()
        {
            IContent content = Content();
            for (int i = 1; i <= 3; i++)
            {
                // The pause spaces the three adds apart in time before their IDs are set in
                // ascending order.
                System.Threading.Thread.Sleep(10);
                IThumbnail thumbnail = provider.AddThumbnail(content, new byte[] { 1, 2, 3 }, "image/png", ".png", "t" + i, false);
                thumbnail.ID = new Guid(i, 0, 0, new byte[8]);   // stored oldest first: only the sort puts the newest first
                provider.SaveThumbnail(thumbnail);
            }

            IContent loaded = provider.GetContent(content.ID);
            // The loaded list is newest first, the reverse of the ID order set above.
            Assert.Equal(new[] { "t3", "t2", "t1" }, loaded.Thumbnails.Cast<IThumbnail>().Select(t => t.Title));
            IThumbnail thumb = loaded.Thumbnails.Cast<IThumbnail>().Last();
            Assert.Equal(new byte[] { 1, 2, 3 }, thumb.Content);
            Assert.Equal(3, thumb.Size);
            // Both URLs are built from the content ID: the content's URL ends in ".aspx.thumb" and
            // the thumbnail's in ".thumb".
            Assert.Equal("~/" + content.ID + ".aspx.thumb", loaded.ThumbnailUrl);
            Assert.Equal("~/" + content.ID + ".thumb", thumb.Url);

            // With the last argument true, the new thumbnail replaces all existing ones, leaving a
            // single row.
            provider.SaveThumbnail(provider.AddThumbnail(loaded, new byte[] { 5 }, "image/gif", ".gif", "fourth", true));
            Assert.Equal("fourth", provider.GetContent(content.ID).Thumbnails.Cast<IThumbnail>().Single().Title);
            Assert.Equal(1L, Rows("sf_CmsContentThumbnail", "ParentID", content.ID));
        }

        [Fact]
        public void Categories_are_created_found_renamed_listed_with_counts_and_deleted()
        {
            ICategory news = Category("News");
            ICategory sport = provider.CreateCategory();
            sport.CategoryName = "Sport";
            provider.SaveCategory(sport);
            ICategory empty = Category("Arts");
            Content("News");
            Content("News");
            Content("Sport");

            Assert.Equal("News", provider.GetCategory(news.ID).CategoryName);
            Assert.Equal(sport.ID, provider.GetCategory("Sport").ID);
            // With 0, 0 all categories are listed. With 1, 2 the first is skipped and the next two
            // are taken: News and Sport.
            Assert.Equal("Arts,News,Sport", Names(provider.GetCategories(0, 0, "CategoryName ASC")));
            Assert.Equal("News,Sport", Names(provider.GetCategories(1, 2, "CategoryName ASC")));
            // With these flags only categories that have content are listed, with counts of 2 and
            // 1. The next call, with the last flag true, also keeps Arts, which has none.
            IList counted = provider.GetCategories(0, 0, "CategoryName ASC", true, false);
            Assert.Equal("News,Sport", Names(counted));
            Assert.Equal(new[] { 2, 1 }, counted.Cast<ICategory>().Select(c => c.ContentCount));
            Assert.Equal("Arts,News,Sport", Names(provider.GetCategories(0, 0, "CategoryName ASC", true, true)));

            provider.UpdateCategory(empty.ID, "Culture");
            Assert.Equal("Culture", provider.GetCategory(empty.ID).CategoryName);
            // A category can be deleted by ID or by object; the list with an empty sort then holds
            // only News.
            provider.DeleteCategory(empty.ID);
            provider.DeleteCategory(provider.GetCategory(sport.ID));
            Assert.Equal("News", Names(provider.GetCategories(0, 0, "")));
        }

        [Fact]
        public void A_category_tree_three_levels_deep_is_listed_both_ways_and_deleted_whole()
        {
            ICategory world = Category("World");
            ICategory europe = Category("Europe", world), asia = Category("Asia", world);
            ICategory france = Category("France", europe);
            Category("Japan", asia);
            Category("Other");

            // The tree is listed depth-first from World, with children in name order and each
            // child followed by its subtree: Asia, Japan, then Europe, France.
            Assert.Equal("World,Asia,Japan,Europe,France", Names(provider.GetCategoriesTree(world)));
            // The reverse walk goes from France up through its parents to the root.
            Assert.Equal("France,Europe,World", Names(provider.GetCategoriesTreeReverse(france)));

            // Deleting the root removes its whole subtree, leaving only the unrelated Other.
            provider.DeleteCategory(world);
            Assert.Equal("Other", Names(provider.GetCategories(0, 0, "")));
        }

        [Fact]
        public void Tags_are_created_found_listed_and_deleted_with_their_links()
        {
            ITag news = provider.CreateTag("news");
            provider.SaveTag(news);
            ITag arts = provider.CreateTag();
            arts.TagName = "arts";
            provider.SaveTag(arts);
            IContent item = Content();
            // The duplicated "news" is linked once and the unknown "sport" is created as a tag.
            // With the second content, "news" ends up on 2 items.
            provider.TagContent(item.ID, new List<string> { "news", "sport", "news" }, "bob");
            provider.TagContent(Content().ID, new List<string> { "news" }, "bob");

            Assert.Equal("arts", provider.GetTag(arts.ID).TagName);
            Assert.Equal(news.ID, provider.GetTag("news").ID);
            Assert.Equal("arts,news,sport", Names(provider.GetTags("TagName")));
            Assert.Equal("sport,news,arts", Names(provider.GetTags("TagName DESC")));
            Assert.Equal(3, provider.GetTags().Count);
            // Start index 1 with count 2 skips "arts" and takes the next two.
            Assert.Equal("news,sport", Names(provider.GetTags(1, 2, "TagName ASC")));
            // Both of these calls list news and sport, the tags with links; arts has none.
            Assert.Equal("news,sport", Names(provider.GetTags("bob", "TagName", true)));
            Assert.Equal("news,sport", Names(provider.GetTags("", "TagName", false)));
            // The names are sorted here because the order of GetTags by content is not asserted.
            Assert.Equal("news,sport", string.Join(",", provider.GetTags(item.ID).Cast<ITag>().Select(t => t.TagName).OrderBy(n => n)));
            Assert.Equal(2, provider.GetTag("news").ContentsTagged);

            provider.DeleteTag(news.ID);
            provider.DeleteTag(provider.GetTag(arts.ID));
            Assert.Equal("sport", Names(provider.GetTags("TagName")));
            // Deleting a tag also removes its rows in sf_CmsTaggedContent.
            Assert.Equal(0L, Rows("sf_CmsTaggedContent", "TagID", news.ID));
        }

        [Fact]
        public void Re_tagging_drops_the_links_of_names_no_longer_given_and_detaching_drops_all()
        {
            IContent item = Content();
            provider.TagContent(item.ID, new List<string> { "a", "b" });
            // The second call replaces the first set, so the link to "a" is dropped, while "a"
            // itself stays as a tag with no content.
            provider.TagContent(item.ID, new List<string> { "b", "c" });

            Assert.Equal("b,c", string.Join(",", provider.GetTags(item.ID).Cast<ITag>().Select(t => t.TagName).OrderBy(n => n)));
            Assert.Equal(0, provider.GetTag("a").ContentsTagged);

            // Detaching removes every link of the item, yet the tags a, b and c all remain.
            provider.DetachTagsFromContent(item.ID);
            Assert.Equal(0L, Rows("sf_CmsTaggedContent", "ContentID", item.ID));
            Assert.Equal(3, provider.GetTags().Count);
        }

        [Fact]
        public void A_rating_is_kept_per_item_changed_and_deleted()
        {
            // Ratings are keyed by any Guid; neither item is a saved content.
            Guid item = Guid.NewGuid(), other = Guid.NewGuid();
            IRating rating = provider.CreateRating(item);
            rating.VotesSum = 9;
            rating.VotesCount = 2;
            provider.SaveRating(rating);
            provider.SaveRating(provider.CreateRating(other));

            IRating loaded = provider.GetRating(item);
            Assert.Equal(9, loaded.VotesSum);
            Assert.Equal(2, loaded.VotesCount);
            loaded.VotesSum = 14;
            loaded.VotesCount = 3;
            provider.SaveRating(loaded);
            Assert.Equal(14, provider.GetRating(item).VotesSum);
            // No rating was saved for Guid.Empty, so the lookup returns null rather than throwing.
            Assert.Null(provider.GetRating(Guid.Empty));

            // A rating can be deleted by item ID or by the rating object.
            provider.DeleteRating(item);
            provider.DeleteRating(provider.GetRating(other));
            Assert.Null(provider.GetRating(item));
            Assert.Null(provider.GetRating(other));
        }

        [Fact]
        public void Deleting_content_removes_its_thumbnails_tag_links_and_comments()
        {
            IContent item = Content(), kept = Content();
            provider.SaveThumbnail(provider.AddThumbnail(item, new byte[] { 1 }, "image/png", ".png", "thumb", false));
            provider.TagContent(item.ID, new List<string> { "news" });
            provider.TagContent(kept.ID, new List<string> { "news" });
            // One visible and one hidden comment are added, so the delete must remove both kinds.
            foreach (bool visible in new[] { true, false })
            {
                IComment comment = provider.CreateComment(item);
                comment.Author = "bob";
                comment.Visible = visible;
                provider.SaveComment(comment);
            }

            provider.DeleteContent(provider.GetContent(item.ID), false);

            Assert.Null(provider.GetContent(item.ID));
            Assert.Equal(0L, Rows("sf_CmsContentThumbnail", "ParentID", item.ID));
            Assert.Equal(0L, Rows("sf_CmsTaggedContent", "ContentID", item.ID));
            Assert.Equal(0L, Rows("sf_CmsComment", "CntID", item.ID));
            // The "news" link of the other content survives, so only the deleted item's links are
            // removed.
            Assert.Equal(1L, Rows("sf_CmsTaggedContent", "ContentID", kept.ID));
        }
    }
}
