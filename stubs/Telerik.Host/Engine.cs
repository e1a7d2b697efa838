// Stand-in for the CMS host's content engine (namespace Telerik.Cms.Engine and its Configuration,
// SpamProtector, Streaming and Caching namespaces): the provider base and registry, the contracts of
// content items, meta keys and listing filters, the item URL rewriter, the streaming settings and stream
// bases, and the spam-report service (it accepts every submission), kept plain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Provider;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.Caching;
using Telerik.Caching;
using Telerik.Cms.Engine.Streaming;
using Telerik.Web;

namespace Telerik.Cms.Engine
{
    public enum ContentStatus { Draft = 0, Published = 1 }

    // One kind of value has several names; the numbers are what sf_GCMetaData.ValueType stores.
    public enum MetaValueTypes
    {
        String = 0, ShortText = String,
        Text = 1, LongText = Text,
        DateTime = 2,
        Int = 3, Integer = Int, Number = Int,
        Float = 4, Boolean = 5, Guid = 6, Binary = 7
    }

    // Same values as the mapper's QueryCondition: the provider casts one to the other.
    public enum SearchCondition { Equal = 0, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Like, IsNull, IsNotNull }

    public enum JoinType { And, Any }

    public delegate bool IsForUpdate<T>(T item);

    /// <summary>A meta-data key the host registers in ContentProviderBase.MetaKeys.</summary>
    public interface IMetaInfo
    {
        string Key { get; }
        MetaValueTypes ValueType { get; }
        bool Visible { get; }
        bool Sortable { get; }
        bool Searchable { get; }
        bool Mandatory { get; }
        bool Localizable { get; }
        object DefaultValue { get; }
    }

    /// <summary>The host's description of a meta-data key: visible, sortable and searchable unless set otherwise.</summary>
    public class MetaInfo : IMetaInfo
    {
        public MetaInfo(string key, MetaValueTypes valueType)
        {
            Key = key;
            ValueType = valueType;
            Visible = Sortable = Searchable = true;
        }

        public string Key { get; private set; }
        public MetaValueTypes ValueType { get; private set; }
        public bool Visible { get; set; }
        public bool Sortable { get; set; }
        public bool Searchable { get; set; }
        public bool Mandatory { get; set; }
        public bool Localizable { get; set; }
        public object DefaultValue { get; set; }
    }

    public interface IMetaData
    {
        Guid ContentID { get; set; } int LangID { get; set; } string Key { get; set; } string Application { get; set; }
        MetaValueTypes ValueType { get; set; } object Value { get; set; } ContentStatus Status { get; set; } Guid CntPrntID { get; set; }
        bool IsValid { get; } string ShortText { get; set; } string LongText { get; set; } long IntegerValue { get; set; }
        double FloatValue { get; set; } Guid GuidValue { get; set; } bool Boolean { get; set; } byte[] Binary { get; set; }
    }

    public interface IMetaSearchInfo
    {
        string Key { get; }
        object Value { get; }
        MetaValueTypes ValueType { get; }
        SearchCondition Condition { get; }
        JoinType JoinType { get; }
    }

    /// <summary>One meta-data filter of a content listing.</summary>
    public class MetaSearchInfo : IMetaSearchInfo
    {
        public MetaSearchInfo(MetaValueTypes valueType, string key, object value) : this(valueType, key, value, SearchCondition.Equal) { }

        public MetaSearchInfo(MetaValueTypes valueType, string key, object value, SearchCondition condition)
        {
            ValueType = valueType;
            Key = key;
            Value = value;
            Condition = condition;
        }

        public string Key { get; private set; }
        public object Value { get; private set; }
        public MetaValueTypes ValueType { get; private set; }
        public SearchCondition Condition { get; private set; }
        public JoinType JoinType { get; set; }
    }

    public interface IDynamicLinkContainer { string UrlWithExtension { get; } string ThumbnailUrl { get; } }

