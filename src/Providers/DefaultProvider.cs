/*
 * Implements the content provider on an object-relational mapper. It stores content items with
 * per-language versions, and it searches and counts their meta-data. It also keeps comments with
 * read state, categories, tags, ratings, thumbnails and name/value variables, all scoped by the
 * application name set in Initialize. Writes share one pattern: an item already in a Transaction
 * reuses it, otherwise a new Transaction creates or joins it, and Commit persists it; Create*
 * methods leave their transaction open and Get* methods join loaded items to a fresh one, so a
 * later Save* or Delete* finds it through CurrentTransaction. Searches take hand-built SQL counts
 * when the ORM provider is a SQLDataProvider, a MetaDataQuery when it supports dynamic fields, and
 * otherwise per-filter queries intersected in memory. Initialize must run first: it sets the
 * application and ORM provider, compares the stored schema version with the assembly build number,
 * and upgrades and migrates the database when they differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Runtime.CompilerServices;

using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

using Telerik;
using Telerik.Caching;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Configuration;
using Telerik.Cms.Engine.Streaming;
using Telerik.DataAccess;
using Telerik.Web;


namespace Telerik.Cms.Engine.Data.Providers
{
    /// <summary>
    /// A <see cref="IContentProvider"/> Default implementation.
    /// </summary>
    public class DefaultProvider : ContentProviderBase, IEventExecute, IPublishingProvider
    {
        /// <summary>
        /// Runs once per application domain, before the first instance is created or any static
        /// member is used, so the content URL service is registered under "ContentService" once,
        /// however many providers are configured.
        /// </summary>
        static DefaultProvider()
        {
            UrlServices.RegisterService("ContentService", new ContentUrlService());
		}

        /// <summary>
        /// Backing delegate for the Executing event; the Synchronized add and remove accessors
        /// change it, and OnExecuting calls it only when it is not null and events are requested.
        /// </summary>
        private EventHandler<Telerik.ExecutingEventArgs> executing;
        /// <summary>
        /// Backing delegate for the Executed event, changed only through the Synchronized accessors
        /// and called by OnExecuted under the same conditions as Executing.
        /// </summary>
        private EventHandler<ExecutedEventArgs> executed;

        /// <summary>
        /// Application name read by ApplicationHelper in Initialize; every query and every created
        /// item is scoped by it, and it stays null until Initialize has run.
        /// </summary>
        private string app;
        /// <summary>
        /// ORM data provider set in Initialize from the connection string name. Save and Delete
        /// methods refuse items whose Provider differs from it, and its concrete type
        /// (SQLDataProvider, OracleProvider, IDynamicFields, IDynamicINFields,
        /// IReverseConditionPriority) selects which search, count and placeholder path the other
        /// methods take.
        /// </summary>
        protected OdbDataProvider odbProvider;

        /// <summary>
        /// Gets the application for the current media provider.
        /// </summary>
        public override string Application
        {
            get
            {
                return this.app;
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether the provider should save the content as TextContent objects or not.
        /// </summary>
        public override bool SupportsLocalization
        {
            get
            {
                // Always true: content is stored as one ContentVersion per language, and most
                // reads filter by the LCID of the current culture.
                return true;
            }
        }

        /// <summary>
        /// Sets some information in a 'data storage' to be persisted between the sessions.
        /// </summary>
        /// <param name="name">The name of the variable, that later on would be used to retrieve the information.</param>
        /// <param name="value">The information that to be stored under the given name.</param>
        public override void SetVariable(string name, string value)
        {
            // Forwards with global false, so the value is stored under this provider's application
            // name and is invisible to other applications.
            SetVariable(name, value, false);
        }

        /// <summary>
        /// Sets some information in a 'data storage' to be persisted between the sessions. This information can be shared across the application or just being local for the given application.
        /// </summary>
        /// <param name="name">The name of the variable, that later on would be used to retrieve the information.</param>
        /// <param name="value">The information that to be stored under the given name.</param>
        /// <param name="global">True if the information is supposed to be shared by all applications, false if not and the variable will be available to the current application only.</param>
        public override void SetVariable(string name, string value, bool global)
        {
            // Locks the instance so that the load, the create-or-join decision and the commit are
            // not interleaved with another call on this provider; without it two callers setting a
            // new name together could both find it missing and both try to create it.
            lock (this)
            {
                Transaction tran = new Transaction();
                Variable v = new Variable();
                // Global variables use the fixed application value "_" in place of the provider's
                // application, so every application sharing the database reads and writes the same
                // row. Example: SetVariable("SchemaVersion", v, true) is stored under the key
                // ("_", "SchemaVersion").
                v.Application = global ? "_" : this.app;
                v.Name = name;

                // The probe object carries the (Application, Name) key; LoadByPrimaryKey goes
                // through the current data cache and gives null when no such variable exists yet.
                Variable loadedVar = v.LoadByPrimaryKey(this.odbProvider, ObDataCache.Current) as Variable;
                if (loadedVar == null)
                {
                    // A new variable is registered for insert in the new transaction; the
                    // assignment inside the call makes loadedVar the same object, so the Value set
                    // below is written with the insert.
                    tran.Create(loadedVar = v, this.odbProvider);
                }
                else
                {
                    // An existing variable is joined to the transaction so that the change to
                    // Value made below is written by Commit.
                    tran.Join(loadedVar);
                }

                loadedVar.Value = value;

                // Commit writes either the insert or the update; nothing here catches its
                // exceptions, so a failed write reaches the caller.
                tran.Commit();
            }
        }

        /// <summary>
        /// Retrieves some information from the 'data store' for the current application.
        /// </summary>
        /// <param name="name">The name of the variable, that is supposed to hold the needed information.</param>
        /// <returns>The information that was previously stored under the given name. An <see cref="String.Empty"/>, if the variable does not exist.</returns>
        public override string GetVariable(string name)
        {
            return GetVariable(name, false);
        }

        /// <summary>
        /// Retrieves some information from the 'data store'. This information can be common for all applications or it can be just local for the given application.
        /// </summary>
        /// <param name="name">The name of the variable, that is supposed to hold the needed information.</param>
        /// <param name="global">True if the information is shared by all applications, false if the variable is specific only for the current application.</param>
        /// <returns>The information that was previously stored under the given name. An <see cref="String.Empty"/>, if the variable does not exist.</returns>
        public override string GetVariable(string name, bool global)
        {
            lock (this)
            {
                Variable v = new Variable();
                // Uses the same "_" application key as SetVariable for global variables, so global
                // reads see global writes from any application.
                v.Application = global ? "_" : this.app;
                v.Name = name;

                Variable loadedVar = (Variable)v.LoadByPrimaryKey(this.odbProvider, ObDataCache.Current);

                if (loadedVar != null)
                {
                    return loadedVar.Value;
                }
                else
                {
                    // A missing variable reads as an empty string, never null. Initialize passes
                    // this value to int.Parse, which throws on it, and that leads to a schema
                    // upgrade.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Runs predicate on every item inside one new transaction, so all changes are written by a
        /// single Commit at the end. The predicate's boolean result is not read; it is called only
        /// for its changes to the item. Items must implement IOdbClass and be castable to T, or the
        /// loop throws before anything is committed.
        /// </summary>
        public override void BulkUpdate<T>(System.Collections.IList list, Predicate<T> predicate)
        {
            Transaction tran = new Transaction();
            foreach (IOdbClass item in list)
            {
                // An item still held by another transaction leaves it first, so that only tran
                // tracks the item when Commit runs.
                if (item.CurrentTransaction != null)
                {
                    item.CurrentTransaction.Leave(item);
                }
                tran.Join(item);
                // The predicate runs after the join, so every change it makes to the item is
                // tracked by tran and written by the Commit below.
                predicate((T)item);
            }

            tran.Commit();
        }

        /// <summary>
        /// Same as the two-argument overload, except that update selects the items: only those for
        /// which it returns true leave their transaction, join the new one and are passed to
        /// predicate. The others stay untouched in whatever transaction held them. Example: of
        /// three items where update is true only for the second, one item is changed and committed.
        /// </summary>
        public override void BulkUpdate<T>(IList list, IsForUpdate<T> update, Predicate<T> predicate)
        {
            Transaction tran = new Transaction();
            foreach (IOdbClass item in list)
            {
                if (update((T)item))
                {
                    if (item.CurrentTransaction != null)
                    {
                        item.CurrentTransaction.Leave(item);
                    }
                    tran.Join(item);
                    predicate((T)item);
                }
            }

            tran.Commit();
        }

        /// <summary>
        /// Marks every item of list for deletion in one new transaction, and Commit removes them
        /// together; DeleteCategory uses it for a category and all its descendants. Each item
        /// leaves the transaction it was in, so only tran holds it when Commit runs.
        /// </summary>
        public override void BulkDelete(System.Collections.IList list)
        {
            Transaction tran = new Transaction();
            foreach (IOdbClass item in list)
            {
                if (item.CurrentTransaction != null)
                {
                    item.CurrentTransaction.Leave(item);
                }
                tran.Delete(item);
            }

            tran.Commit();
        }

        /// <summary>
        /// Reports each comment to the SpamProtector and then deletes it through DeleteComment,
        /// which commits each delete on its own. Any exception for one comment, from reporting or
        /// from deleting, is discarded by the empty catch and the loop moves to the next one, so a
        /// batch can end with some comments deleted and others still stored.
        /// </summary>
        public override void BulkSpam(List<IComment> comments)
        {
            foreach (IComment item in comments)
            {
				try
				{
					// A Protector is created and disposed for each comment, inside the try, so a
					// failure to create one also only skips that comment.
					using (Telerik.Cms.Engine.SpamProtector.Protector protector = new Telerik.Cms.Engine.SpamProtector.Protector())
					{
						protector.SubmitSpam(item.WebSite, item.Author, item.Text);
					}
					// The delete follows SubmitSpam, so a comment whose submission threw is
					// neither reported nor deleted.
					this.DeleteComment(item);
				}catch{}				
            }
        }

        /// <summary>
        /// Deletes only the items for which update returns true, all in one new transaction
        /// committed at the end; items that already belong to a transaction leave it first so the
        /// delete is tracked by tran.
        /// </summary>
        public override void BulkDelete<T>(IList list, IsForUpdate<T> update)
        {
            Transaction tran = new Transaction();
            foreach (IOdbClass item in list)
            {
                if (update((T)item))
                {
                    if (item.CurrentTransaction != null)
                    {
                        item.CurrentTransaction.Leave(item);
                    }
                    tran.Delete(item);
                }
            }

            tran.Commit();
        }

        /// <summary>
        /// Creates an IContent object.
        /// </summary>
        /// <returns>Returns the newly created object.</returns>
        public override IContent CreateContent(string mimeType)
        {
            // Forwards with Guid.Empty as the ID; callers that need a chosen ID use the
            // two-argument overload.
            return this.CreateContent(mimeType, Guid.Empty);
        }

        /// <summary>
        /// Creates an IContent object.
        /// </summary>
        /// <returns>Returns the newly created object.</returns>
        public override IContent CreateContent(string mimeType, Guid id)
        {
            // A null or empty MIME type is refused before the lock is taken or any transaction
            // opened.
            if (String.IsNullOrEmpty(mimeType))
            {
                throw new ArgumentNullException(mimeType);
            }

            lock (this)
            {
                // The transaction is not committed here: the content is returned registered for
                // insert, and SaveContent reuses the item's open transaction through
                // CurrentTransaction and commits it.
                Transaction transaction = new Transaction();
				CmsContentBase content = new CmsContentBase();
                content.ID = id;
                content.MimeType = mimeType;
                content.Application = this.Application;
                // The base record and its first language version both take the LCID of the current
                // culture, so reads filtered by that culture find the new item.
                content.LangID = this.GetCurrentCulture().LCID;
                transaction.Create(content, this.odbProvider);

                // The language version is created in the same transaction as the base record, so
                // one Commit writes both.
                content.CreateLanguageVersion(this.GetCurrentCulture().LCID, transaction);

                return content;
            }
        }

        /// <summary>
        /// Persists the content.
        /// </summary>
        /// <param name="content">The content to save.</param>
        public override void SaveContent(IContent content, bool fireEvents)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

			lock (this)
            {
                CmsContentBase castedContent = null;

				// Content of another IContent type is copied into a CmsContentBase by
				// SetContentBase, which loads the stored item with the same ID or creates a new
				// one, then copies Content and the value of every meta key.
				if (!(content is CmsContentBase))
                {
                    castedContent = SetContentBase(content);
                }
                else
                {
                    castedContent = (CmsContentBase)content;
                }

				IOdbClass odbItem = castedContent;
                // Only items bound to this provider's ORM provider can be saved; an item loaded
                // through another provider instance throws InvalidOperationException.
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                // If the item is already in a transaction, as after CreateContent or a GetContent
                // that joined it, that transaction is reused, so every change pending on it goes
                // out with the one Commit below.
                Transaction tran = odbItem.CurrentTransaction;

                if (tran == null)
                {
                    tran = new Transaction();
                    // A transient item has never been stored, so it is registered for insert; any
                    // other state is joined for update.
                    if (odbItem.CurrentState == OdbObjectStates.Transient)
                    {
                        tran.Create(odbItem, this.odbProvider);
                    }
                    else
                    {
                        tran.Join(odbItem);
                    }
                }

                if (fireEvents)
                {
                    // With events requested, an EventExecuteController is constructed for the item
                    // before Commit, given the provider, the item, its ID, the IContent type and
                    // the name "Content".
                    new EventExecuteController(this, odbItem, content.ID, typeof(IContent), "Content");
                }
                else
                {
                    // With events off, only the current language version is flagged as a silent
                    // change before Commit.
                    castedContent.ContentVersion.isSilentChange = true;
                }

                // proccess all language versions of the content
				if (castedContent.NeedToUpdateAllVersions)
                {
                    // When the content reports that all versions need updating, each language
                    // version is joined to the same transaction so Commit writes them together
                    // with the base item.
                    castedContent.ContentVersions.ForEach(delegate(ContentVersion cv)
                    {
                        tran.Join(cv);
                    });
                }

                // A single Commit writes the base item, any joined versions and whatever else the
                // reused transaction already held.
                tran.Commit();

            }
        }

        /// <summary>
        /// Deletes a content.
        /// </summary>
        /// <param name="content">The content to be deleted.</param>
        public override void DeleteContent(IContent content, bool fireEvents)
        {
            #region Argument validation
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            // Unlike SaveContent, other IContent implementations are not converted here; they
            // throw NotSupportedException with the type name.
            CmsContentBase casted = content as CmsContentBase;
            if (casted == null)
            {
                throw new System.NotSupportedException(String.Format(Telerik.Cms.Engine.Data.Resources.Messages.NotSupportedType, content.GetType().Name));
            }
            #endregion

            lock (this)
            {
                IOdbClass odbItem = (IOdbClass)casted;
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                Transaction tran = odbItem.CurrentTransaction;

                if (tran == null)
                {
                    tran = new Transaction();
                    tran.Join(odbItem);
                }

                // Delete only marks the item; the row is removed by Commit below, after the event
                // controller has been constructed.
                casted.Delete();
                if (fireEvents)
                {
                    new EventExecuteController(this, odbItem, content.ID, typeof(IContent), "Content");
                }

                tran.Commit();
            }
        }

        /// <summary>
        /// Retrieves an IContent object by ID from the persistent storage.
        /// </summary>
        /// <param name="id">The ID of the content to retrieve.</param>
        /// <returns>The Content object.</returns>
        public override IContent GetContent(Guid id)
        {
            // Forwards with a null itemInfo, so the lookup leaves ItemInfo unset on the probe
            // object.
            return this.GetContent(id, (string)null);
        }

        /// <summary>
        /// Retrieves an IContent object by ID from the persistent storage
        /// with the current application cultureInfo.
        /// </summary>
        /// <param name="id">The ID of the content to retrieve.</param>
        /// <returns>The Content object.</returns>
        public override IContent GetContentWithCurrentlLanguage(Guid id)
        {
            lock (this)
            {
                // An empty ID returns null without querying, and without building any query.
                if (id == Guid.Empty)
                {
                    return null;
                }

                ContentQuery query = new ContentQuery();
                query.Provider = this.odbProvider;
                ContentVersionQuery cvQuery = new ContentVersionQuery();
                cvQuery.Provider = query.Provider;
                // The "Localization" group is the one set on every ContentVersion query in this
                // provider that filters by culture.
                cvQuery.Group = "Localization";

                cvQuery.AndCondition("Application", QueryCondition.Equal, this.Application);
                cvQuery.AndCondition("LangID", QueryCondition.Equal, this.GetCurrentCulture().LCID);
                cvQuery.AndCondition("ID", QueryCondition.Equal, id);
                cvQuery.OrderBy = "DateModifiedLoc DESC";
                cvQuery.LoadAll();

                cvQuery.ForEach(delegate(ContentVersion cv)
                {
                    query.Add(cv.ContentBase);
                });

                // Each matching version adds its ContentBase, and the result is returned only when
                // exactly one version matched: no match and several matches both give null.
                if (query.Count == 1)
                {
                    return query[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Retrieves an IContent object by ID from the persistent storage and its ItemInfo is equal to the provided.
        /// </summary>
        /// <param name="id">The ID of the content to retrieve.</param>
        /// <returns>The Content object.</returns>
        public override IContent GetContent(Guid id, string itemInfo)
        {
            lock (this)
            {
                if (id == Guid.Empty)
                {
                    return null;
                }

                // The probe carries the key values ID, Application and, only when given, ItemInfo;
                // LoadByPrimaryKey returns the stored item or null, which is returned as is.
                CmsContentBase content = new CmsContentBase();
                content.ID = id;
                if (itemInfo != null)
                {
                    content.ItemInfo = itemInfo;
                }
                content.Application = this.Application;

                content = content.LoadByPrimaryKey(this.odbProvider, ObDataCache.Current) as CmsContentBase;

                if (content != null)
                {
                    IOdbClass odbItem = content;
                    // A loaded item not yet in a transaction is joined to a new one, so
                    // SaveContent or DeleteContent later reuse it through CurrentTransaction
                    // instead of opening another.
                    if (odbItem.CurrentTransaction == null)
                    {
                        new Transaction().Join(odbItem);
                    }
                }

                return content;
            }
        }

        /// <summary>
        /// Retrieves  IContent records from the persistent storage, starting from the given index and retrieving no more than <see cref="max"/> records.
        /// This is the overload to use when you search for a combination of more than one named property.
        /// </summary>
        /// <param name="from">The index from which to start reading records.</param>
        /// <param name="max">The max amount of records to retrieve. Set this to 0 to retrieve all available records.</param>
        /// <param name="sortExp">A string, specifing one or more properties, on which to sort the retrieved records. Delimit the names by a comma.</param>
        /// <param name="status">The current status of the content item. Specify null if you do not want to impose any restrictions on the status properties.</param>
        /// <param name="filter">A list of named properties on which to search for.</param>
        /// <returns>A collection of Content objects.</returns>
        public override IList GetContent(int from, int max, string sortExp, string tagName, ContentStatus? status, Guid[] parentIDs, params IMetaSearchInfo[] filter)
        {
            // Forwards with a null itemInfo. The next overload adds an Equal comparison, and the
            // item-info check then adds no condition, because the value is null and the condition
            // is neither IsNull nor IsNotNull.
            return this.GetContent(from, max, sortExp, tagName, status, (string)null, parentIDs, filter);
        }

        /// <summary>
        /// Retrieves  IContent records from the persistent storage, starting from the given index and retrieving no more than <see cref="max"/> records.
        /// This is the overload to use when you search for a combination of more than one named property.
        /// </summary>
        /// <param name="from">The index from which to start reading records.</param>
        /// <param name="max">The max amount of records to retrieve. Set this to 0 to retrieve all available records.</param>
        /// <param name="sortExp">A string, specifing one or more properties, on which to sort the retrieved records. Delimit the names by a comma.</param>
        /// <param name="status">The current status of the content item. Specify null if you do not want to impose any restrictions on the status properties.</param>
        /// <param name="filter">A list of named properties on which to search for.</param>
        /// <returns>A collection of Content objects.</returns>
        public override IList GetContent(int from, int max, string sortExp, string tagName, ContentStatus? status, string itemInfo, Guid[] parentIDs, params IMetaSearchInfo[] filter)
        {
            // Defaults the item-info comparison to Equal.
            return this.GetContent(from, max, sortExp, tagName, status, itemInfo, SearchCondition.Equal, parentIDs, filter);
        }

        /// <summary>
        /// Chooses among several ways of loading content, each returning a ContentQuery of
        /// CmsContentBase items. With a sort or a filter, a provider with IDynamicFields runs a
        /// MetaDataQuery (with tag filtering and paging done here when a tag is given). Another
        /// provider with filters intersects per-filter results in memory, sorts and pages them, and
        /// with only a sort it reads current-culture versions. With neither sort nor filter, it
        /// reads versions filtered by application, culture, status, item info, parents and tag,
        /// newest first.
        /// </summary>
        public override IList GetContent(int from, int max, string sortExp, string tagName, ContentStatus? status, string itemInfo, SearchCondition itemInfoCondition, Guid[] parentIDs, params IMetaSearchInfo[] filter)
        {
            bool inVariantCulture = false;
            // A first filter whose value is the text "InVariantCulture" in any letter case is a
            // flag, not a search: the whole filter array is dropped, and only the branch without
            // sort or filter uses the flag to leave out the culture condition. Other filters
            // passed alongside it are dropped too.
            if (filter != null && filter.Length > 0 && filter[0].Value != null)
            {
                if (filter[0].Value.ToString().Equals("InVariantCulture", StringComparison.OrdinalIgnoreCase))
                {
                    inVariantCulture = true;
                    filter = null;
                }
            }

            lock (this)
            {
                ContentQuery query = new ContentQuery();

                query.Provider = this.odbProvider;

                // sortExp must not be null, as Trim is called on it without a check; an empty
                // string is allowed.
                sortExp = sortExp.Trim();
                if (!string.IsNullOrEmpty(sortExp))
                {
                    // A sort of the form "field direction" is kept only when field is a known meta
                    // key; otherwise it becomes empty. Example: "Title DESC" stays if MetaKeys
                    // contains Title, while "Foo ASC" is cleared. A single word with no space is
                    // kept without any check.
                    int i = sortExp.IndexOf(' ');
                    if (i > 0 && !this.MetaKeys.ContainsKey(sortExp.Substring(0, i)))
                    {
                        sortExp = string.Empty;
                    }
                }

                // A sort or a filter needs meta-data values, so such requests take the meta-data
                // paths; a plain listing goes to the else branch at the end.
                if ((!string.IsNullOrEmpty(sortExp) || (filter != null && filter.Length > 0)))
                {

                    // Providers with dynamic field support run the whole meta-data search as one
                    // query through LoadQuery.
                    if (odbProvider is IDynamicFields)
                    {
                        if (string.IsNullOrEmpty(tagName))
                        {
                            // Without a tag, LoadQuery itself applies from and max, and each
                            // meta-data row found adds its ContentBase to the result.
                            MetaDataQuery meta = LoadQuery(true, from, max, sortExp, status, parentIDs, filter);

                            meta.ForEach(delegate(MetaData md)
                                {
                                    query.Add(md.ContentBase);
                                });

                            return query;
                        }

                        // With a tag, every matching row is loaded (from 0, max 0) and paging is
                        // done below, because only rows whose content carries the tag count toward
                        // from and max.
                        MetaDataQuery metaTag  = LoadQuery(true, 0, 0, sortExp, status, parentIDs, filter);

                        Tag tag = (Tag)this.GetTag(tagName);
                        if (tag != null)
                        {
                            // IDs of all content linked to the tag, collected once so each
                            // meta-data row can be checked against them.
                            List<Guid> taggedContentIds = new List<Guid>();
                            foreach (TaggedContent tc in tag.TaggedContent)
                            {
                                taggedContentIds.Add(tc.ContentID);
                            }

                            int counter = 0;
                            
                            metaTag.ForEach(delegate(MetaData md)
                            {
                                if (taggedContentIds.Contains(md.ContentID))
                                {
                                    // counter numbers the tagged matches in query order. Rows from
                                    // index from onward are added until max items are in the
                                    // result, and from 0 with max 0 keeps every match. Example:
                                    // from 5 and max 3 skip tagged matches 0 to 4 and add matches
                                    // 5, 6 and 7.
                                    if ((counter >= from && query.Count < max) || (from == 0 && max == 0))
                                    {
                                        query.Add(md.ContentBase);
                                    }
                                    counter++;
                                }
                            });
                        }
                        else{
                            // An unknown tag name gives an empty result.
                            return query;
                        }
                        return query;
                    }

                    // Without dynamic fields, each filter is queried alone and LoadQuerySlow keeps
                    // the items found by all of them; the result is then sorted and paged in
                    // memory.
                    if (filter != null && filter.Length > 0)
                    {
                        this.LoadQuerySlow(query, status, parentIDs, filter);
                        this.Sort(query, sortExp);
                        // Paging applies only when from or max is positive; max 0 with a positive
                        // from means from that index to the end. Example: 25 matches with from 20
                        // and max 10 copy indexes 20 to 24 into a new query.
                        if (from > 0 || max > 0)
                        {
                            ContentQuery paginationQuery = new ContentQuery();
                            paginationQuery.Provider = query.Provider;
                            if (max == 0)
                            {
                                max = query.Count;
                            }
                            for (int i = from; (i < from + max) && (i < query.Count); i++)
                            {
                                paginationQuery.Add(query[i]);
                            }
                            query = paginationQuery;
                        }
                    }
                    // No filter
                    else
                    {
                        // With a sort but no filter on this kind of provider, current-culture
                        // versions are read with an order that comes from DateModifiedLoc, newest
                        // first.
                        ContentVersionQuery cvQuery = new ContentVersionQuery();
                        cvQuery.Provider = query.Provider;
                        cvQuery.Group = "Localization";

                        cvQuery.AndCondition("Application", QueryCondition.Equal, this.Application);
                        cvQuery.AndCondition("LangID", QueryCondition.Equal, this.GetCurrentCulture().LCID);
                        if (status.HasValue)
                        {
                            cvQuery.AndCondition("Status", QueryCondition.Equal, status.Value);
                        }
                        // An item-info condition is added when a value is given for a comparing
                        // condition, and always for IsNull or IsNotNull, which need no value.
                        // Example: a null itemInfo with Equal adds nothing, while IsNull adds a
                        // contentBase.ItemInfo IS NULL condition whatever itemInfo holds.
                        if (itemInfoCondition != SearchCondition.IsNull && itemInfoCondition != SearchCondition.IsNotNull && itemInfo != null || itemInfoCondition == SearchCondition.IsNull || itemInfoCondition == SearchCondition.IsNotNull)
                        {
                            cvQuery.AndCondition("contentBase.ItemInfo", this.SearchConditionToQueryCondition(itemInfoCondition), itemInfo);
                        }
                        cvQuery.OrderBy = "DateModifiedLoc DESC";
                        // Load is given the end row and then the start row: from 20 and max 10
                        // pass 30 and 20.
                        cvQuery.Load(from + max, from);
                        cvQuery.ForEach(delegate(ContentVersion cv)
                        {
                            query.Add(cv.ContentBase);
                        });
                    }


                    return query;
                }
                else
                {
                    ContentVersionQuery cvQuery = new ContentVersionQuery();
                    cvQuery.Provider = query.Provider;
                    cvQuery.Group = "Localization";

                    cvQuery.AndCondition("Application", QueryCondition.Equal, this.Application);
                    // The culture condition is left out only when the InVariantCulture flag was
                    // given, so versions of every language are returned.
                    if (!inVariantCulture)
                        cvQuery.AndCondition("LangID", QueryCondition.Equal, this.GetCurrentCulture().LCID);
                    if (status.HasValue)
                    {
                        cvQuery.AndCondition("Status", QueryCondition.Equal, status.Value);
                    }
                    if (itemInfoCondition != SearchCondition.IsNull && itemInfoCondition != SearchCondition.IsNotNull && itemInfo != null || itemInfoCondition == SearchCondition.IsNull || itemInfoCondition == SearchCondition.IsNotNull)
                    {
                        cvQuery.AndCondition("contentBase.ItemInfo", this.SearchConditionToQueryCondition(itemInfoCondition), itemInfo);
                    }
                    if (parentIDs != null && parentIDs.Length > 0)
                    {
                        // One parent is a plain Equal condition. Several parents need
                        // IDynamicINFields: contentBase.ParentID is declared to the provider as a
                        // Guid field, and the value is one quoted, comma-separated list such as
                        // 'g1','g2' passed as a single Equal value.
                        if (parentIDs.Length == 1)
                        {
                            cvQuery.AndCondition("contentBase.ParentID", QueryCondition.Equal, parentIDs[0]);
                        }
                        else if(odbProvider is IDynamicINFields){

                            Dictionary<string, Type> fields = new Dictionary<string, Type>();
                            fields.Add("contentBase.ParentID", typeof(Guid));
                            ((IDynamicINFields)odbProvider).Fields = fields;
                        
                            StringBuilder builder = new StringBuilder();
                            for (int i = 0; i < parentIDs.Length; i++)
                            {
                                builder.Append("'");
                                builder.Append(parentIDs[i]);
                                builder.Append("'");
                                if (i < parentIDs.Length - 1)
                                {
                                    builder.Append(",");
                                }
                            }
                            cvQuery.AndCondition("contentBase.ParentID", QueryCondition.Equal, builder.ToString());
                        }
                        else
                        {
                            // Providers without IDynamicINFields cannot take several parents and
                            // throw NotSupportedException.
                            throw new NotSupportedException("Operation not supported. Provider must implement IDynamicINFields interface.");
                        }
                    }
                    if (!string.IsNullOrEmpty(tagName))
                    {
                        Tag tag = (Tag)this.GetTag(tagName);
                        // Each content ID linked to the tag is added as an OR condition on ID.
                        if (tag != null && tag.TaggedContent.Count > 0)
                        {
                            for (int tagCounter = 0; tagCounter < tag.TaggedContent.Count; tagCounter++)
                            {
                                cvQuery.OrCondition("ID", QueryCondition.Equal, ((ITaggedContent)tag.TaggedContent[tagCounter]).ContentID);
                            }
                        }
                        else
                        {
                            // An unknown tag, or one with no linked content, restricts ID to
                            // Guid.Empty instead of leaving ID unconstrained.
                            cvQuery.AndCondition("ID", QueryCondition.Equal, Guid.Empty);
                        }
                    }

                    cvQuery.OrderBy = "DateModifiedLoc DESC";
                    cvQuery.Load(from + max, from);
                    cvQuery.ForEach(delegate(ContentVersion cv)
                    {
                        query.Add(cv.ContentBase);
                    });

                    return query;

                }
            }
        }

        /// <summary>
        /// Matches the lowercased URL against LoweredUrl, which the upgrade fills with LOWER(Url)
        /// for older rows; url must not be null, as ToLower is called on it. When several items
        /// share the URL the first loaded one is returned, and no match gives null.
        /// </summary>
        public override IContent GetContent(string url)
        {
            lock (this)
            {
                ContentQuery query = new ContentQuery();
                query.Provider = this.odbProvider;
                query.AndCondition("Application", QueryCondition.Equal, this.Application);
                query.AndCondition("LoweredUrl", QueryCondition.Equal, url.ToLower());
                query.LoadAll();
                if (query.Count > 0)
                {
                    return query[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the total number of content records that can be currently selected as IContent.
        /// </summary>
        /// <returns></returns>
        public override int ContentCount(ContentStatus? status, Guid[] parentIDs, params IMetaSearchInfo[] filter)
        {
            // SQL-based ORM providers get a single COUNT(*) statement, with or without filters;
            // every other provider counts in memory through SelectCountSlow.
            if (this.odbProvider is SQLDataProvider)
            {
                if (filter != null && filter.Length > 0)
                {
                    return this.SelectCountOptimized(status, parentIDs, filter);
                }
                return this.SelectCountOptimized(status, parentIDs);
            }

            return this.SelectCountSlow(status, parentIDs, filter);
        }

        /// <summary>
        /// Same split as the overload without a tag; the tag ID adds a join to the tagged-content
        /// table in SQL, or a check against the tag's links in memory.
        /// </summary>
        public override int ContentCount(ContentStatus? status, Guid[] parentIDs, Guid tagId, params IMetaSearchInfo[] filter)
        {
            if (this.odbProvider is SQLDataProvider)
            {
                if (filter != null && filter.Length > 0)
                {
                    return this.SelectCountOptimized(status, parentIDs, tagId, filter);
                }
                
                return this.SelectCountOptimized(status, parentIDs, tagId);
            }

            return this.SelectCountSlow(status, parentIDs, tagId, filter);
        }


        /// <summary>
        /// This method needs to be overridden if the extension is a part of the URL
        /// </summary>
        /// <param name="content">The content whose URL will be extended.</param>
        /// <returns>The content.ExtendedUrl.</returns>
        protected internal virtual string GetContentUrlWithExtension(CmsContentBase content)
        {
            // Returns Url unchanged; subclasses whose URLs carry an extension override this.
            return content.Url;
        }

        /// <summary>
        /// Counts current-culture versions of this application's content joined to their base rows,
        /// optionally by localized status (StatusLoc) and by parent. Only the application name is a
        /// command parameter; the LCID, the status as its integer value and the parent GUIDs are
        /// written into the SQL text.
        /// </summary>
        private int SelectCountOptimized(ContentStatus? status, Guid[] parentIDs)
        {

            SQLDataProvider odp = this.odbProvider as SQLDataProvider;
            Nolics.ORMapper.DataProviders.Connection connection = odp.GetConnection();
            try
            {
                IDbCommand command = connection.CreateCommand();

                StringBuilder build = new StringBuilder();
                // 1.7.2.12: Add Application to join condition
                string joinTable = "SELECT COUNT(*) FROM sf_CmsContentVersion T1 INNER JOIN sf_CmsContentBase T2 ON T1.Application = T2.Application and T1.ID = T2.ID";
                build.Append(" WHERE T1.Application = ");
                // AppendParameter adds the P_app parameter to the command and writes its
                // placeholder with the prefix the database expects.
                this.AppendParameter(build, command, "P_app", DbType.String, app);
                build.Append(" AND T1.LangID = ");
                build.Append(this.GetCurrentCulture().LCID);


                if (status.HasValue)
                {
                    build.Append(" AND T1.StatusLoc = ");
                    build.Append((int)status.Value);
                }

                // One parent becomes ParentID = 'guid' and several become ParentID IN ('g1','g2'),
                // with each GUID in its default string form.
                if (parentIDs != null && parentIDs.Length > 0)
                {
                    if (parentIDs.Length == 1)
                    {
                        build.Append(" AND T2.ParentID = '");
                        build.Append(parentIDs[0]);
                        build.Append("'");
                    }
                    else
                    {
                        build.Append(" AND T2.ParentID IN (");
                        for (int i = 0; i < parentIDs.Length; i++)
                        {
                            build.Append("'");
                            build.Append(parentIDs[i]);
                            build.Append("'");
                            if (i < parentIDs.Length - 1)
                            {
                                build.Append(",");
                            }
                        }
                        build.Append(")");
                    }
                }

                command.CommandText = joinTable + build.ToString();
                // ExecuteScalar returns the count from the first column of the first row; a null
                // result gives 0. The connection is handed back to the provider in finally, also
                // when the command throws.
                object res = command.ExecuteScalar();
                command.Dispose();

                if (res != null)
                {
                    return Convert.ToInt32(res);
                }

                return 0;
            }
            finally
            {
                odp.ReleaseConnection(connection);
            }

        }

        /// <summary>
        /// Counts rows of the meta-data table T1 for this application and culture, narrowed by
        /// status, parent and the filters. The filters are either all ORed on T1, when the first
        /// one's JoinType is Any, or all ANDed with each later condition on its own self-join of
        /// the meta-data table. Keys given more than once with Equal are gathered into one IN list.
        /// </summary>
        private int SelectCountOptimized(ContentStatus? status, Guid[] parentIDs, IMetaSearchInfo[] filter)
        {

            SQLDataProvider odp = this.odbProvider as SQLDataProvider;
            Nolics.ORMapper.DataProviders.Connection connection = odp.GetConnection();
            try
            {
                IDbCommand command = connection.CreateCommand();

                StringBuilder join = new StringBuilder();
                StringBuilder build = new StringBuilder();

                // Status and parent come from the meta-data row itself (Status and CntPrntID), not
                // from the version and base columns used by the overload without filters.
                string joinTable = "SELECT COUNT(*) FROM sf_GCMetaData T1 ";
                build.Append(" WHERE T1.Application = ");
                this.AppendParameter(build, command, "P_app", DbType.String, app);
                build.Append(" AND T1.LangID = ");
                build.Append(this.GetCurrentCulture().LCID);

                if (status.HasValue)
                {
                    build.Append(" AND T1.Status = ");
                    build.Append((int)status.Value);
                }

                if (parentIDs != null && parentIDs.Length > 0)
                {
                    if (parentIDs.Length == 1)
                    {
                        build.Append(" AND T1.CntPrntID = '");
                        build.Append(parentIDs[0]);
                        build.Append("'");
                    }
                    else
                    {
                        build.Append(" AND T1.CntPrntID IN (");
                        for (int i = 0; i < parentIDs.Length; i++)
                        {
                            build.Append("'");
                            build.Append(parentIDs[i]);
                            build.Append("'");
                            if (i < parentIDs.Length - 1)
                            {
                                build.Append(",");
                            }
                        }
                        build.Append(")");
                    }
                }

                if (filter != null && filter.Length > 0)
                {
                    // Only the first filter's JoinType is read, and it decides how every filter
                    // combines. Example: (A, Any) followed by (B, And) still gives (A) OR (B).
                    if (filter[0].JoinType == JoinType.Any)
                    {
                        build.Append(" AND (");
                        // Each OR part names its parameters after its array index, P_k0 and P_p0,
                        // then P_k1 and P_p1, so names never repeat within the command.
                        this.AppendOr(command, build, "T1", filter[0], 0);

                        for (int i = 1; i < filter.Length; i++)
                        {
                            build.Append(" OR ");
                            this.AppendOr(command, build, "T1", filter[i], i);
                        }
                        build.Append(")");
                    }
                    else
                    {
                        int count = 0;
                        // Keys given more than once with Equal are taken out of the
                        // single-condition loop and handled afterwards as IN lists.
                        List<string> list = GetInMetaConditions(filter);

                        foreach (IMetaSearchInfo info in filter)
                        {
                            // If : Check if this condition is marked as IN 
                            if (!list.Contains(info.Key))
                            {
                                // If : Don't create inner join for first table, use the main table
                                if (count == 0)
                                {
                                    // The first condition goes on T1 itself with no join; each
                                    // later one gets alias T2, T3 and so on, and count also
                                    // numbers its parameters.
                                    this.Append(command, null, build, "T1", info, 0);
                                }
                                else
                                {
                                    // Example: filters Author = x, Category = A and Category = B
                                    // give the IN list [Category]; Author goes on T1 with P_k0 and
                                    // P_p0, then the IN part joins T2 with T2.KeyValue = P_k1 and
                                    // T2.ShortText IN ('A','B').
                                    this.Append(command, join, build, "T" + (count + 1).ToString(), info, count);
                                }

                                count++;
                            }
                        }

                        if (list.Count > 0)
                        {
                            foreach (string name in list)
                            {
                                string valueType = string.Empty;
                                StringBuilder values = new StringBuilder();

                                IMetaSearchInfo met = null;
                                foreach (IMetaSearchInfo info in filter)
                                {
                                    if (info.Key == name)
                                    {
                                        met = info;
                                        // Only String and Guid values can form an IN list; single
                                        // quotes inside a value are doubled and the value is
                                        // written into the SQL text, each followed by a comma.
                                        switch (info.ValueType)
                                        {
                                            case MetaValueTypes.String:
                                                {
                                                    valueType = "ShortText";
                                                    values.Append("'");
                                                    values.Append(info.Value.ToString().Replace("'", "''"));
                                                    values.Append("'");
                                                    values.Append(",");
                                                    break;
                                                }
                                            case MetaValueTypes.Guid:
                                                {
                                                    valueType = "GuidValue";
                                                    values.Append("'");
                                                    values.Append(info.Value.ToString().Replace("'", "''"));
                                                    values.Append("'");
                                                    values.Append(",");
                                                    break;
                                                }
                                        }
                                    }
                                }

                                // If there are parameters; otherwise meta key is a category, no need for a join.
                                if (met != null && values.Length > 0)
                                {
                                    // valueType names the column of the last matching entry; the
                                    // trailing comma is trimmed and the IN text goes to Append as
                                    // an inline condition in place of a value parameter.
                                    string value = string.Format(valueType + " IN ({0})", values.ToString().TrimEnd(','));

                                    if (count == 0)
                                    {
                                        this.Append(command, null, build, "T1", met, 0, value);
                                    }
                                    else
                                    {
                                        this.Append(command, join, build, "T" + (count + 1).ToString(), met, count, value);
                                    }
                                    count++;
                                }
                            }
                        }

                    }
                }

                // The SELECT, the joins and the WHERE clause are built separately and concatenated
                // here, so joins added by Append always come before WHERE.
                command.CommandText = joinTable + join.ToString() + build.ToString();
                object res = command.ExecuteScalar();
                command.Dispose();

                if (res != null)
                {
                    return Convert.ToInt32(res);
                }

                return 0;
            }
            finally
            {
                odp.ReleaseConnection(connection);
            }
        }

        /// <summary>
        /// Same count as the first SelectCountOptimized, with an extra join to the tagged-content
        /// table that keeps only versions linked to tagId.
        /// </summary>
        private int SelectCountOptimized(ContentStatus? status, Guid[] parentIDs, Guid tagId)
        {

            SQLDataProvider odp = this.odbProvider as SQLDataProvider;
            Nolics.ORMapper.DataProviders.Connection connection = odp.GetConnection();
            try
            {
                IDbCommand command = connection.CreateCommand();

                StringBuilder build = new StringBuilder();
                string joinTable = "SELECT COUNT(*) FROM sf_CmsContentVersion T1 INNER JOIN sf_CmsContentBase T2 ON T1.Application = T2.Application and T1.ID = T2.ID INNER JOIN sf_CmsTaggedContent T3 ON T2.ID = T3.ContentID";
                build.Append(" WHERE T1.Application = ");
                this.AppendParameter(build, command, "P_app", DbType.String, app);
                build.Append(" AND T1.LangID = ");
                build.Append(this.GetCurrentCulture().LCID);
                // The tag ID is written into the SQL text in quotes, in its default string form,
                // like the parent IDs below.
                build.Append(" AND T3.TagID = '");
                build.Append(tagId);
                build.Append("'");

                if (status.HasValue)
                {
                    build.Append(" AND T1.StatusLoc = ");
                    build.Append((int)status.Value);
                }

                if (parentIDs != null && parentIDs.Length > 0)
                {
                    if (parentIDs.Length == 1)
                    {
                        build.Append(" AND T2.ParentID = '");
                        build.Append(parentIDs[0]);
                        build.Append("'");
                    }
                    else
                    {
                        build.Append(" AND T2.ParentID IN (");
                        for (int i = 0; i < parentIDs.Length; i++)
                        {
                            build.Append("'");
                            build.Append(parentIDs[i]);
                            build.Append("'");
                            if (i < parentIDs.Length - 1)
                            {
                                build.Append(",");
                            }
                        }
                        build.Append(")");
                    }
                }

                command.CommandText = joinTable + build.ToString();
                object res = command.ExecuteScalar();
                command.Dispose();

                if (res != null)
                {
                    return Convert.ToInt32(res);
                }

                return 0;
            }
            finally
            {
                odp.ReleaseConnection(connection);
            }

        }

        /// <summary>
        /// Counts meta-data rows as the filter overload does, with the rows joined to tagged
        /// content for tagId; status and parent come from the meta-data columns.
        /// </summary>
        private int SelectCountOptimized(ContentStatus? status, Guid[] parentIDs, Guid tagId, IMetaSearchInfo[] filter)
        {

            SQLDataProvider odp = this.odbProvider as SQLDataProvider;
            Nolics.ORMapper.DataProviders.Connection connection = odp.GetConnection();
            try
            {
                IDbCommand command = connection.CreateCommand();

                StringBuilder join = new StringBuilder();
                StringBuilder build = new StringBuilder();

                // The tagged-content table uses alias TC, so the self-join aliases T2, T3 and so
                // on added for filters do not clash with it.
                string joinTable = "SELECT COUNT(*) FROM sf_GCMetaData T1 INNER JOIN sf_CmsTaggedContent TC ON T1.ContentID = TC.ContentID";
                build.Append(" WHERE T1.Application = ");
                this.AppendParameter(build, command, "P_app", DbType.String, app);
                build.Append(" AND T1.LangID = ");
                build.Append(this.GetCurrentCulture().LCID);
                build.Append(" AND TC.TagID = '");
                build.Append(tagId);
                build.Append("'");

                if (status.HasValue)
                {
                    build.Append(" AND T1.Status = ");
                    build.Append((int)status.Value);
                }

                if (parentIDs != null && parentIDs.Length > 0)
                {
                    if (parentIDs.Length == 1)
                    {
                        build.Append(" AND T1.CntPrntID = '");
                        build.Append(parentIDs[0]);
                        build.Append("'");
                    }
                    else
                    {
                        build.Append(" AND T1.CntPrntID IN (");
                        for (int i = 0; i < parentIDs.Length; i++)
                        {
                            build.Append("'");
                            build.Append(parentIDs[i]);
                            build.Append("'");
                            if (i < parentIDs.Length - 1)
                            {
                                build.Append(",");
                            }
                        }
                        build.Append(")");
                    }
                }

                if (filter != null && filter.Length > 0)
                {
                    // As in the overload without a tag, the first filter's JoinType decides
                    // between one OR group on T1 and ANDed self-joins.
                    if (filter[0].JoinType == JoinType.Any)
                    {
                        build.Append(" AND (");
                        this.AppendOr(command, build, "T1", filter[0], 0);

                        for (int i = 1; i < filter.Length; i++)
                        {
                            build.Append(" OR ");
                            this.AppendOr(command, build, "T1", filter[i], i);
                        }
                        build.Append(")");
                    }
                    else
                    {
                        int count = 0;
                        // Keys repeated with Equal become IN lists, built below exactly as in the
                        // overload without a tag.
                        List<string> list = GetInMetaConditions(filter);

                        foreach (IMetaSearchInfo info in filter)
                        {
                            // If : Check if this condition is marked as IN 
                            if (!list.Contains(info.Key))
                            {
                                // If : Don't create inner join for first table, use the main table
                                if (count == 0)
                                {
                                    this.Append(command, null, build, "T1", info, 0);
                                }
                                else
                                {
                                    this.Append(command, join, build, "T" + (count + 1).ToString(), info, count);
                                }

                                count++;
                            }
                        }

                        if (list.Count > 0)
                        {
                            foreach (string name in list)
                            {
                                string valueType = string.Empty;
                                StringBuilder values = new StringBuilder();

                                IMetaSearchInfo met = null;
                                foreach (IMetaSearchInfo info in filter)
                                {
                                    if (info.Key == name)
                                    {
                                        met = info;
                                        switch (info.ValueType)
                                        {
                                            case MetaValueTypes.String:
                                                {
                                                    valueType = "ShortText";
                                                    values.Append("'");
                                                    values.Append(info.Value.ToString().Replace("'", "''"));
                                                    values.Append("'");
                                                    values.Append(",");
                                                    break;
                                                }
                                            case MetaValueTypes.Guid:
                                                {
                                                    valueType = "GuidValue";
                                                    values.Append("'");
                                                    values.Append(info.Value.ToString().Replace("'", "''"));
                                                    values.Append("'");
                                                    values.Append(",");
                                                    break;
                                                }
                                        }
                                    }
                                }

                                // If there are parameters; otherwise meta key is a category, no need for a join.
                                if (met != null && values.Length > 0)
                                {
                                    // The trailing comma is trimmed and the IN text replaces the
                                    // value parameter for this key.
                                    string value = string.Format(valueType + " IN ({0})", values.ToString().TrimEnd(','));

                                    if (count == 0)
                                    {
                                        this.Append(command, null, build, "T1", met, 0, value);
                                    }
                                    else
                                    {
                                        this.Append(command, join, build, "T" + (count + 1).ToString(), met, count, value);
                                    }
                                    count++;
                                }
                            }
                        }

                    }
                }

                command.CommandText = joinTable + join.ToString() + build.ToString();
                object res = command.ExecuteScalar();
                command.Dispose();

                if (res != null)
                {
                    return Convert.ToInt32(res);
                }

                return 0;
            }
            finally
            {
                odp.ReleaseConnection(connection);
            }
        }

        private void AppendOr(IDbCommand command, StringBuilder where, string table, IMetaSearchInfo info, int count)
        {
            where.Append("(");
            where.Append(table);
            where.Append(".KeyValue = ");
            this.AppendParameter(where, command, "P_k" + count, DbType.String, info.Key);
            where.Append(" AND ");
            where.Append(table);

            // SetCondition appends the column with its leading dot right after the table alias,
            // then the operator and the value placeholder.
            SetCondition(where, command, info, count);
            where.Append(")");
        }

        /// <summary>
        /// Overload without an inline IN text; the filter value goes into a parameter.
        /// </summary>
        private void Append(IDbCommand command, StringBuilder join, StringBuilder where, string table, IMetaSearchInfo info, int count)
        {
            this.Append(command, join, where, table, info, count, null);
        }

        /// <summary>
        /// When join is given, adds an INNER JOIN of another copy of the meta-data table under
        /// alias table, matched to T1 on application and content ID and limited to the current
        /// culture. The WHERE part then adds the culture and key conditions for that alias and ends
        /// with either the inline text, such as ShortText IN ('A','B'), or a parameter condition
        /// from SetCondition.
        /// </summary>
        private void Append(IDbCommand command, StringBuilder join, StringBuilder where, string table, IMetaSearchInfo info, int count, string inlineQuery)
        {
            // join is null for the first condition, which sits on T1 itself and needs no join.
            if (join != null)
            {
                join.Append(" INNER JOIN sf_GCMetaData ");
                join.Append(table);
                join.Append(" ON (T1.Application = ");
                join.Append(table);
                join.Append(".Application AND T1.ContentID = ");
                join.Append(table);
                join.Append(".ContentID) ");
                join.Append(" AND ");
                join.Append(table);
                join.Append(".LangID = ");
                join.Append(this.GetCurrentCulture().LCID);
            }

            where.Append(" AND ");
            where.Append(table);
            where.Append(".LangID = ");
            where.Append(this.GetCurrentCulture().LCID);

            where.Append(" AND ");
            where.Append(table);
            where.Append(".KeyValue = ");
            this.AppendParameter(where, command, "P_k" + count, DbType.String, info.Key);
            where.Append(" AND ");
            where.Append(table);

            // A non-empty inlineQuery is written in place of the parameter condition; null or
            // empty falls back to SetCondition.
            if (inlineQuery != null && inlineQuery.Length > 0)
            {
                where.Append(".");
                where.Append(inlineQuery);
            }
            else
            {

                this.SetCondition(where, command, info, count);
            }
        }

        /// <summary>
        /// Creates parameter P_p{count}, appends the column for the value type, the operator for
        /// the condition and the placeholder, then adds the parameter to the command. Equal,
        /// NotEqual, the four comparisons and Like are supported; any other condition throws
        /// NotSupportedException after the column has already been appended.
        /// </summary>
        private void SetCondition(StringBuilder sb, IDbCommand command, IMetaSearchInfo info, int count)
        {
            IDbDataParameter param = command.CreateParameter();
            param.ParameterName = "P_p" + count;

            object value = info.Value;

            switch (info.ValueType)
            {
                case MetaValueTypes.DateTime:
                    param.DbType = DbType.DateTime;
                    sb.Append(".DateTimeValue");
                    break;
                case MetaValueTypes.String:
                    param.DbType = DbType.String;
                    // String values are compared on the ShortText column, with a parameter size of
                    // 256.
                    param.Size = 256;
                    sb.Append(".ShortText");
                    break;
                case MetaValueTypes.Text:
                    param.DbType = DbType.String;
                    sb.Append(".LongText");
                    break;
                case MetaValueTypes.Int:
                    param.DbType = DbType.Int32;
                    sb.Append(".IntegerValue");
                    break;
                case MetaValueTypes.Float:
                    param.DbType = DbType.Double;
                    sb.Append(".FloatValue");
                    break;
                case MetaValueTypes.Guid:
                    param.DbType = DbType.Guid;
                    sb.Append(".GuidValue");
                    break;
                case MetaValueTypes.Boolean:
                    param.DbType = DbType.Boolean;
                    sb.Append(".Boolean");
                    break;
            }

            switch (info.Condition)
            {
                case SearchCondition.Equal:
                    sb.Append(" = ");
                    break;
                case SearchCondition.NotEqual:
                    sb.Append(" <> ");
                    break;
                case SearchCondition.GreaterThan:
                    sb.Append(" > ");
                    break;
                case SearchCondition.GreaterThanOrEqual:
                    sb.Append(" >= ");
                    break;
                case SearchCondition.LessThan:
                    sb.Append(" < ");
                    break;
                case SearchCondition.LessThanOrEqual:
                    sb.Append(" <= ");
                    break;
                case SearchCondition.Like:
                    // Like matches anywhere in the value: "abc" becomes %abc%.
                    value = string.Format("%{0}%", info.Value);
                    sb.Append(" LIKE ");
                    break;
                default:
                    throw new NotSupportedException();
            }

            // The placeholder prefix is ":" for OracleProvider, "?" when the command's runtime
            // type full name is the MySQL client's command class, and "@" otherwise; the
            // parameter's own name carries no prefix.
            if (odbProvider is OracleProvider)
            {
                sb.Append(":");
            }
            else if (command.GetType().ToString().Equals("MySql.Data.MySqlClient.MySqlCommand"))
            {
                sb.Append("?");
            }
            else
            {
                sb.Append("@");
            }

            sb.Append(param.ParameterName);
            // Dates are sent in UTC. A DateTime value is converted directly; anything else is
            // parsed from its string form, and text that does not parse leaves DateTime.MinValue,
            // which is then converted.
            if (info.ValueType == MetaValueTypes.DateTime)
            {
                if (value is DateTime)
                {
                    value = ((DateTime)value).ToUniversalTime();
                }
                else
                {
                    DateTime result;
                    DateTime.TryParse(value.ToString(), out result);
                    value = result.ToUniversalTime();
                }
            }

            param.Value = value;
            command.Parameters.Add(param);
        }

        private void AppendParameter(StringBuilder sb, IDbCommand command, string name, DbType type, object value)
        {
            IDbDataParameter param = command.CreateParameter();
            param.ParameterName = name;
            param.DbType = type;
            param.Value = value;
            command.Parameters.Add(param);

            if (odbProvider is OracleProvider)
            {
                sb.Append(":");
            }
            else if (command.GetType().ToString().Equals("MySql.Data.MySqlClient.MySqlCommand"))
            {
                sb.Append("?");
            }
            else
            {
                sb.Append("@");
            }
            sb.Append(name);
        }

        /// <summary>
        /// Builds and loads a MetaDataQuery over meta-data rows of this application and the current
        /// culture, narrowed by status, parents and filters, ordered by sortExp and limited to rows
        /// from to from + max. Each non-repeated filter adds a Key condition and a typed value
        /// condition; keys repeated with Equal become one Equal condition whose value is a quoted
        /// list, which needs an IDynamicINFields provider.
        /// </summary>
        private MetaDataQuery LoadQuery(bool join, int from, int max, string sortExp, ContentStatus? status, Guid[] parentIDs, params IMetaSearchInfo[] filter)
        {
            // Collects the names of fields that carry list values; if any are added, they are
            // handed to the provider as IDynamicINFields.Fields before loading, so the provider
            // must then implement that interface or the cast at the end throws.
            Dictionary<string, Type> fields = new Dictionary<string, Type>();

            MetaDataQuery query = new MetaDataQuery();
            query.Provider = this.odbProvider;
            query.OrderBy = sortExp;
            query.AndCondition("Application", QueryCondition.Equal, this.Application);
            query.AndCondition("Parent.LangID", QueryCondition.Equal, this.GetCurrentCulture().LCID);

            if (status.HasValue)
            {
                query.AndCondition("Parent.Status", QueryCondition.Equal, status.Value);
            }
            if (parentIDs != null && parentIDs.Length > 0)
            {
                if (parentIDs.Length == 1)
                {
                    query.AndCondition("CntPrntID", QueryCondition.Equal, parentIDs[0]);
                }
                else
                {
                    StringBuilder builder = new StringBuilder();
                    for (int i = 0; i < parentIDs.Length; i++)
                    {
                        builder.Append("'");
                        builder.Append(parentIDs[i]);
                        builder.Append("'");
                        if (i < parentIDs.Length - 1)
                        {
                            builder.Append(",");
                        }
                    }


                    // Several parents are passed as one quoted, comma-separated value, and
                    // CntPrntID is registered as a Guid list field.
                    query.AndCondition("CntPrntID", QueryCondition.Equal, builder.ToString());
                    fields.Add("CntPrntID", typeof(Guid));
                }
            }
            if (filter != null && filter.Length > 0)
            {
                List<string> list = GetInMetaConditions(filter);

                foreach (IMetaSearchInfo info in filter)
                {
                    // If : Check if this condition is marked as IN 
                    if (!list.Contains(info.Key))
                    {
                        // The search condition is converted to QueryCondition by numeric value,
                        // unlike the named mapping in SearchConditionToQueryCondition.
                        QueryCondition condition = (QueryCondition)info.Condition;
                        query.AndCondition("Key", QueryCondition.Equal, info.Key);
                        switch (info.ValueType)
                        {
                            case MetaValueTypes.String:

                                string val = (string)info.Value;
                                // For ShortText, Like wraps the value in % only when it holds no %
                                // already: "abc" becomes %abc%, while "ab%" is kept. The filter's
                                // JoinType decides whether this value condition is ANDed or ORed.
                                if ((condition == QueryCondition.Like) && (val.IndexOf("%") == -1))
                                    val = string.Format("%{0}%", info.Value);

                                if (info.JoinType == JoinType.And)
                                    query.AndCondition("ShortText", condition, val);
                                else
                                    query.OrCondition("ShortText", condition, val);

                                break;
                            case MetaValueTypes.Text:

                                string valText = (string)info.Value;
                                // LongText with Like always wraps the value in %, even when it
                                // already holds one.
                                if ((condition == QueryCondition.Like))
                                    valText = string.Format("%{0}%", info.Value);
                                query.AndCondition("LongText", condition, valText);
                                break;
                            case MetaValueTypes.DateTime:

                                // Convert local to UTC
                                DateTime valDateTime = this.GetUtcTime(info.Value);

                                query.AndCondition("DateTime", condition, valDateTime);
                                break;
                            case MetaValueTypes.Int:

                                query.AndCondition("IntegerValue", condition, info.Value);
                                break;
                            case MetaValueTypes.Float:
                                query.AndCondition("FloatValue", condition, info.Value);
                                break;
                            case MetaValueTypes.Guid:

                                query.AndCondition("GuidValue", condition, info.Value);
                                break;
                            case MetaValueTypes.Boolean:
                                query.AndCondition("Boolean", condition, info.Value);
                                break;
                            // Any other value type is compared on the Binary column.
                            default:
                                query.AndCondition("Binary", condition, info.Value);
                                break;
                        }
                    }
                }

                if (list.Count > 0)
                {
                    // Repeated keys need IDynamicINFields; other providers throw
                    // NotSupportedException.
                    if (odbProvider is IDynamicINFields)
                    {
                        foreach (string name in list)
                        {
                            query.AndCondition("Key", QueryCondition.Equal, name);

                            string valueType = string.Empty;
                            StringBuilder values = new StringBuilder();
                            foreach (IMetaSearchInfo info in filter)
                            {
                                if (info.Key == name)
                                {
                                    switch (info.ValueType)
                                    {
                                        case MetaValueTypes.String:
                                            {
                                                valueType = "ShortText";
                                                values.Append("'");
                                                values.Append(info.Value.ToString().Replace("'", "''"));
                                                values.Append("'");
                                                values.Append(",");
                                                break;
                                            }

                                        case MetaValueTypes.Guid:
                                            {
                                                valueType = "GuidValue";
                                                values.Append("'");
                                                values.Append(info.Value.ToString().Replace("'", "''"));
                                                values.Append("'");
                                                values.Append(",");
                                                break;
                                            }
                                    }
                                }
                            }

                            // The value column, ShortText or GuidValue, is registered once as a
                            // list field, however many repeated keys use it.
                            if (!fields.ContainsKey(valueType))
                            {
                                fields.Add(valueType, typeof(string));
                            }
                            query.AndCondition("Key", QueryCondition.Equal, name);

                            string value = values.ToString();
                            // Drops the trailing comma: 'A','B', becomes 'A','B'.
                            if (value.Length > 0 && value.LastIndexOf(',') > -1)
                            {
                                value = value.Remove(value.LastIndexOf(','));
                            }
                            query.AndCondition(valueType, QueryCondition.Equal, value);
                        }
                    }
                    else
                    {
                        throw new NotSupportedException("Operation not supported. Provider must implement IDynamicINFields interface.");
                    }

                }
            }

            if (fields.Count > 0)
            {
                ((IDynamicINFields)odbProvider).Fields = fields;
            }

            // Load gets the end row from + max and the start row from; callers that need every row
            // pass 0 and 0.
            query.Load(from + max, from);
            return query;
        }

        /// <summary>
        /// Returns each key that occurs at least twice in filter and has an entry with Equal, once
        /// per key, in first-seen order. Example: [Category = A, Category = B, Date &gt; d] gives
        /// [Category], and [Category = A, Date &gt; d] gives an empty list.
        /// </summary>
        private List<string> GetInMetaConditions(params IMetaSearchInfo[] filter)
        {
            List<string> list = new List<string>();
            int count;
            foreach (IMetaSearchInfo info1 in filter)
            {
                count = 0;

                foreach (IMetaSearchInfo info2 in filter)
                {
                    if (info1.Key == info2.Key)
                    {
                        count++;
                    }
                    // Counting stops once a second occurrence of the key is found.
                    if (count > 1)
                        break;
                }

                if (count > 1 && !list.Contains(info1.Key) && (info1.Condition == SearchCondition.Equal))
                {
                    list.Add(info1.Key);
                }
            }

            return list;
        }

        /// <summary>
        /// Counts matching content without SQL. With two or more filters it runs one meta-data
        /// query per filter, keeps each query's content IDs as Hashtable keys, and counts the IDs
        /// of one base collection that every other collection also holds. That count is the size of
        /// the intersection whichever collection serves as base, since an ID counts only when all
        /// collections contain it.
        /// </summary>
        private int SelectCountSlow(ContentStatus? status, Guid[] parentIDs, IMetaSearchInfo[] filter)
        {
            if (filter != null && filter.Length > 1)
            {
                int maxi = 0;
                // Take the biggest query at first.
                int maximum = 0;
                Hashtable[] collections = new Hashtable[filter.Length];
                for (int i = 0; i < filter.Length; i++)
                {
                    Hashtable collection = new Hashtable();
                    MetaDataQuery query = LoadQuery(false, 0, 0, string.Empty, status, parentIDs, new IMetaSearchInfo[] { filter[i] });
                    query.ForEach(delegate(MetaData md)
                    {
                        collection.Add(md.ContentID, null);
                    });

                    collections[i] = collection;

                    // maxi ends at the last filter whose row count exceeded the previous filter's
                    // count, because maximum is set to the current count after every filter; the
                    // choice only decides which collection is walked.
                    if (query.Count > maximum)
                    {
                        maxi = i;
                    }
                    maximum = query.Count;
                }

                //Take every single element from the biggest query in memorie and compares with all other collections. If it is found in all other filters, it is added to the results.
                int counter = 0;

                // Each content ID of the base collection is counted when every other collection
                // contains it.
                foreach (object mach in collections[maxi].Keys)
                {
                    bool ok = true;
                    for (int i = 0; i < collections.Length; i++)
                    {
                        if ((i != maxi) && (!(collections[i].Contains(mach))))
                        {
                            ok = false;
                            break;
                        }
                    }

                    if (ok)
                    {
                        counter++;
                    }
                }

                return counter;
            }

            // With zero or one filter, the count is the number of content items among the meta-data
            // rows the single query returns; with no filter an item has a row for each of its keys.
            IMetaSearchInfo info = filter != null && filter.Length > 0 ? filter[0] : null;
            {
                {
                    // Content IDs become Hashtable keys through the indexer, so an item with
                    // several matching rows is counted once.
                    MetaDataQuery query = LoadQuery(false, 0, 0, string.Empty, status, parentIDs, info != null ? new IMetaSearchInfo[] { info } : null);
                    Hashtable contentIds = new Hashtable();
                    query.ForEach(delegate(MetaData md)
                    {
                        contentIds[md.ContentID] = null;
                    });

                    return contentIds.Count;
                }
            }
        }

        /// <summary>
        /// Like SelectCountSlow, but each collection keeps only content linked to the tag, checked
        /// against the tag's TaggedContent list for every row; an unknown tag ID counts 0.
        /// </summary>
        private int SelectCountSlow(ContentStatus? status, Guid[] parentIDs, Guid tagId, IMetaSearchInfo[] filter)
        {
            // The tag is loaded by ID before any filtering; an unknown tag ID has no content to count.
            Tag tag = (Tag)GetTag(tagId);
            if (tag == null)
            {
                return 0;
            }

            if (filter != null && filter.Length > 1)
            {
                int maxi = 0;
                // Take the biggest query at first.
                int maximum = 0;
                Hashtable[] collections = new Hashtable[filter.Length];
                for (int i = 0; i < filter.Length; i++)
                {
                    Hashtable collection = new Hashtable();
                    MetaDataQuery query = LoadQuery(false, 0, 0, string.Empty, status, parentIDs, new IMetaSearchInfo[] { filter[i] });
                    query.ForEach(delegate(MetaData md)
                    {
                        // Linear search over the tag's links for each meta-data row; the first
                        // link with the same content ID adds the ID and ends the search.
                        foreach (TaggedContent content in tag.TaggedContent)
                        {
                            if (content.ContentID == md.ContentID)
                            {
                                collection.Add(md.ContentID, null);
                                break;
                            }
                        }
                    });

                    collections[i] = collection;

                    if (query.Count > maximum)
                    {
                        maxi = i;
                    }
                    maximum = query.Count;
                }

                //Take every single element from the biggest query in memorie and compares with all other collections. If it is found in all other filters, it is added to the results.
                int counter = 0;
                foreach (object mach in collections[maxi].Keys)
                {
                    bool ok = true;
                    for (int i = 0; i < collections.Length; i++)
                    {
                        if ((i != maxi) && (!(collections[i].Contains(mach))))
                        {
                            ok = false;
                            break;
                        }
                    }

                    if (ok)
                    {
                        counter++;
                    }
                }
                return counter;
            }

            // With zero or one filter a single query runs, with the filter or with none, and each
            // tagged content item among its rows counts once.
            IMetaSearchInfo info = filter != null && filter.Length > 0 ? filter[0] : null;
            {
                {
                    // Each tagged content item is counted once, whatever number of its rows match.
                    Hashtable taggedContent = new Hashtable();
                    MetaDataQuery query = LoadQuery(false, 0, 0, string.Empty, status, parentIDs, info != null ? new IMetaSearchInfo[] { info } : null);
                    query.ForEach(delegate(MetaData md)
                    {
                        foreach (TaggedContent content in tag.TaggedContent)
                        {
                            if (content.ContentID == md.ContentID)
                            {
                                taggedContent[md.ContentID] = null;
                                break;
                            }
                        }
                    });
                    return taggedContent.Count;
                }
            }
        }

        /// <summary>
        /// Fills query with the content items that satisfy every filter, intersecting per-filter
        /// results in memory as SelectCountSlow does, but keyed by the ContentBase objects instead
        /// of IDs. filter must not be null or empty, as its length sizes the collection array.
        /// Items are added in the base Hashtable's enumeration order, which is not defined, so
        /// callers sort afterwards.
        /// </summary>
        private void LoadQuerySlow(ContentQuery query, ContentStatus? status, Guid[] parentIDs, IMetaSearchInfo[] filter)
        {
            int maxi = 0;
            // Take the biggest query at first.
            int maximum = 0;
            Hashtable[] collections = new Hashtable[filter.Length];
            for (int i = 0; i < filter.Length; i++)
            {
                Hashtable collection = new Hashtable();
                MetaDataQuery metaQuery = LoadQuery(true, 0, 0, string.Empty, status, parentIDs, new IMetaSearchInfo[] { filter[i] });
                metaQuery.ForEach(delegate(MetaData md)
                {
                    collection.Add(md.ContentBase, null);
                });

                collections[i] = collection;

                if (metaQuery.Count > maximum)
                {
                    maxi = i;
                }
                maximum = metaQuery.Count;
            }

            //Take every single element from the biggest query in memorie and compares with all other collections. If it is found in all other filters, it is added to the results.
            foreach (CmsContentBase mach in collections[maxi].Keys)
            {
                bool ok = true;
                for (int i = 0; i < collections.Length; i++)
                {
                    if ((i != maxi) && (!(collections[i].Contains(mach))))
                    {
                        ok = false;
                        break;
                    }
                }

                if (ok)
                {
                    // An item is added only when every other collection holds it as a key.
                    query.Add(mach);
                }
            }
        }

        /// <summary>
        /// Loads content without dynamic fields: with filters, per-filter results are intersected,
        /// sorted and paged as in GetContent; without, every item of the application in the "Meta"
        /// group is loaded, optionally by status, and sorted in memory. query is passed by ref
        /// because paging replaces it with a new ContentQuery.
        /// </summary>
        private void GetContentSlow(ref ContentQuery query, int from, int max, string sortExp, ContentStatus? status, Guid[] parentIDs, params IMetaSearchInfo[] filter)
        {
            lock (this)
            {
                if (filter != null && filter.Length > 0)
                {
                    this.LoadQuerySlow(query, status, parentIDs, filter);
                    this.Sort(query, sortExp);
                    if (from > 0 || max > 0)
                    {
                        ContentQuery paginationQuery = new ContentQuery();
                        paginationQuery.Provider = query.Provider;
                        if (max == 0)
                        {
                            max = query.Count;
                        }
                        for (int i = from; (i < from + max) && (i < query.Count); i++)
                        {
                            paginationQuery.Add(query[i]);
                        }
                        query = paginationQuery;
                    }
                }
                else
                {
                    query.Group = "Meta";
                    query.AndCondition("Application", QueryCondition.Equal, this.Application);
                    if (status.HasValue)
                    {
                        query.AndCondition("Status", QueryCondition.Equal, status.Value);
                    }
                    query.LoadAll();
                    this.Sort(query, sortExp);

                }
            }
        }

        /// <summary>
        /// Turns a filter value into UTC: null gives DateTime.MinValue, a DateTime is converted, a
        /// long is read with DateTime.FromBinary, a double with DateTime.FromOADate, and a string
        /// with DateTime.Parse in the current culture; any other type throws InvalidCastException
        /// naming it. ToUniversalTime treats a value of Unspecified kind as local time.
        /// </summary>
        protected DateTime GetUtcTime(object data)
        {
            if (data == null)
            {
                return DateTime.MinValue;
            }

            if (data is DateTime)
            {
                DateTime val = (DateTime)data;
                return val.ToUniversalTime();
            }
            if (data is long)
            {
                DateTime val = DateTime.FromBinary((long)data);
                return val.ToUniversalTime();
            }
            if (data is double)
            {
                DateTime val = DateTime.FromOADate((double)data);
                return val.ToUniversalTime();
            }
            else if (data is string)
            {
                return DateTime.Parse((string)data).ToUniversalTime();
            }
            else
            {
                throw new InvalidCastException(String.Format(Telerik.Cms.Engine.Data.Resources.Messages.CannotConvertToDateTime, data.GetType().FullName));
            }
        }

        /// <summary>
        /// Splits sortExp on spaces into a field and an optional direction and lets the tags query
        /// sort itself. Example: "TagName DESC" sorts by TagName descending, and "TagName" alone
        /// sorts ascending. A null or empty expression leaves the order as loaded.
        /// </summary>
        public void Sort(TagsQuery query, string sortExp)
        {
            if (!string.IsNullOrEmpty(sortExp))
            {
                string[] order = sortExp.Trim().Split((char)' ');
                if (order.Length > 0)
                {
                    string str2 = string.Empty;
                    if (order.Length > 1)
                    {
                        str2 = order[1];
                    }
                    ListSortDirection direction = this.GetSortDirection(str2);
                    query.Sort(order[0], direction);
                }
            }
        }

        /// <summary>
        /// Same parsing as the tags overload, then sorts the content items in memory by the
        /// meta-data value of the field.
        /// </summary>
        public void Sort(ContentQuery query, string sortExp)
        {
            if (!string.IsNullOrEmpty(sortExp))
            {
                string[] order = sortExp.Trim().Split((char)' ');
                if (order.Length > 0)
                {
                    string str2 = string.Empty;
                    if (order.Length > 1)
                    {
                        str2 = order[1];
                    }
                    ListSortDirection direction = this.GetSortDirection(str2);
                    this.Sort(query, order[0], direction);
                }
            }
        }

        /// <summary>
        /// Compares items by GetMetaData(field); the first item's value must implement IComparable
        /// or the cast throws. A null first value equals a null second and sorts before any other
        /// value; a non-null first value is compared by its own CompareTo, also against a null
        /// second.
        /// </summary>
        public void Sort(ContentQuery query, string field, ListSortDirection dir)
        {
            if (!string.IsNullOrEmpty(field))
            {
                query.Sort(delegate(CmsContentBase itm1, CmsContentBase itm2)
                {
                    IComparable cmp1 = (IComparable)itm1.GetMetaData(field);
                    object cmp2 = itm2.GetMetaData(field);

                    if (cmp1 == null)
                    {
                        if (cmp2 == null)
                        {
                            return 0;
                        }
                        return -1;
                    }
                    return cmp1.CompareTo(cmp2);
                }, dir);
            }
        }

        /// <summary>
        /// Converts an IContent of another type into this provider's CmsContentBase. The stored
        /// item with the same ID is loaded (a Guid.Empty ID gives null), or else a new one is
        /// created with the same MIME type. Content and the value of every key in MetaKeys are then
        /// copied onto it, and SaveContent commits the result.
        /// </summary>
        private CmsContentBase SetContentBase(IContent content)
        {
            IContent newContent = GetContent(content.ID);

            if (newContent == null)
            {
                newContent = this.CreateContent(content.MimeType);
            }

            newContent.Content = content.Content;
            foreach (string key in MetaKeys.Keys)
            {
                newContent.SetMetaData(key, content.GetMetaData(key));
            }

            return (CmsContentBase)newContent;
        }

        /// <summary>
        /// Creates a thumbnail attached to the content's current language version, optionally
        /// marking every existing thumbnail for deletion first in the same transaction; nothing is
        /// committed here. content must be a CmsContentBase or the cast throws, and a null content
        /// throws ArgumentException.
        /// </summary>
        public override IThumbnail AddThumbnail(IContent content, byte[] thumbData, string mimeType, string extension, string name, bool deleteExistingThumbnails)
        {
            lock (this)
            {
                if (content == null)
                {
                    throw new ArgumentException("content");
                }
                CmsContentBase cb = (CmsContentBase)content;

                Transaction tran = new Transaction();

				if (deleteExistingThumbnails)
				{
                    foreach (Thumbnail thumb in cb.Thumbnails)
                    {
                        // Thumbnails already in a transaction stay in it; only those in none are
                        // joined to tran before being marked deleted.
                        if (((IOdbClass)thumb).CurrentTransaction == null)
                        {
                            tran.Join(thumb);
                        }

                        thumb.Delete();
                    }
                }

                Thumbnail thumbnail = new Thumbnail();
                thumbnail.Parent = cb.ContentVersion;
                thumbnail.Application = this.Application;
                thumbnail.Title = name;
                thumbnail.MIMEType = mimeType;
                thumbnail.Content = thumbData;
				thumbnail.Extension = extension;
                // Size is the byte count of thumbData, so thumbData must not be null.
                thumbnail.Size = thumbData.Length;

                thumbnail.Create(tran, this.odbProvider, ObDataCache.Current);

                return thumbnail;
            }
        }

        /// <summary>
        /// Uses the same save pattern as SaveContent: other providers' items are refused, and the
        /// item's transaction is reused or a new one creates or joins it before Commit. A thumbnail
        /// from AddThumbnail is committed together with the deletions made there.
        /// </summary>
        public override void SaveThumbnail(IThumbnail thumbnail)
        {
            lock (this)
            {
                if (thumbnail == null)
                {
                    throw new ArgumentException("thumbnail");
                }
                IOdbClass odbItem = (IOdbClass)thumbnail;
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                Transaction tran = odbItem.CurrentTransaction;

                if (tran == null)
                {
                    tran = new Transaction();
                    if (odbItem.CurrentState == OdbObjectStates.Transient)
                    {
                        tran.Create(odbItem, this.odbProvider);
                    }
                    else
                    {
                        tran.Join(odbItem);
                    }
                }
                tran.Commit();
            }
        }

        /// <summary>
        /// Maps each named SearchCondition to the QueryCondition of the same name; any value not
        /// listed, IsNotNull included, maps to IsNotNull.
        /// </summary>
        private QueryCondition SearchConditionToQueryCondition(SearchCondition sCondition)
        {
            switch (sCondition)
            {
                case SearchCondition.Equal:
                    return QueryCondition.Equal;
                case SearchCondition.GreaterThan:
                    return QueryCondition.GreaterThan;
                case SearchCondition.GreaterThanOrEqual:
                    return QueryCondition.GreaterThanOrEqual;
                case SearchCondition.LessThan:
                    return QueryCondition.LessThan;
                case SearchCondition.LessThanOrEqual:
                    return QueryCondition.LessThanOrEqual;
                case SearchCondition.Like:
                    return QueryCondition.Like;
                case SearchCondition.NotEqual:
                    return QueryCondition.NotEqual;
                case SearchCondition.IsNull:
                    return QueryCondition.IsNull;
                default:
                    return QueryCondition.IsNotNull;
            }
        }

        /// <summary>
        /// Descending for any value starting with "desc" in any letter case, such as "DESC" or
        /// "descending"; anything else, null and empty included, is ascending.
        /// </summary>
        private ListSortDirection GetSortDirection(string value)
        {
            ListSortDirection ascending = ListSortDirection.Ascending;
            if ((!string.IsNullOrEmpty(value) && value.StartsWith("desc", StringComparison.OrdinalIgnoreCase)))
            {
                ascending = ListSortDirection.Descending;
            }
            return ascending;
        }

        /// <summary>
        /// Creates a comment whose Parent is the content item and leaves its transaction open for
        /// SaveComment. Only CmsContentBase items are accepted; others throw NotSupportedException
        /// with the type name.
        /// </summary>
        public override IComment CreateComment(IContent item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            CmsContentBase casted = item as CmsContentBase;
            if (casted == null)
            {
                throw new System.NotSupportedException(String.Format(Telerik.Cms.Engine.Data.Resources.Messages.NotSupportedType, item.GetType().Name));
            }

            lock (this)
            {
                Comment comment = new Comment();
                Transaction tran = new Transaction();

                comment.Parent = casted;
                comment.Application = this.Application;
                comment.Create(tran, this.odbProvider, ObDataCache.Current);

                return comment;
            }
        }

        /// <summary>
        /// An empty or unknown ID makes GetComment return null, and the overload below then throws
        /// ArgumentNullException.
        /// </summary>
        public override void DeleteComment(Guid ID)
        {
            DeleteComment(GetComment(ID));
        }

        public override void DeleteComment(IComment comment)
        {
            #region Argument validation
            if (comment == null)
            {
                throw new ArgumentNullException("comment");
            }
            #endregion

            lock (this)
            {
                IOdbClass odbItem = (IOdbClass)comment;
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                Transaction tran = odbItem.CurrentTransaction;

                if (tran == null)
                {
                    tran = new Transaction();
                    tran.Join(odbItem);
                }

                // The delete is marked and the event controller constructed before Commit, as
                // SaveComment also does for saves.
                odbItem.Delete();
                new CommentEventExecuteControler(this, (Comment)comment);

                tran.Commit();
            }
        }

        /// <summary>
        /// Loads by (ID, Application) and joins the loaded comment to a new transaction when it is
        /// in none, so DeleteComment or SaveComment reuse it; an empty ID returns null without
        /// querying.
        /// </summary>
        public override IComment GetComment(Guid ID)
        {
            if (ID == Guid.Empty)
            {
                return null;
            }

            Comment comment = new Comment();
            comment.ID = ID;
            comment.Application = this.Application;
            comment = comment.LoadByPrimaryKey(this.odbProvider, ObDataCache.Current) as Comment;

            if (comment != null)
            {
                IOdbClass odbItem = comment;
                if (odbItem.CurrentTransaction == null)
                {
                    new Transaction().Join(odbItem);
                }
            }

            return comment;
        }

        /// <summary>
        /// Loads every comment of one content item, matched by CntID within the application,
        /// optionally only the visible ones; sortExp becomes the ORDER BY only when it is not
        /// empty.
        /// </summary>
        public override IList GetComments(Guid itemId, bool showVisible, string sortExp)
        {
            CommentsQuery query = new CommentsQuery();
            query.Group = "Comment";
            query.Provider = this.odbProvider;

            if (!String.IsNullOrEmpty(sortExp))
            {
                query.OrderBy = sortExp;
            }

            query.AndCondition("Application", QueryCondition.Equal, this.Application);
            query.AndCondition("CntID", QueryCondition.Equal, itemId);

            if (showVisible)
            {
                query.AndCondition("Visible", QueryCondition.Equal, true);
            }

            query.LoadAll();

            return query;
        }

        /// <summary>
        /// Counts a comment as unread when none of its ReadStatus records has User equal to
        /// userName. Example: three comments of which the user has read one give unreadComments 2.
        /// </summary>
        public override IList GetComments(Guid itemId, bool showVisible, string sortExp, string userName, out int unreadComments)
        {
            unreadComments = 0;
            IList query = this.GetComments(itemId, showVisible, sortExp);
            foreach (Comment c in query)
            {
                bool exists = false;
                foreach (ReadComment r in c.ReadStatus)
                {
                    if (r.User == userName)
                    {
                       exists = true;
                    }
                }

                if (!exists)
                {
                    unreadComments++;
                }

            }

            return query;
        }

        /// <summary>
        /// Parses filterExp as name:value pairs separated by semicolons, such as
        /// "Text:abc;Author:xyz;", where a comma separates an optional second value. Text, Author,
        /// DateCreated, IpAddress, Parent, ParentID and GroupID are recognized; other names add
        /// nothing. Providers implementing IReverseConditionPriority get one combined query; others
        /// run one query per pair and intersect them. An empty filter lists the application's
        /// comments.
        /// </summary>
        public override IList GetComments(string sortExp, int startRowIndex, int maximumRows, string filterExp)
        {

            if (!string.IsNullOrEmpty(filterExp))
            {

                if (this.odbProvider is IReverseConditionPriority)
                {
                    CommentsQuery query = new CommentsQuery();
                    query.Provider = this.odbProvider;
                    query.OrderBy = sortExp;
                    query.Group = "Comment";
                    query.AndCondition("Application", QueryCondition.Equal, this.Application);
                    IList filter = null;

                    // Split filter
                    // FilterValue:filter1;FilterValue:filter2;filter3;
                    string cleararedFilter = filterExp.Trim().TrimEnd(new char[] { ';' });
                    // Every pair must contain a colon, or reading pairValues[1] throws
                    // IndexOutOfRangeException.
                    string[] parts = cleararedFilter.Split(new char[] { ';' });

                    foreach (string pair in parts)
                    {
                        string[] pairValues = pair.Trim().Split(new char[] { ':' });
                        string filterName = pairValues[0].Trim();

                        string[] values = pairValues[1].Trim().Split(new char[] { ',' });
                        string value1 = values[0];
                        string value2 = values.Length > 1 ? values[1] : string.Empty;

                        switch (filterName)
                        {
                            case "Text":
                                {
                                    // Text, Author and IpAddress match anywhere: "abc" becomes the
                                    // LIKE pattern %abc%.
                                    string val = string.Format("%{0}%", value1);
                                    query.AndCondition("TextValue", QueryCondition.Like, val);
                                    break;
                                }
                            case "Author":
                                {
                                    string val = string.Format("%{0}%", value1);
                                    query.AndCondition("Author", QueryCondition.Like, val);
                                    break;
                                }
                            case "DateCreated":
                                {
                                    // DateCreated takes an exclusive lower bound and an optional
                                    // exclusive upper bound after the comma, each parsed in the
                                    // current culture and converted to UTC.
                                    DateTime dateValue1 = this.GetUtcTime(DateTime.Parse(value1));
                                    query.AndCondition("DateCreated", QueryCondition.GreaterThan, dateValue1);

                                    if (!string.IsNullOrEmpty(value2))
                                    {
                                        DateTime dateValue2 = this.GetUtcTime(DateTime.Parse(value2));
                                        query.AndCondition("DateCreated", QueryCondition.LessThan, dateValue2);
                                    }
                                    break;
                                }
                            case "IpAddress":
                                {
                                    string val = string.Format("%{0}%", value1);
                                    query.AndCondition("IpAddress", QueryCondition.Like, val);
                                    break;
                                }
                            case "Parent":
                                {
                                    // Parent searches content by the default meta field with Like
                                    // on the given text, and matches the comments of every found
                                    // item through ORed CntID conditions; when nothing is found
                                    // CntID is restricted to Guid.Empty.
                                    IMetaSearchInfo info = new MetaSearchInfo(this.MetaKeys[this.DefaultMetaField].ValueType, this.MetaKeys[this.DefaultMetaField].Key, value1, SearchCondition.Like);
                                    IList list = this.GetContent(0, 0, string.Empty, string.Empty, default(ContentStatus?), null, null, new IMetaSearchInfo[] { info });

                                    if (list.Count > 0)
                                    {
                                        foreach (IContent item in list)
                                        {
                                            if (list[0] == item)
                                                query.AndCondition("CntID", QueryCondition.Equal, item.ID);
                                            else
                                                query.OrCondition("CntID", QueryCondition.Equal, item.ID);
                                        }
                                    }
                                    else
                                    {
                                        query.AndCondition("CntID", QueryCondition.Equal, Guid.Empty);
                                    }
                                    break;
                                }
                            case "ParentID":
                                {
                                    // ParentID must be a GUID string, or the Guid constructor
                                    // throws FormatException.
                                    query.AndCondition("CntID", QueryCondition.Equal, new Guid(value1));
                                    break;
                                }

                            case "GroupID":
                                {
                                    Guid groupId = new Guid(value1);

                                    // A Guid.Empty group ID adds no condition, so the pair then
                                    // leaves the comments unfiltered by group.
                                    if (groupId != Guid.Empty)
                                    {
                                        query.AndCondition("Parent.ParentID", QueryCondition.Equal, groupId);
                                    }
                                    break;
                                }

                        }
                    }

                    // from = 0 and max = 0 load every comment; otherwise rows start to start + max.
                    if (maximumRows == 0 && startRowIndex == 0)
                    {
                        query.LoadAll();
                    }
                    else
                    {
                        query.Load(startRowIndex + maximumRows, startRowIndex);
                    }

                    if (filter != null)
                    {
                        foreach (Comment item in filter)
                        {
                            query.Add(item);
                        }
                    }

                    return query;
                }
                else
                {
                    // Old method
                    return this.GetCommentsSlow(sortExp, startRowIndex, maximumRows, filterExp);
                }
            }

            return GetComments(sortExp, startRowIndex, maximumRows);
        }

        /// <summary>
        /// Runs one query per pair and keeps the comments found by all of them, in the order of the
        /// first pair's results. Paging numbers only comments present in every list: matches from
        /// startRowIndex up to below startRowIndex + maximumRows are returned, and 0 and 0 return
        /// all. Example: start 10 and max 5 return matches 10 to 14.
        /// </summary>
        private IList GetCommentsSlow(string sortExp, int startRowIndex, int maximumRows, string filterExp)
        {

            string[] pairs;

            CommentsQuery[] queries;
            List<IComment>[] tables;

            string clearedFilter = filterExp.Trim().TrimEnd(new char[] { ';' });
            pairs = clearedFilter.Split(new char[] { ';' });
            tables = new List<IComment>[pairs.Length];
            for (int i = 0; i < pairs.Length; i++)
            {
                tables[i] = new List<IComment>();
                CommentsQuery q = this.LoadQuerySlow(pairs[i], sortExp);
                // The delegate runs inside ForEach while i still holds this pair's index, so each
                // pair fills its own list.
                q.ForEach(delegate(Comment cmnt) 
                    {
                        tables[i].Add(cmnt);
                    });
            }

            List<IComment> firstTable = new List<IComment>();
            firstTable = tables[0];
            int count = 0;
            CommentsQuery result = new CommentsQuery();
            foreach (IComment cnt in firstTable)
            {
                bool found = true;
                for (int i = 0; i < tables.Length; i++)
                {
                    // List.Contains compares with Equals, so a comment counts only when every
                    // per-pair list contains it.
                    if (!tables[i].Contains(cnt))
                    {
                        found = false;
                    }
                }

                // The position check reads count before this comment is counted, and only comments
                // found in every list are added or advance count.
                if (count >= startRowIndex && (count < startRowIndex + maximumRows || maximumRows == 0 && startRowIndex == 0))
                {
                    if (found)
                    {
                        result.Add((Comment)cnt);
                    }
                }
                if (found) count++;
            }

            return result;

        }

        /// <summary>
        /// Builds and loads the query for one name:value pair, with the same matching rules as the
        /// combined query except GroupID, which here lists the content under that parent and ORs
        /// their IDs on CntID. An unrecognized name returns the query unloaded, holding only the
        /// application condition.
        /// </summary>
        private CommentsQuery LoadQuerySlow(string pair, string sortExp)
        {
            CommentsQuery query = new CommentsQuery();
            query.Provider = this.odbProvider;
            query.OrderBy = sortExp;
            query.AndCondition("Application", QueryCondition.Equal, this.Application);

            string[] pairValues = pair.Trim().Split(new char[] { ':' });
            string filterName = pairValues[0].Trim();

            string[] values = pairValues[1].Trim().Split(new char[] { ',' });
            string value1 = values[0];
            string value2 = values.Length > 1 ? values[1] : string.Empty;
            switch (filterName)
            {
                case "Text":
                    {
                        string val = string.Format("%{0}%", value1);
                        query.AndCondition("TextValue", QueryCondition.Like, val);
                        query.LoadAll();
                        break;
                    }
                case "Author":
                    {
                        string val = string.Format("%{0}%", value1);
                        query.AndCondition("Author", QueryCondition.Like, val);
                        query.LoadAll();
                        break;
                    }
                case "DateCreated":
                    {
                        DateTime dateValue1 = this.GetUtcTime(DateTime.Parse(value1));
                        query.AndCondition("DateCreated", QueryCondition.GreaterThan, dateValue1);

                        if (!string.IsNullOrEmpty(value2))
                        {
                            DateTime dateValue2 = this.GetUtcTime(DateTime.Parse(value2));
                            query.AndCondition("DateCreated", QueryCondition.LessThan, dateValue2);
                        }

                        query.LoadAll();

                        break;
                    }
                case "IpAddress":
                    {
                        string val = string.Format("%{0}%", value1);
                        query.AndCondition("IpAddress", QueryCondition.Like, val);
                        query.LoadAll();
                        break;
                    }
                case "Parent":
                    {
                        IMetaSearchInfo info = new MetaSearchInfo(this.MetaKeys[this.DefaultMetaField].ValueType, this.MetaKeys[this.DefaultMetaField].Key, value1, SearchCondition.Like);
                        IList list = this.GetContent(0, 0, string.Empty, string.Empty, default(ContentStatus?), null, null, new IMetaSearchInfo[] { info });

                        if (list.Count > 0)
                        {
                            foreach (IContent item in list)
                            {
                                if (list[0] == item)
                                    query.AndCondition("CntID", QueryCondition.Equal, item.ID);
                                else
                                    query.OrCondition("CntID", QueryCondition.Equal, item.ID);
                            }
                        }
                        else
                        {
                            query.AndCondition("CntID", QueryCondition.Equal, Guid.Empty);
                        }
                        query.LoadAll();
                        break;
                    }
                case "ParentID":
                    {
                        query.AndCondition("CntID", QueryCondition.Equal, new Guid(value1));
                        query.LoadAll();
                        break;
                    }
                case "GroupID":
                    {
                        // GetContent with a one-element parent array lists the content under the
                        // group; when none is found CntID is restricted to Guid.Empty.
                        IList list = this.GetContent(0, 0, string.Empty, string.Empty, default(ContentStatus?), null, new Guid[] { new Guid(value1) });

                        if (list.Count > 0)
                        {
                            int counter = 0;
                            foreach (IContent item in list)
                            {
                                if (counter > 0)
                                {
                                    query.OrCondition("CntID", QueryCondition.Equal, item.ID);
                                }
                                else
                                {
                                    query.AndCondition("CntID", QueryCondition.Equal, item.ID);
                                }
                                counter++;
                            }
                        }
                        else
                        {
                            query.AndCondition("CntID", QueryCondition.Equal, Guid.Empty);
                        }
                        query.LoadAll();
                        break;
                    }
            }

            return query;
        }

        public override IList GetComments(string sortExp, int startRowIndex, int maximumRows)
        {
            CommentsQuery query = new CommentsQuery();

            query.Provider = this.odbProvider;
            query.AndCondition("Application", QueryCondition.Equal, this.Application);
            query.Group = "Comment";
            query.OrderBy = sortExp;

            // from = 0 and max = 0 load every comment; otherwise rows start to start + max.
            if (maximumRows == 0 && startRowIndex == 0)
            {
                query.LoadAll();
            }
            else
            {
                query.Load(startRowIndex + maximumRows, startRowIndex);
            }

            return query;
        }

        /// <summary>
        /// Same save pattern as SaveContent: other providers' items are refused, and the open
        /// transaction is reused or a new one creates or joins the comment before Commit.
        /// </summary>
        public override void SaveComment(IComment comment)
        {
            if (comment == null)
            {
                throw new ArgumentNullException("comment");
            }

            lock (this)
            {
                IOdbClass odbItem = (IOdbClass)comment;
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                Transaction tran = odbItem.CurrentTransaction;

                if (tran == null)
                {
                    tran = new Transaction();
                    if (odbItem.CurrentState == OdbObjectStates.Transient)
                    {
                        tran.Create(odbItem, this.odbProvider);
                    }
                    else
                    {
                        tran.Join(odbItem);
                    }
                }

                // The event controller is always constructed for a saved comment; there is no
                // switch to save silently.
                new CommentEventExecuteControler(this, (Comment)comment);
                tran.Commit();
            }
        }

        /// <summary>
        /// Adds a read record for userName unless the comment already has one. Any exception from
        /// Commit is discarded, so a record that cannot be written leaves the comment unread
        /// without an error reaching the caller.
        /// </summary>
        public override void MarkCommentAsRead(IComment comment, string userName)
        {
            if (comment == null)
            {
                throw new ArgumentException("comment");
            }

            bool exists = false;
            foreach (ReadComment rc in ((Comment)comment).ReadStatus)
            {
                if (rc.User == userName) {
                    exists = true;
                    break;
                }
            }

            if (!exists)
            {
                ReadComment newComment = new ReadComment();
                newComment.Comment = (Comment)comment;
                newComment.User = userName;

                Transaction tran = new Transaction();
                tran.Create(newComment, this.odbProvider);
                try
                {
                    tran.Commit();
                }
                catch { }
            }
        }

        /// <summary>
        /// Adds read records for every comment the user has not read, all in one transaction
        /// committed once; any exception from that Commit is discarded.
        /// </summary>
        public override void MarkCommentsAsRead(IList<IComment> comments, string userName)
        {
            if (comments == null)
            {
                throw new ArgumentException("comments");
            }

            Transaction tran = new Transaction();
            foreach (Comment item in comments)
            {
                bool exists = false;
                foreach (ReadComment rc in item.ReadStatus)
                {
                    if (rc.User == userName)
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    ReadComment rc = new ReadComment();
                    rc.Comment = item;
                    rc.User = userName;
                    tran.Create(rc, this.odbProvider);
                }
            }

            try
            {
                tran.Commit();
            }
            catch { }

                
        }


        /// <summary>
        /// Loads the user's read record by its key of comment and user and deletes it; the record
        /// must exist, as the loaded value is used without a null check.
        /// </summary>
        public override void MarkCommentAsUnread(IComment comment, string userName)
        {
            if (comment == null)
            {
                throw new ArgumentException("comment");
            }

            ReadComment newComment = new ReadComment();
            newComment.Comment = (Comment)comment;
            newComment.User = userName;
            newComment = newComment.LoadByPrimaryKey(this.odbProvider, ObDataCache.Current) as ReadComment;
            Transaction t = ((IOdbClass)newComment).CurrentTransaction;
            if (t == null)
            {
                t = new Transaction();
                t.Join(newComment);
            }
            newComment.Delete();
            t.Commit();
        }

        /// <summary>
        /// Deletes the user's read record for every comment in one transaction committed at the
        /// end; a record held by another transaction leaves it and joins tran before the delete.
        /// </summary>
        public override void MarkCommentsAsUnread(IList<IComment> comments, string userName)
        {
            if (comments == null)
            {
                throw new ArgumentException("comments");
            }

            Transaction tran = new Transaction();
            foreach (Comment item in comments)
            {
                ReadComment newComment = new ReadComment();
                newComment.Comment = item;
                newComment.User = userName;
                newComment = newComment.LoadByPrimaryKey() as ReadComment;
                Transaction t = ((IOdbClass)newComment).CurrentTransaction;
                if (t != null)
                {
                    t.Leave(newComment);
                    tran.Join(newComment);
                }

                tran.Delete(newComment);
                
            }

            tran.Commit();
        }

        public override ICategory CreateCategory()
        {
            return this.CreateCategory(string.Empty);
        }

        /// <summary>
        /// Creates a category for the application, setting the name only when it is not empty; the
        /// transaction is left open for SaveCategory.
        /// </summary>
        public override ICategory CreateCategory(string categoryName)
        {
            lock (this)
            {
                Category category = new Category();
                Transaction tran = new Transaction();
                if (!string.IsNullOrEmpty(categoryName))
                {
                    category.CategoryName = categoryName;
                }
                category.Application = this.Application;
                category.Create(tran, this.odbProvider, ObDataCache.Current);
                return category;
            }
        }

        public override void SaveCategory(ICategory category)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category");
            }

            lock (this)
            {
                IOdbClass odbItem = (IOdbClass)category;
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                Transaction tran = odbItem.CurrentTransaction;
                if (tran == null)
                {
                    tran = new Transaction();
                    if (odbItem.CurrentState == OdbObjectStates.Transient)
                    {
                        tran.Create(odbItem, this.odbProvider);
                    }
                    else
                    {
                        tran.Join(odbItem);
                    }
                }
                
                tran.Commit();

            }
        }

        /// <summary>
        /// An empty or unknown ID makes GetCategory return null, and the overload below then throws
        /// ArgumentNullException.
        /// </summary>
        public override void DeleteCategory(Guid categoryId)
        {
            this.DeleteCategory(this.GetCategory(categoryId));
        }

        /// <summary>
        /// Deletes the category and every descendant found by GetCategoriesTree in one transaction
        /// through BulkDelete.
        /// </summary>
        public override void DeleteCategory(ICategory category)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category");
            }

            IList result = this.GetCategoriesTree(category);
            this.BulkDelete(result);
        }

        /// <summary>
        /// Loads by (ID, Application) and joins the loaded category to a new transaction when it is
        /// in none, so SaveCategory reuses it; an empty ID returns null.
        /// </summary>
        public override ICategory GetCategory(Guid categoryId)
        {
            if (categoryId == Guid.Empty)
            {
                return null;
            }

            Category category = new Category();
            category.ID = categoryId;
            category.Application = this.Application;
            category = category.LoadByPrimaryKey(this.odbProvider, ObDataCache.Current) as Category;
            
            if (category != null)
            {
                IOdbClass odbItem = category;
                if (odbItem.CurrentTransaction == null)
                {
                    new Transaction().Join(odbItem);
                } 
            }

            return category;

        }

        /// <summary>
        /// Looks up the name within the application; an empty name gives null, and several matches
        /// give the first one loaded.
        /// </summary>
        public override ICategory GetCategory(string categoryName)
        {
            if (String.IsNullOrEmpty(categoryName))
            {
                return null;
            }

            CategoriesQuery query = new CategoriesQuery();
            query.Provider = this.odbProvider;
            query.AndCondition("Application", QueryCondition.Equal, this.Application);
            query.AndCondition("CategoryName", QueryCondition.Equal, categoryName);
            query.LoadAll();

            if (query.Count == 0)
            {
                return null;
            }

            return query[0];

        }

        /// <summary>
        /// Forwards without content counts and with zero-content categories included, so the loaded
        /// query is returned as is.
        /// </summary>
        public override IList GetCategories(int from, int max, string sortExp)
        {
            return this.GetCategories(from, max, sortExp, false, true);
        }

        public override IList GetCategories(string owner)
        {
            CategoriesQuery query = new CategoriesQuery();
            query.Provider = this.odbProvider;
            query.AndCondition("Application", QueryCondition.Equal, this.Application);
            query.AndCondition("Owner", QueryCondition.Equal, owner);
            return query;
        }

        /// <summary>
        /// Returns the category followed by all its descendants, depth first, with children in
        /// CategoryName order. Example: Root with children A (which has A1) and B gives Root, A,
        /// A1, B.
        /// </summary>
        public override IList GetCategoriesTree(ICategory rootCategory)
        {
            List<ICategory> categoriesList = new List<ICategory>();
            return this.LoadCategoriesRecursively(rootCategory, categoriesList);
        }

        public override IList GetCategoriesTreeReverse(ICategory childCategory)
        {
            List<ICategory> categoriesList = new List<ICategory>();
            return this.LoadCategoriesRecursivelyReverse(childCategory, categoriesList);
        }

        /// <summary>
        /// Adds rootCategory when not yet present, then adds each child and recurses into it; the
        /// Contains check in the recursive call keeps a child from being added twice. A null
        /// category ends the recursion.
        /// </summary>
        private IList LoadCategoriesRecursively(ICategory rootCategory, IList categoriesList)
        {
            if (rootCategory == null)
            {
                return categoriesList;
            }

            if (!categoriesList.Contains(rootCategory))
            {
                categoriesList.Add(rootCategory);
            }

            Category parentCategory = (Category)rootCategory;

            CategoriesQuery query = new CategoriesQuery();
            query.Provider = this.odbProvider;
            query.AndCondition("Application", QueryCondition.Equal, this.Application);
            query.AndCondition("ParentCategoryID", QueryCondition.Equal, parentCategory.ID);
            query.OrderBy = "CategoryName ASC";
            query.LoadAll();

            query.ForEach(delegate(Category ct)
            {
                categoriesList.Add(ct);

                this.LoadCategoriesRecursively(ct, categoriesList);

            });

            return categoriesList;
        }

        /// <summary>
        /// Walks upward: adds the category, loads the category whose ID is its ParentCategoryID and
        /// recurses from it. Example: A1 under A under Root gives A1, A, Root. The walk ends when
        /// no category has that parent ID.
        /// </summary>
        private IList LoadCategoriesRecursivelyReverse(ICategory childCategory, IList categoriesList)
        {
            if (childCategory == null)
            {
                return categoriesList;
            }

            if (!categoriesList.Contains(childCategory))
            {
                categoriesList.Add(childCategory);
            }

            Category sonCategory = (Category)childCategory;

            CategoriesQuery query = new CategoriesQuery();
            query.Provider = this.odbProvider;
            query.AndCondition("Application", QueryCondition.Equal, this.Application);
            query.AndCondition("ID", QueryCondition.Equal, sonCategory.ParentCategoryID);
            query.LoadAll();

            query.ForEach(delegate(Category ct)
            {
                categoriesList.Add(ct);

                this.LoadCategoriesRecursivelyReverse(ct,categoriesList);
            });


            return categoriesList;
           
        }

        /// <summary>
        /// Loads the application's categories, all when from and max are both 0, else the page from
        /// to from + max. With counts, each category's ContentCount is set by ContentCount with a
        /// String filter on the Category meta key and the category name, and zero-content
        /// categories are dropped unless inlcudeZeroContentCategories is true. Without counts the
        /// loaded query itself is returned.
        /// </summary>
        public override IList GetCategories(int from, int max, string sortExp, bool calculateContentCount, bool inlcudeZeroContentCategories)
        {
            CategoriesQuery query = new CategoriesQuery();
            query.Provider = this.odbProvider;
            query.AndCondition("Application", QueryCondition.Equal, this.Application);

            if (!string.IsNullOrEmpty(sortExp))
            {
                query.OrderBy = sortExp;
            }


            if (max == 0 && from == 0)
            {
                query.LoadAll();
            }
            else
            {
                query.Load(from + max, from);
            }

            IList result = new List<ICategory>();

            if (calculateContentCount)
            {
                foreach (ICategory cat in query)
                {
                    // One count query runs per category, through the SQL or in-memory path that
                    // ContentCount picks.
                    cat.ContentCount = this.ContentCount(default(ContentStatus?), null, new IMetaSearchInfo[] { new MetaSearchInfo(MetaValueTypes.String, "Category", cat.CategoryName) });

                    if (!inlcudeZeroContentCategories)
                    {
                        if (cat.ContentCount > 0)
                        {
                            result.Add(cat);
                        }
                    }
                    else
                    {
                        result.Add(cat);
                    }
                }
            }
            else
            {
                result = query;
            }

            return result;
        }

        /// <summary>
        /// The category must exist; a null from GetCategory makes the next line throw
        /// NullReferenceException.
        /// </summary>
        public override void UpdateCategory(Guid categoryId, string categoryName)
        {
            ICategory category = this.GetCategory(categoryId);
            category.CategoryName = categoryName;
            this.SaveCategory(category);
        }



        public override ITag CreateTag()
        {
            return this.CreateTag(string.Empty);
        }

        /// <summary>
        /// Creates a tag for the application, setting the name only when it is not empty; the
        /// transaction is left open for SaveTag.
        /// </summary>
        public override ITag CreateTag(string tagName)
        {
            lock (this)
            {
                Tag tag = new Tag();
                Transaction tran = new Transaction();
                if (!string.IsNullOrEmpty(tagName))
                {
                    tag.TagName = tagName;
                }
                tag.Application = this.Application;
                tag.Create(tran, this.odbProvider, ObDataCache.Current);
                return tag;
            }
        }

        public override void SaveTag(ITag tag)
        {

            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            lock (this)
            {
                IOdbClass odbItem = (IOdbClass)tag;
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                Transaction tran = odbItem.CurrentTransaction;
                if (tran == null)
                {
                    tran = new Transaction();
                    if (odbItem.CurrentState == OdbObjectStates.Transient)
                    {
                        tran.Create(odbItem, this.odbProvider);
                    }
                    else
                    {
                        tran.Join(odbItem);
                    }
                }
                tran.Commit();
            }
        }

        public override void TagContent(Guid contentId, List<string> tags)
        {

            this.TagContent(contentId, tags, string.Empty);

        }

        /// <summary>
        /// Makes the content's tags match tagNames: missing tags are created and saved, missing
        /// links are added in one transaction, then links to tags not in the list are deleted one
        /// by one. A null list changes nothing. Example: content tagged a and b, called with [b,
        /// c], keeps b, links c (creating the tag if needed) and removes the link to a.
        /// </summary>
        public override void TagContent(Guid contentId, List<string> tagNames, string owner)
        {
            if (tagNames == null)
            {
                return;
            }

            // Remove duplicates
            List<string> copyTagNames = new List<string>();
            // Duplicates are removed with ordinal, case-sensitive string comparison, keeping the
            // order of first occurrence.
            foreach (string s in tagNames)
            {
                if (!copyTagNames.Contains(s))
                {
                    copyTagNames.Add(s);
                }
            }
            tagNames = copyTagNames;

            {
                ITag tag;
                Transaction tran = new Transaction();
                foreach (string tagName in tagNames)
                {
                    tag = this.GetTag(tagName);
                    if (tag == null)
                    {
                        // A new tag is saved at once, in its own committed transaction, before any
                        // link to it is created.
                        tag = this.CreateTag(tagName);
                        this.SaveTag(tag);
                    }

                    // IsContentAlreadyTagged runs one query per name and keeps this method from
                    // adding a second link for the same content and tag.
                    if (!this.IsContentAlreadyTagged(contentId, tag.ID))
                    {

                        lock (this)
                        {
                            TaggedContent taggedContent = new TaggedContent();
                            taggedContent.Application = this.Application;
                            taggedContent.ContentID = contentId;
                            taggedContent.TagID = tag.ID;
                            taggedContent.Owner = owner;
                            taggedContent.Create(tran, this.odbProvider, ObDataCache.Current);
                        }
                    }

                }
                tran.Commit();

                // Now check for deleted tags
                TaggedContentQuery query = new TaggedContentQuery();
                query.Provider = this.odbProvider;
                query.AndCondition("ContentID", QueryCondition.Equal, contentId);
                query.LoadAll();

                // Every link of the content whose tag name is not in tagNames is deleted,
                // including links whose Tag_lnk is null, since found then stays false.
                foreach (TaggedContent item in query)
                {
                    bool found = false;
                    foreach (string name in tagNames)
                    {
                        if (item.Tag_lnk != null)
                        {
                            if (item.Tag_lnk.TagName == name)
                            {
                                found = true;
                                break;
                            }
                        }
                    }

                    if (!found)
                    {
                        this.DeleteTaggedContent(item);
                    }
                }

                tran.Commit();
            }
        }

        /// <summary>
        /// True when at least one link row exists for the content and tag pair.
        /// </summary>
        private bool IsContentAlreadyTagged(Guid contentId, Guid tagId)
        {
            TaggedContentQuery query = new TaggedContentQuery();
            query.Provider = this.odbProvider;
            query.AndCondition("ContentID", QueryCondition.Equal, contentId);
            query.AndCondition("TagID", QueryCondition.Equal, tagId);
            query.LoadAll();
            return query.Count > 0;
        }

        private void DeleteTaggedContent(TaggedContent taggedContent)
        {
            if (taggedContent == null)
            {
                throw new ArgumentNullException("taggedContent");
            }

            lock (this)
            {
                IOdbClass odbItem = (IOdbClass)taggedContent;
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                Transaction tran = odbItem.CurrentTransaction;
                if (tran == null)
                {
                    tran = new Transaction();
                    tran.Join(odbItem);
                }

                taggedContent.Delete();

                tran.Commit();
            }
        }

        /// <summary>
        /// Removes every tag link of the content, each delete committed on its own; the tags
        /// themselves are kept.
        /// </summary>
        public override void DetachTagsFromContent(Guid contentId)
        {
            TaggedContentQuery query = new TaggedContentQuery();
            query.Provider = this.odbProvider;
            query.AndCondition("ContentID", QueryCondition.Equal, contentId);
            query.LoadAll();

            foreach (TaggedContent item in query)
            {
                this.DeleteTaggedContent(item);
            }
        }

        public override ITag GetTag(Guid tagId)
        {
            if (tagId == Guid.Empty)
            {
                return null;
            }

            Tag tag = new Tag();
            tag.ID = tagId;
            tag.Application = this.Application;
            tag = tag.LoadByPrimaryKey(this.odbProvider, ObDataCache.Current) as Tag;
            if (tag != null)
            {
                IOdbClass odbItem = tag;
                if (odbItem.CurrentTransaction == null)
                {
                    new Transaction().Join(odbItem);
                }
            }

            return tag;
        }

        /// <summary>
        /// Returns the first tag with exactly this name in the application, or null.
        /// </summary>
        public override ITag GetTag(string tagName)
        {
            TagsQuery query = new TagsQuery();
            query.Provider = this.odbProvider;
            query.AndCondition("Application", QueryCondition.Equal, this.Application);
            query.AndCondition("TagName", QueryCondition.Equal, tagName);
            query.LoadAll();

            if (query.Count > 0)
            {
                return (ITag)query[0];
            }

            return null;
        }

        public override IList GetTags()
        {
            return this.GetTags(string.Empty, string.Empty, true);
        }

        public override IList GetTags(string sortExpression)
        {
            return this.GetTags(string.Empty, sortExpression, true);
        }

        /// <summary>
        /// Pages the application's tags in the database: 0 and 0 load all, otherwise rows from
        /// startIndex to startIndex + maximumRows. Tags without content are included.
        /// </summary>
        public override IList GetTags(int startIndex, int maximumRows, string sortExpression)
        {
            TagsQuery tagsQuery = new TagsQuery();
            tagsQuery.Provider = this.odbProvider;
            tagsQuery.AndCondition("Application", QueryCondition.Equal, this.Application);
            if (!string.IsNullOrEmpty(sortExpression))
            {
                tagsQuery.OrderBy = sortExpression;
            }

            if (maximumRows == 0 && startIndex == 0)
            {
                tagsQuery.LoadAll();
            }
            else
            {
                tagsQuery.Load(startIndex + maximumRows, startIndex);
            }


            return tagsQuery;
        }

        /// <summary>
        /// With an owner, the tags are those reached through tagged-content rows with that Owner,
        /// each tag once; without one, every tag of the application. The result is sorted in memory
        /// and, when incldueZeroContentTags is false, tags without any link are left out.
        /// </summary>
        public override IList GetTags(string owner, string sortExpression, bool incldueZeroContentTags)
        {
            TagsQuery query = new TagsQuery();
            query.Provider = this.odbProvider;
            query.AndCondition("Application", QueryCondition.Equal, this.Application);

            if (!string.IsNullOrEmpty(owner))
            {
                // Owner is stored on the link rows, so the owner's tags are collected from its
                // links and added to query in memory, and query is never loaded from the database.
                TaggedContentQuery tcQuery = new TaggedContentQuery();
                tcQuery.Provider = this.odbProvider;
                tcQuery.AndCondition("Application", QueryCondition.Equal, this.Application);
                tcQuery.AndCondition("Owner", QueryCondition.Equal, owner);
                tcQuery.LoadAll();

                tcQuery.ForEach(delegate(TaggedContent taggedContent)
                {
                    Tag tag = taggedContent.Tag_lnk;

                    if (tag != null)
                    {
                        if (!query.Contains(tag))
                        {
                            query.Add(taggedContent.Tag_lnk);
                        }
                    }
                });

            }
            else
            {
                query.LoadAll();
            }

            this.Sort(query, sortExpression);

            return GetTagsFilteredByCurrentLang(query, incldueZeroContentTags);
        }

        /// <summary>
        /// Returns tags unchanged when zero-content tags are wanted; otherwise a new list of the
        /// tags whose TaggedContent is not empty. No culture is checked.
        /// </summary>
        static System.Collections.IList GetTagsFilteredByCurrentLang(System.Collections.IList tags, bool includeZeroContentTags)
        {
            System.Collections.IList result = new System.Collections.Generic.List<Tag>();
            if (!includeZeroContentTags)
            {
                foreach (Tag tag in tags)
                {
                    if (tag.TaggedContent.Count > 0)
                    {
                        result.Add(tag);
                    }
                }
                return result;
            }
            return tags;
        }
        /// <summary>
        /// Loads the content's links, then the tags whose IDs they hold; a content without links
        /// restricts ID to Guid.Empty so the query returns no arbitrary tags.
        /// </summary>
        public override IList GetTags(Guid contentId)
        {
            TaggedContentQuery tcQuery = new TaggedContentQuery();
            tcQuery.Provider = this.odbProvider;
            tcQuery.AndCondition("ContentID", QueryCondition.Equal, contentId);
            tcQuery.LoadAll();

            TagsQuery query = new TagsQuery();
            query.Provider = this.odbProvider;

            // The first link adds an AND condition on tag ID and every later link an OR condition.
            foreach (TaggedContent item in tcQuery)
            {
                if (tcQuery[0] == item)
                {
                    query.AndCondition("ID", QueryCondition.Equal, item.TagID);
                }
                else
                {
                    query.OrCondition("ID", QueryCondition.Equal, item.TagID);
                }
            }

            if (tcQuery.Count == 0)
            {
                query.AndCondition("ID", QueryCondition.Equal, Guid.Empty);
            }

            query.LoadAll();

            return query;
        }

        /// <summary>
        /// An empty or unknown ID makes GetTag return null, and the overload below then throws
        /// ArgumentNullException.
        /// </summary>
        public override void DeleteTag(Guid tagId)
        {
            this.DeleteTag(this.GetTag(tagId));
        }

        /// <summary>
        /// Deletes only the tag row through the usual reuse-or-join transaction; links to the tag
        /// are not touched here.
        /// </summary>
        public override void DeleteTag(ITag tag)
        {
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            lock (this)
            {
                IOdbClass odbItem = (IOdbClass)tag;
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                Transaction tran = odbItem.CurrentTransaction;
                if (tran == null)
                {
                    tran = new Transaction();
                    tran.Join(odbItem);
                }

                odbItem.Delete();
                tran.Commit();
            }
        }

        /// <summary>
        /// The rating's ID is the rated item's ID, so GetRating finds it by the item's ID; an empty
        /// ID throws ArgumentException, and the transaction is left open for SaveRating.
        /// </summary>
        public override IRating CreateRating(Guid itemId)
        {

            if (itemId == Guid.Empty)
            {
                throw new ArgumentException("Argument itemId cannot have the value of Guid.Empty.");
            }

            lock (this)
            {
                Rating rating = new Rating();
                rating.ID = itemId;
                Transaction tran = new Transaction();
                rating.Application = this.Application;
                rating.Create(tran, this.odbProvider, ObDataCache.Current);
                return rating;
            }
        }

        public override void SaveRating(IRating rating)
        {
            if (rating == null)
            {
                throw new ArgumentNullException("rating");
            }

            lock (this)
            {
                IOdbClass odbItem = (IOdbClass)rating;
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                Transaction tran = odbItem.CurrentTransaction;
                if (tran == null)
                {
                    tran = new Transaction();
                    if (odbItem.CurrentState == OdbObjectStates.Transient)
                    {
                        tran.Create(odbItem, this.odbProvider);
                    }
                    else
                    {
                        tran.Join(odbItem);
                    }
                }
                tran.Commit();
            }
        }

        /// <summary>
        /// Loads by (item ID, Application) and joins the loaded rating to a new transaction when it
        /// is in none; an empty ID returns null.
        /// </summary>
        public override IRating GetRating(Guid itemId)
        {
            if (itemId == Guid.Empty)
            {
                return null;
            }

            Rating rating = new Rating();
            rating.ID = itemId;
            rating.Application = this.Application;
            rating = rating.LoadByPrimaryKey(this.odbProvider, ObDataCache.Current) as Rating;
            if (rating != null)
            {
                IOdbClass odbItem = rating;
                if (odbItem.CurrentTransaction == null)
                {
                    new Transaction().Join(odbItem);
                }
            }

            return rating;
        }

        public override void DeleteRating(Guid itemId)
        {
            this.DeleteRating(this.GetRating(itemId));
        }

        public override void DeleteRating(IRating rating)
        {
            if (rating == null)
            {
                throw new ArgumentNullException("rating");
            }

            lock (this)
            {
                IOdbClass odbItem = (IOdbClass)rating;
                if (odbItem.Provider != this.odbProvider)
                {
                    throw new InvalidOperationException(Telerik.Cms.Engine.Data.Resources.Messages.ItemBelongsToOtherProvider);
                }

                Transaction tran = odbItem.CurrentTransaction;
                if (tran == null)
                {
                    tran = new Transaction();
                    tran.Join(odbItem);
                }

                odbItem.Delete();
                tran.Commit();
            }
        }

        #region IEventExecute Members
		/// <summary>
		/// Called whenever one of the methods below (in the #IEventExecute Members) is beeing executed.
		/// </summary>
		/// <param name="args">Contains information about which method did execute, which parameters and object it has operated on.</param>
		protected internal void OnExecuting(ExecutingEventArgs args)
		{
			// Forwards with events on.
			this.OnExecuting(args, true);
		}

		/// <summary>
		/// Called whenever one of the methods below (in the #IEventExecute Members) is beeing executed.
		/// </summary>
		/// <param name="args">Contains information about which method did execute, which parameters and object it has operated on.</param>
        /// <param name="fireEvents">Specifies whether to fire event or not.</param>
		protected internal virtual void OnExecuting(ExecutingEventArgs args, bool fireEvents) {
			// Handlers run synchronously on the calling thread, in subscription order, and only
			// when fireEvents is true and at least one handler is attached.
			if (fireEvents && executing != null)
            {
                executing(this, args);
            }
			
		}
		
		/// <summary>
		/// Called whenever one of the methods below (in the #IEventExecute Members) has finished execution
		/// </summary>
		/// <param name="args">Contains information about which method did execute, which parameters and object it has operated on.</param>
		protected internal void OnExecuted(ExecutedEventArgs args) {
            this.OnExecuted(args, true);
        }

		/// <summary>
		/// Called whenever one of the methods below (in the #IEventExecute Members) has finished execution
		/// </summary>
		/// <param name="args">Contains information about which method did execute, which parameters and object it has operated on.</param>
        /// <param name="fireEvents">Specifies whether to fire event or not.</param>
        protected internal virtual void OnExecuted(ExecutedEventArgs args, bool fireEvents)
        {
            if (fireEvents && executed != null)
            {
                executed(this, args);
            }

        }

        /// <summary>
        /// Fires before one of the Create*(...), Save*(...) and Save*(...) methods has finished its execution.
        /// </summary>
		public event EventHandler<Telerik.ExecutingEventArgs> Executing
		{
			// Synchronized on an instance accessor locks the instance, the same lock the provider
			// methods take with lock(this), so subscribing waits while such a method runs.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.executing += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				this.executing -= value;
			}
		}
		
		/// <summary>
        /// Fires immediately after some of the Create*(...), Save*(...) or Save*(...) methods has finished its execution.
        /// </summary>
		public event EventHandler<ExecutedEventArgs> Executed
		{
			// Same instance lock as the Executing accessors, so both events change their handlers
			// one caller at a time.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.executed += value;
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				this.executed -= value;
			}
		}
        #endregion

        #region IPublishingProvider Members

        /// <summary>
        /// Reports whether any meta-data row of this application with key Publication_Date has a
        /// date strictly after fromDate and strictly before the current UTC time. Only SQL-based
        /// providers are queried; other providers, and a null scalar, give false.
        /// </summary>
        public virtual bool CheckLastPublished(DateTime fromDate)
		{
			if (this.odbProvider is SQLDataProvider)
			{
				SQLDataProvider odp = this.odbProvider as SQLDataProvider;
				Nolics.ORMapper.DataProviders.Connection connection = odp.GetConnection();
				try
				{
					IDbCommand command = connection.CreateCommand();
					
					// The placeholders in the SQL text carry the database's prefix, while the
					// parameter names below are plain app, dateFrom and dateTo.
					string paramIndicator = string.Empty;

                    if (this.odbProvider is OracleProvider)
                    {
                        paramIndicator = ":";
                    }
                    else if (command.GetType().ToString().Equals("MySql.Data.MySqlClient.MySqlCommand"))
                    {
                        paramIndicator = "?";
                    }
                    else
                    {
                        paramIndicator = "@";
                    }
					
					command.CommandText = string.Format("select count(*) \r\nfrom sf_GCMetaData \r\nwhere Application = {0}app and keyValue = 'Publication_Date' and DateTimeValue > {0}dateFrom and DateTimeValue < {0}dateTo", paramIndicator);

                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "app";
                parameter.DbType = DbType.String;
                parameter.Value = this.app;
                command.Parameters.Add(parameter);
                parameter = command.CreateParameter();
                parameter.ParameterName = "dateFrom";
                parameter.DbType = DbType.DateTime;
                // fromDate is converted to UTC, as every date condition in this provider is, and
                // the upper bound is the current UTC time.
                parameter.Value = fromDate.ToUniversalTime();
                command.Parameters.Add(parameter);
                parameter = command.CreateParameter();
                parameter.ParameterName = "dateTo";
                parameter.DbType = DbType.DateTime;
                parameter.Value = DateTime.UtcNow;
                command.Parameters.Add(parameter);

					object result = command.ExecuteScalar();
					if (result != null)
					{
						int count = Convert.ToInt32(result);
						return (count > 0);
					}
				}
				finally
				{
					odp.ReleaseConnection(connection);
				}
			}

			return false;
		}

		#endregion

        #region IStreamingContentProvider Members

        public override long StreamingChunkSize
        {
            get
            {
                // Reads and writes the shared configuration handler, so the value is common to
                // every provider using ConfigHelper.Handler.
                return ConfigHelper.Handler.StreamingChunkSize;
            }
            set
            {
                ConfigHelper.Handler.StreamingChunkSize = value;
            }
        }

        public override bool StreamingIsEnabled
        {
            get
            {
                return ConfigHelper.Handler.StreamingIsEnabled;
            }
            set
            {
                ConfigHelper.Handler.StreamingIsEnabled = value;
            }
        }

        /// <summary>
        /// Created on first access to AvailableStreamingProviders and kept for the provider's
        /// lifetime.
        /// </summary>
        private IDictionary<string, IStreamingContentProvider> streamingProviders;

        public override IDictionary<string, IStreamingContentProvider> AvailableStreamingProviders
        {
            get
            {

                // The dictionary and its chunk streaming entry are created on first access; the
                // same dictionary is returned each time, so entries added by callers stay in it.
                if (this.streamingProviders == null)
                {
                    this.streamingProviders = new Dictionary<string, IStreamingContentProvider>();
                }


                if (!this.streamingProviders.ContainsKey("Nolics"))
                {
                    this.streamingProviders.Add("Nolics", new ChunkStreamingProvider(this));
                }

                return this.streamingProviders;
            }
        }

        public override string DefaultStreamingProvider
        {
            get
            {
                // Comes from the configuration handler and is not checked against
                // AvailableStreamingProviders here.
                return ConfigHelper.Handler.StreamingProviderName;
            }
        }

        #endregion

		/// <summary>
		/// Called when an instance of this IDataProvider is initialized with the provided name and configuration.
		/// </summary>
		/// <param name="name">The name that was given to this IDataProvider implementation like it appears
		/// in the Telerik CMS configuration.
		/// <para>Setting the name via Web.config like in the example below would result in the name "mssql".
		/// See example:</para>
		/// <code>&lt;cmsEngine defaultProvider="mssql">
		/// </code>
		/// </param>
		/// <param name="config">The configuration, that was declared for this instance in Web.config
		/// In that case this name value pair collection would contain <c>name</c> and <c>applicationName</c>:
		/// <code>&lt;provider name="mssql" type="Telerik.Cms.Engine.Data.SqlContentProvider" connectionStringName="SampleConnection" applicationName="sampleapp" /></code>
		/// </param>
		/// <exception cref="ArgumentException">Thrown if an exception occured during initialization.</exception>
		public override void Initialize(string name, NameValueCollection config)
		{
			// A missing name becomes "DefaultContentProvider", which is then also passed to
			// NolicsHelper.SetConnection and base.Initialize.
			if (string.IsNullOrEmpty(name))
			{
				name = "DefaultContentProvider";
			}

			// A missing or empty description is replaced with the resource default; config must
			// not be null.
			if (string.IsNullOrEmpty(config["description"]))
			{
				config.Remove("description");
				config.Add("description", Telerik.Cms.Engine.Data.Resources.Messages.DefaultContentProviderDescription);
			}

			// The application name must be set before any variable is read or any query runs,
			// since all of them are scoped by it.
			this.app = ApplicationHelper.GetApplication(config);

            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            DataConnection.Initialize(false, executingAssembly);
            // The ORM provider must exist before GetVariable below, which loads through it.
            this.odbProvider = NolicsHelper.SetConnection(config["connectionStringName"], name);

            int lastVersion = 0;
            bool mustUpgrade = false;
            // The assembly's build number serves as the schema version and is compared with the
            // global SchemaVersion variable.
            int assemblyVersion = executingAssembly.GetName().Version.Build;

            try
            {
                // A missing variable reads as an empty string, and int.Parse throws on it or on
                // any non-number, so a new or unreadable database also upgrades, with lastVersion
                // left at 0.
                lastVersion = int.Parse(this.GetVariable("SchemaVersion", true));
                if (lastVersion != assemblyVersion)
                {
                    mustUpgrade = true;
                }
            }
            catch
            {
                mustUpgrade = true;
            }

            if (mustUpgrade)
            {
                // Upgrading requires unrestricted SecurityPermission; without it
                // ProviderDatabaseUpgradeException is thrown and the provider does not initialize.
                SecurityPermission p = new SecurityPermission(PermissionState.Unrestricted);
                if (!SecurityManager.IsGranted(p))
                {
                    throw new ProviderDatabaseUpgradeException(this);
                }

                // Upgrade runs before the data migrations, so they work against the upgraded
                // schema.
                this.odbProvider.Upgrade();

				// Data migrations run only for an existing database, lastVersion above 0, on a
				// SQL-based provider; each step is chosen by comparing the stored version with a
				// threshold.
				if (lastVersion > 0)
				{
					if (this.odbProvider is SQLDataProvider)
					{
                        SQLDataProvider odp = this.odbProvider as SQLDataProvider;
                        Connection connection = odp.GetConnection();
                        try
                        {
                            IDbCommand command = connection.CreateCommand();

                            // Below 1700: text content rows become content versions, old meta-data
                            // rows are copied into sf_GCMetaData per language, and LoweredUrl is
                            // filled.
                            if (lastVersion < 1700)
                            {

                                // Errors in the version migration are discarded, and the meta-data
                                // migration after it still runs.
                                try
                                {

                                    command.CommandText = "select count(*) from sf_CmsTextContent";
                                    int i = Convert.ToInt32(command.ExecuteScalar());
                                    // Versions are built from text content only when text content
                                    // exists and no version does yet; when versions already exist,
                                    // their created date and owner are copied from the base rows
                                    // instead.
                                    if (i > 0)
                                    {
                                        command.CommandText = "select count(*) from sf_CmsContentVersion";
                                        i = Convert.ToInt32(command.ExecuteScalar());
                                        if (i == 0)
                                        {

                                            List<TextContItem> list = new List<TextContItem>();

                                            // Rows are ordered by ID so that all rows of one
                                            // content item are read together.
                                            command.CommandText = "select ID, Culture from sf_CmsTextContent order by ID";
                                            IDataReader reader2 = command.ExecuteReader();
                                            while (reader2.Read())
                                            {
                                                list.Add(new TextContItem(reader2.GetGuid(0), reader2.GetInt32(1)));
                                            }
                                            reader2.Close();

                                            StringBuilder insert = new StringBuilder("insert into sf_CmsContentVersion (Application, ID, LangID, DateCreatedLoc, DateModifiedLoc, StatusLoc, OwnerLoc ) select T1.Application, T1.ID, T1.Culture, T2.DateCreated, T2.DateModified, T2.Status, T2.Owner from sf_CmsTextContent T1 inner join sf_CmsContentBase T2 on T1.Application = T2.Application AND T1.ID = T2.ID");

                                            Guid curContId = Guid.Empty, defContId = Guid.Empty;
                                            TextContItem defItem = null;
                                            // For each content ID the loop picks at most one row
                                            // to relabel as culture 127: the row in the default
                                            // culture, or else the last row seen whose parent
                                            // culture is the default. defContId marks an ID that
                                            // already has a 127 row or an exact default row, and
                                            // later rows of that ID are skipped. The chosen row is
                                            // updated when the next ID starts, and for the last ID
                                            // after the loop.
                                            foreach (TextContItem item in list)
                                            {
                                                if (item.LangID == 127 || item.ID == defContId)
                                                {
                                                    defContId = item.ID;
                                                    continue;
                                                }

                                                if (curContId == Guid.Empty)
                                                {
                                                    curContId = item.ID;
                                                }

                                                if (item.ID != curContId)
                                                {
                                                    curContId = item.ID;
                                                    if (defItem != null)
                                                    {
                                                        // The update is written before moving on, so the
                                                        // relabeled row is in place when the insert below
                                                        // copies Culture into LangID.
                                                        command.CommandText = string.Format("update sf_CmsTextContent set Culture = 127 where ID = '{0}' and Culture = {1}", defItem.ID, defItem.LangID);
                                                        command.ExecuteNonQuery();
                                                        defItem = null;
                                                    }
                                                }

                                                CultureInfo cult = CultureInfo.GetCultureInfo(item.LangID);
                                                if (cult.Equals(Telerik.Localization.LocalizationManager.DefaultCulture))
                                                {
                                                    defItem = item;
                                                    defContId = item.ID;
                                                }
                                                else
                                                {
                                                    // A row whose culture's parent is the default
                                                    // culture is only a candidate: a later exact
                                                    // default-culture row for the same ID replaces it.
                                                    if (cult.Parent != null && cult.Parent != CultureInfo.InvariantCulture && cult.Parent.Equals(Telerik.Localization.LocalizationManager.DefaultCulture))
                                                    {
                                                        defItem = item;
                                                    }
                                                }
                                            }

                                            if (defItem != null)
                                            {
                                                command.CommandText = string.Format("update sf_CmsTextContent set Culture = 127 where ID = '{0}' and Culture = {1}", defItem.ID, defItem.LangID);
                                                command.ExecuteNonQuery();
                                            }

                                            command.CommandText = insert.ToString();
                                            // The insert copies every text content row, relabeled
                                            // ones included, into versions, taking LangID from
                                            // Culture and dates, status and owner from the base
                                            // row.
                                            command.ExecuteNonQuery();
                                        }
                                        else
                                        {
                                            // Errors in copying dates and owners are discarded.
                                            try
                                            {
                                                command.CommandText = "update sf_CmsContentVersion set DateCreatedLoc = (select DateCreated from sf_CmsContentBase where sf_CmsContentBase.Application=sf_CmsContentVersion.Application and sf_CmsContentBase.ID=sf_CmsContentVersion.ID)";
                                                command.ExecuteNonQuery();
                                                command.CommandText = "update sf_CmsContentVersion set OwnerLoc = (select Owner from sf_CmsContentBase where sf_CmsContentBase.Application=sf_CmsContentVersion.Application and sf_CmsContentBase.ID=sf_CmsContentVersion.ID)";
                                                command.ExecuteNonQuery();
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }

                                // The meta-data migration copies rows only when the old table has
                                // rows and sf_GCMetaData is empty; any error, such as the old
                                // table being absent, skips the rest of this block, the drop
                                // included.
                                try
                                {
                                    command.CommandText = "select count(*) from sf_CmsContentMetaData";
                                    int i = Convert.ToInt32(command.ExecuteScalar());
                                    if (i > 0)
                                    {
                                        command.CommandText = "select count(*) from sf_GCMetaData";
                                        i = Convert.ToInt32(command.ExecuteScalar());
                                        if (i == 0)
                                        {
                                            // Keys without a colon are copied with LangID 127.
                                            command.CommandText = "insert into sf_GCMetaData " +
                                                "(sf_GCMetaData.ContentID, " +
                                                "sf_GCMetaData.LangID, " +
                                                "sf_GCMetaData.KeyValue, " +
                                                "sf_GCMetaData.ValueType, " +
                                                "sf_GCMetaData.ShortText, " +
                                                "sf_GCMetaData.LongText, " +
                                                "sf_GCMetaData.DateTimeValue, " +
                                                "sf_GCMetaData.IntegerValue, " +
                                                "sf_GCMetaData.FloatValue, " +
                                                "sf_GCMetaData.GuidValue, " +
                                                "sf_GCMetaData.Boolean, " +
                                                "sf_GCMetaData.Binary, " +
                                                "sf_GCMetaData.Status, " +
                                                "sf_GCMetaData.CntPrntID,  " +
                                                "sf_GCMetaData.Application) \r\n" +
                                                "select t1.ContentID, 127, t1.KeyValue, t1.ValueType, t1.ShortText, t1.LongText, t1.DateTimeValue, t1.IntegerValue, t1.FloatValue, t1.GuidValue, t1.Boolean, t1.Binary, t1.Status, t1.CntPrntID, t1.Application from sf_CmsContentMetaData t1  where t1.KeyValue not like '%:%'";
                                            command.ExecuteNonQuery();

                                            List<TextContItem> list = new List<TextContItem>();
                                            // Keys of the form name:culture hold a translation;
                                            // only those for a culture that is neither the default
                                            // nor a child of it are kept, with the culture's LCID
                                            // and the bare name. Example: Title:de-DE is stored as
                                            // key Title with the LCID of de-DE.
                                            command.CommandText = "select t1.ContentID, t1.KeyValue from sf_CmsContentMetaData t1 where t1.KeyValue like '%:%' order by t1.ContentID";
                                            using (IDataReader reader2 = command.ExecuteReader())
                                            {
                                                while (reader2.Read())
                                                {

                                                    string[] values = reader2.GetString(1).Split(':');
                                                    if (values.Length == 2)
                                                    {
                                                        // GetCultureInfo throws on an unknown culture name,
                                                        // which ends this whole block through the catch
                                                        // below.
                                                        CultureInfo cult = CultureInfo.GetCultureInfo(values[1]);
                                                        if (cult != null && !cult.Equals(Telerik.Localization.LocalizationManager.DefaultCulture))
                                                        {
                                                            if (cult.Parent == null || cult.Parent == CultureInfo.InvariantCulture || !cult.Parent.Equals(Telerik.Localization.LocalizationManager.DefaultCulture))
                                                            {
                                                                list.Add(new TextContItem(reader2.GetGuid(0), cult.LCID, values[0]));
                                                            }
                                                        }
                                                    }
                                                }

                                                reader2.Close();
                                            }

                                            foreach (TextContItem item in list)
                                            {
                                                CultureInfo cult = CultureInfo.GetCultureInfo(item.LangID);
                                                // Each translated row is inserted alone, so a
                                                // failure skips only that row.
                                                try
                                                {
                                                    // {0} is the bare key with quotes doubled, {1} the
                                                    // content ID, {2} the culture name and {3} its LCID;
                                                    // the row matched is the one whose key is
                                                    // name:culture.
                                                    command.CommandText = string.Format("insert into sf_GCMetaData " +
                                                        "(sf_GCMetaData.ContentID, " +
                                                        "sf_GCMetaData.LangID, " +
                                                        "sf_GCMetaData.KeyValue, " +
                                                        "sf_GCMetaData.ValueType, " +
                                                        "sf_GCMetaData.ShortText, " +
                                                        "sf_GCMetaData.LongText, " +
                                                        "sf_GCMetaData.DateTimeValue, " +
                                                        "sf_GCMetaData.IntegerValue, " +
                                                        "sf_GCMetaData.FloatValue, " +
                                                        "sf_GCMetaData.GuidValue, " +
                                                        "sf_GCMetaData.Boolean, " +
                                                        "sf_GCMetaData.Binary, " +
                                                        "sf_GCMetaData.Status, " +
                                                        "sf_GCMetaData.CntPrntID,  " +
                                                        "sf_GCMetaData.Application) \r\n" +
                                                        "select t1.ContentID, {3}, '{0}', t1.ValueType, t1.ShortText, t1.LongText, t1.DateTimeValue, t1.IntegerValue, t1.FloatValue, t1.GuidValue, t1.Boolean, t1.Binary, t1.Status, t1.CntPrntID, t1.Application from sf_CmsContentMetaData t1  where t1.ContentID='{1}' and t1.KeyValue = '{0}:{2}'", item.TextData.Replace("'", "''"), item.ID, cult.Name, item.LangID);
                                                    command.ExecuteNonQuery();
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                    }

                                    // Copies each LangID 127 meta-data row to every other language
                                    // the content has a version in, wherever that language has no
                                    // row for the key yet, so each version gets a full set of
                                    // keys.
                                    command.CommandText = "insert into sf_GCMetaData " +
                                        "(sf_GCMetaData.ContentID, " +
                                        "sf_GCMetaData.LangID, " +
                                        "sf_GCMetaData.KeyValue, " +
                                        "sf_GCMetaData.ValueType, " +
                                        "sf_GCMetaData.ShortText, " +
                                        "sf_GCMetaData.LongText, " +
                                        "sf_GCMetaData.DateTimeValue, " +
                                        "sf_GCMetaData.IntegerValue, " +
                                        "sf_GCMetaData.FloatValue, " +
                                        "sf_GCMetaData.GuidValue, " +
                                        "sf_GCMetaData.Boolean, " +
                                        "sf_GCMetaData.Binary, " +
                                        "sf_GCMetaData.Status, " +
                                        "sf_GCMetaData.CntPrntID,  " +
                                        "sf_GCMetaData.Application) " +
                                        "select " +
                                        "t1.ContentID, " +
                                        "t2.LangID, " +
                                        "t1.KeyValue, " +
                                        "t1.ValueType, " +
                                        "t1.ShortText, " +
                                        "t1.LongText, " +
                                        "t1.DateTimeValue, " +
                                        "t1.IntegerValue, " +
                                        "t1.FloatValue, " +
                                        "t1.GuidValue, " +
                                        "t1.Boolean, " +
                                        "t1.Binary, " +
                                        "t1.Status, " +
                                        "t1.CntPrntID, " +
                                        "t1.Application " +
                                        "from " +
                                        "sf_GCMetaData t1 " +
                                        "inner join " +
                                        "sf_CmsContentVersion t2 " +
                                        "on " +
                                        "t1.ContentID = t2.ID and t1.LangID = 127 and t2.LangID <> 127 " +
                                        "where " +
                                        "not exists(select * from sf_GCMetaData where sf_GCMetaData.ContentID = t1.ContentID and sf_GCMetaData.LangID = t2.LangID and sf_GCMetaData.KeyValue = t1.KeyValue)";
                                    command.ExecuteNonQuery();

									// The old table is dropped only after every preceding
									// statement in this block ran without an exception.
									command.CommandText = "drop table sf_CmsContentMetaData";
									command.ExecuteNonQuery();
                                }
                                catch
                                {
                                }


                                // Finishing work
                                command.CommandText = "update sf_CmsContentBase set LoweredUrl = LOWER(Url) where LoweredUrl is null";
                                // LoweredUrl is filled from Url where it is null, for the lookup
                                // in GetContent(url).
                                command.ExecuteNonQuery();
                            }

                            // Below 1919: a null Creator is taken from the OwnerLoc of the
                            // content's version with LangID 127.
                            if (lastVersion < 1919)
                            {
                                // Fix Creator null error
                                command.CommandText = "update sf_CmsContentBase set Creator = (select OwnerLoc from sf_CmsContentVersion where ID = sf_CmsContentBase.ID and LangID = 127) where Creator is null";
                                command.ExecuteNonQuery();
                            }
                        }
						catch{}
						finally
						{
							// Errors in any migration step are discarded, and the connection is
							// still released.
							odp.ReleaseConnection(connection);
						}
					}
				}

				// The schema version is recorded globally after an upgrade, even when migration
				// steps failed, so the next start with the same build does not upgrade again.
				this.SetVariable("SchemaVersion", executingAssembly.GetName().Version.Build.ToString(), true);
			}

			// Base initialization runs last, after the database is ready.
			base.Initialize(name, config);
		}

        /// <summary>
        /// Row holder for the migration: the ID and LangID of a text content or meta-data row, and
        /// for meta-data the key name without its culture suffix.
        /// </summary>
        class TextContItem
        {
            public Guid ID;
            public int LangID;
            public string TextData;

            /// <summary>
            /// Text content rows carry no key name, so TextData is empty.
            /// </summary>
            public TextContItem(Guid id, int langID)
                : this(id, langID, string.Empty)
            {
            }

            public TextContItem(Guid id, int langID, string textData)
            {
                this.ID = id;
                this.LangID = langID;
                this.TextData = textData;
            }
        }
    }
}