    public interface IContent
    {
        Guid ID { get; set; } string Application { get; set; } string MimeType { get; set; } object Content { get; set; }
        string Language { get; set; } int LangID { get; set; } IList<string> Languages { get; } string ProviderName { get; }
        IList Comments { get; } ContentStatus Status { get; set; } DateTime DateModified { get; } DateTime DateCreated { get; }
        bool HasDynamicLinks { get; } string Url { get; set; } string UrlWithExtension { get; } string ThumbnailUrl { get; }
        Guid ParentID { get; set; } string ItemInfo { get; set; } string Creator { get; set; } string Owner { get; set; }
        int CommentsCount { get; set; } IList Thumbnails { get; } string StreamingProviderName { get; set; }
        object GetMetaData(string key); void SetMetaData(string key, object value); int UnreadCommentsCount(string userName);
        bool NeedToUpdateAllVersions { get; } ContentProviderBase ContentProvider { get; } IStreamingContentProvider StreamingProvider { get; }
    }

    public interface IChunkData
    {
        string Application { get; set; } Guid ContentID { get; set; } int Culture { get; set; } int Ordinal { get; set; }
        byte[] Data { get; set; } long BytesUsed { get; set; }
    }

    public interface IChunkInfo : IEnumerable<IChunkData>
    {
        Guid ContentID { get; set; } string Application { get; set; } int Culture { get; set; } int NumberOfChunks { get; set; }
        long ChunkSize { get; set; } long TotalSize { get; set; } object Content { get; set; } IChunkData GetChunk(int ordinal);
    }

    public interface IComment
    {
        IContent Parent { get; } Guid ID { get; set; } string Application { get; set; } string Text { get; set; } string Author { get; set; }
        string Email { get; set; } string WebSite { get; set; } string IpAddress { get; set; } string Owner { get; set; } bool Visible { get; set; }
        DateTime DateCreated { get; set; } Guid CntID { get; set; } DateTime GetCreationDate(); bool IsReadByUser(string userName);
        ContentProviderBase ContentProvider { get; }
    }

    public interface ICategory : Telerik.Security.Permissions.ISecured
    {
        Guid ID { get; set; } string Application { get; set; } string CategoryName { get; set; } bool InheritsPermissions { get; set; }
        DateTime DateCreated { get; set; } Guid ParentID { get; set; } Guid ParentCategoryID { get; set; } string Owner { get; set; }
        int ContentCount { get; set; } string SecurityProviderName { get; } string ContentProviderName { get; }
    }

    public interface ITag { Guid ID { get; set; } string Application { get; set; } string TagName { get; set; } int ContentsTagged { get; } IList TaggedContent { get; } }

    public interface ITaggedContent { string Application { get; set; } Guid ContentID { get; set; } Guid TagID { get; set; } string Owner { get; set; } }

    public interface IRating { string Application { get; set; } Guid ID { get; set; } int VotesSum { get; set; } int VotesCount { get; set; } }

    public interface IThumbnail
    {
        string Application { get; set; } Guid ID { get; set; } int Culture { get; set; } byte[] Content { get; set; } string Title { get; set; }
        string MIMEType { get; set; } string Extension { get; set; } int Width { get; set; } int Height { get; set; } int Size { get; set; }
        Guid ParentID { get; set; } string Url { get; } string ProviderName { get; } DateTime DateCreated { get; set; } DateTime DateModified { get; set; }
        ContentProviderBase ContentProvider { get; }
    }

    public interface IPublishingProvider { bool CheckLastPublished(DateTime fromDate); }

    // Marks a mapper provider or query that takes the provider's fast paths.
    public interface IDynamicFields { }
    public interface IDynamicINFields { Dictionary<string, Type> Fields { get; set; } }
    public interface IReverseConditionPriority { }

    public class CommentExecutedEventArgs : Telerik.ExecutedEventArgs
    {
        public CommentExecutedEventArgs(string commandName, Guid itemId, Guid contentId, Type itemType, IComment comment)
            : base(commandName, itemId, itemType, comment) { }
    }

    public class ContentTypeDescriptionProvider : TypeDescriptionProvider { }

    /// <summary>
    /// Gives a content item an application-relative URL: its own Url under "~/" when set,
    /// else "~/" + its ID + ".aspx".
    /// </summary>
    public class ContentUrlRewriterService : UrlRewriterService
    {
        public static readonly ContentUrlRewriterService Instance = new ContentUrlRewriterService();

        public override string GetItemUrl(IContent item, bool resolveAsAbsoluteUrl)
        {
            if (string.IsNullOrEmpty(item.Url))
                return "~/" + item.ID + ".aspx";
            return "~/" + item.Url.TrimStart('~', '/');
        }
    }

    /// <summary>The content providers of the site, by name; the host registers each one here.</summary>
    public class ContentManager
    {
        private readonly string providerName;

        public ContentManager(string providerName)
        {
            this.providerName = providerName;
        }

        public static readonly IDictionary<string, ContentProviderBase> Providers = new ProviderDictionary();

        /// <summary>The item's URL, or null when the provider or the item is not found.</summary>
        public static string ResolveItemUrl(string providerName, Guid itemId)
        {
            return Providers[providerName]?.GetContent(itemId)?.UrlWithExtension;
        }

        /// <summary>The item in the current culture, or null.</summary>
        public IContent GetContentWithLanguage(Guid id)
        {
            return Providers[providerName]?.GetContentWithCurrentlLanguage(id);
        }

        // A dictionary whose indexer gives null for an unknown name.
        private class ProviderDictionary : Dictionary<string, ContentProviderBase>, IDictionary<string, ContentProviderBase>
        {
            ContentProviderBase IDictionary<string, ContentProviderBase>.this[string key]
            {
                get { ContentProviderBase provider; TryGetValue(key, out provider); return provider; }
                set { this[key] = value; }
            }
        }
    }

    /// <summary>
    /// The base of content providers. The host fills MetaKeys and sets the other settings
    /// (DefaultMetaField, AllowLocalization, SecurityProviderName, ThumbnailExtension).
    /// </summary>
    public abstract class ContentProviderBase : ProviderBase
    {
        public IDictionary<string, IMetaInfo> MetaKeys { get; } = new Dictionary<string, IMetaInfo>();
        public string DefaultMetaField { get; set; }
        public bool AllowLocalization { get; set; } = true;
        public string SecurityProviderName { get; set; }
        public string ThumbnailExtension { get; set; } = ".thumb";
        public Telerik.Versioning.VersionManager Version { get; } = new Telerik.Versioning.VersionManager();

        public CultureInfo GetCurrentCulture() { return Thread.CurrentThread.CurrentUICulture; }

        // No URL rewriter of its own: ContentUrlRewriterService is used. Nothing is cached.
        public UrlRewriterService GetUrlRewriterService(IContent content) { return null; }
        public bool GetRequireContentCaching(IContent content) { return false; }
        public ICacheSettings GetCacheSettings(IContent content) { return null; }
        public CachingManager Cache { get { return null; } }
        public CacheDependency GetContentCacheDependency(IContent content) { return null; }

        public abstract string Application { get; }
        public abstract bool SupportsLocalization { get; }
        public abstract long StreamingChunkSize { get; set; }
        public abstract bool StreamingIsEnabled { get; set; }
        public abstract IDictionary<string, IStreamingContentProvider> AvailableStreamingProviders { get; }
        public abstract string DefaultStreamingProvider { get; }
        public abstract void SetVariable(string name, string value);
        public abstract void SetVariable(string name, string value, bool global);
        public abstract string GetVariable(string name);
        public abstract string GetVariable(string name, bool global);
        public abstract void BulkUpdate<T>(IList list, Predicate<T> predicate);
        public abstract void BulkUpdate<T>(IList list, IsForUpdate<T> update, Predicate<T> predicate);
        public abstract void BulkDelete(IList list);
        public abstract void BulkSpam(List<IComment> comments);
        public abstract void BulkDelete<T>(IList list, IsForUpdate<T> update);
        public abstract IContent CreateContent(string mimeType);
        public abstract IContent CreateContent(string mimeType, Guid id);
        public abstract void SaveContent(IContent content, bool fireEvents);
        public abstract void DeleteContent(IContent content, bool fireEvents);
        public abstract IContent GetContent(Guid id);
        public abstract IContent GetContentWithCurrentlLanguage(Guid id);
        public abstract IContent GetContent(Guid id, string itemInfo);
        public abstract IList GetContent(int from, int max, string sortExp, string tagName, ContentStatus? status, Guid[] parentIDs, params IMetaSearchInfo[] filter);
        public abstract IList GetContent(int from, int max, string sortExp, string tagName, ContentStatus? status, string itemInfo, Guid[] parentIDs, params IMetaSearchInfo[] filter);
        public abstract IList GetContent(int from, int max, string sortExp, string tagName, ContentStatus? status, string itemInfo, SearchCondition itemInfoCondition, Guid[] parentIDs, params IMetaSearchInfo[] filter);
        public abstract IContent GetContent(string url);
        public abstract int ContentCount(ContentStatus? status, Guid[] parentIDs, params IMetaSearchInfo[] filter);
        public abstract int ContentCount(ContentStatus? status, Guid[] parentIDs, Guid tagId, params IMetaSearchInfo[] filter);
        public abstract IThumbnail AddThumbnail(IContent content, byte[] thumbData, string mimeType, string extension, string name, bool deleteExistingThumbnails);
        public abstract void SaveThumbnail(IThumbnail thumbnail);
        public abstract IComment CreateComment(IContent item);
        public abstract void DeleteComment(Guid ID);
        public abstract void DeleteComment(IComment comment);
        public abstract IComment GetComment(Guid ID);
        public abstract IList GetComments(Guid itemId, bool showVisible, string sortExp);
        public abstract IList GetComments(Guid itemId, bool showVisible, string sortExp, string userName, out int unreadComments);
        public abstract IList GetComments(string sortExp, int startRowIndex, int maximumRows, string filterExp);
        public abstract IList GetComments(string sortExp, int startRowIndex, int maximumRows);
        public abstract void SaveComment(IComment comment);
        public abstract void MarkCommentAsRead(IComment comment, string userName);
        public abstract void MarkCommentsAsRead(IList<IComment> comments, string userName);
        public abstract void MarkCommentAsUnread(IComment comment, string userName);
        public abstract void MarkCommentsAsUnread(IList<IComment> comments, string userName);
        public abstract ICategory CreateCategory();
        public abstract ICategory CreateCategory(string categoryName);
        public abstract void SaveCategory(ICategory category);
        public abstract void DeleteCategory(Guid categoryId);
        public abstract void DeleteCategory(ICategory category);
        public abstract ICategory GetCategory(Guid categoryId);
        public abstract ICategory GetCategory(string categoryName);
        public abstract IList GetCategories(int from, int max, string sortExp);
        public abstract IList GetCategories(string owner);
        public abstract IList GetCategoriesTree(ICategory rootCategory);
        public abstract IList GetCategoriesTreeReverse(ICategory childCategory);
        public abstract IList GetCategories(int from, int max, string sortExp, bool calculateContentCount, bool includeZeroContentCategories);
        public abstract void UpdateCategory(Guid categoryId, string categoryName);
        public abstract ITag CreateTag();
        public abstract ITag CreateTag(string tagName);
        public abstract void SaveTag(ITag tag);
        public abstract void TagContent(Guid contentId, List<string> tags);
        public abstract void TagContent(Guid contentId, List<string> tagNames, string owner);
        public abstract void DetachTagsFromContent(Guid contentId);
        public abstract ITag GetTag(Guid tagId);
        public abstract ITag GetTag(string tagName);
        public abstract IList GetTags();
        public abstract IList GetTags(string sortExpression);
        public abstract IList GetTags(int startIndex, int maximumRows, string sortExpression);
        public abstract IList GetTags(string owner, string sortExpression, bool includeZeroContentTags);
        public abstract IList GetTags(Guid contentId);
        public abstract void DeleteTag(Guid tagId);
        public abstract void DeleteTag(ITag tag);
        public abstract IRating CreateRating(Guid itemId);
        public abstract void SaveRating(IRating rating);
        public abstract IRating GetRating(Guid itemId);
        public abstract void DeleteRating(Guid itemId);
        public abstract void DeleteRating(IRating rating);
    }
}

namespace Telerik.Cms.Engine.Configuration
{
    /// <summary>The engine's streaming settings, shared and changeable at run time.</summary>
    public class StreamingSettings
    {
        public long StreamingChunkSize { get; set; } = 65536;
        public bool StreamingIsEnabled { get; set; } = true;
        public string StreamingProviderName { get; } = "Nolics";
    }

    public static class ConfigHelper
    {
        public static readonly StreamingSettings Handler = new StreamingSettings();
    }
}

namespace Telerik.Cms.Engine.SpamProtector
{
    /// <summary>
    /// Stands in for the outside spam-reporting web service: it accepts every submission and
    /// keeps it in Submissions.
    /// </summary>
    public class Protector : IDisposable
    {
        public static readonly List<string[]> Submissions = new List<string[]>();

        public void SubmitSpam(string webSite, string author, string text)
        {
            lock (Submissions) Submissions.Add(new[] { webSite, author, text });
        }

        public void Dispose() { }
    }
}

namespace Telerik.Cms.Engine.Streaming
{
    public interface IStreamableContent
    {
        string StreamingProviderName { get; set; }
        IStreamingContentProvider StreamingProvider { get; }
    }

    public interface IStreamingContentProvider
    {
        DownloadStream GetDownloadStream(IStreamableContent content);
        UploadStream GetUploadStream(IStreamableContent content);
        void DeleteContent(IStreamableContent content);
    }

    public interface IChunkContentProvider
    {
        long ChunkSize { get; set; }
        IChunkInfo CreateChunkInfo(Guid contentID);
        IChunkInfo CreateChunkInfo(IContent contentToAttachTo);
        IChunkInfo GetChunkInfo(Guid contentID);
        IChunkInfo GetChunkInfo(IContent content);
        void DeleteChunkInfo(IChunkInfo chunkInfoToDelete);
        void SaveChunkInfo(IChunkInfo chunkToSave);
        IChunkInfo QueryChunkInfo(IContent content);
        IChunkInfo QueryChunkInfo(Guid contentID);
        IChunkData QueryChunkData(IContent contentAttachedTo, int ordinal);
        IChunkData QueryChunkData(Guid contentID, int ordinal);
        IChunkData CreateChunkData(Guid contentID, int ordinal);
        IChunkData CreateChunkData(IContent contentToAttachTo, int ordinal);
        IChunkData GetChunkData(IContent contentAttachedTo, int ordinal);
        IChunkData GetChunkData(Guid contentID, int ordinal);
        void DeleteChunkData(IChunkData dataToDelete);
        void SaveChunkData(IChunkData data);
    }

    /// <summary>A read-only stream of a content item's data.</summary>
    public abstract class DownloadStream : Stream
    {
        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return false; } }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }

    /// <summary>A write-only stream into a content item's data.</summary>
    public abstract class UploadStream : Stream
    {
        public override bool CanRead { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }
}

namespace Telerik.Cms.Engine.Caching
{
    // Nothing of this namespace is used; GCSql2005Builder.cs imports it, so it must exist.
    internal static class NamespaceMarker { }
}
