using System;
using Telerik.Cms.Engine.Streaming;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Reflection;
using Telerik.Cms.Engine.Data.Resources;
using Telerik.Cms.Engine.Data.ChunkStreaming;

namespace Telerik.Cms.Engine.Data.Providers
{
    /// <summary>
    /// Provider for creating streams used for streaming.
    /// </summary>
    public class ChunkStreamingProvider : IStreamingContentProvider, IChunkContentProvider
    {        
        /// <summary>
        /// Owning provider; events, the application name, the chunk size and content lookups all go
        /// through it.
        /// </summary>
        private DefaultProvider provider;
        private Nolics.ORMapper.Base.OdbDataProvider odbProvider;

        public ChunkStreamingProvider(DefaultProvider provider)
        {
            this.provider = provider;
            // The ORM data provider is read by reflection from a private field named "odbProvider"
            // on the DefaultProvider instance; renaming that field makes this constructor throw a
            // NullReferenceException.
            this.odbProvider = (Nolics.ORMapper.Base.OdbDataProvider)provider.GetType().GetField("odbProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(provider);
        }

        private void OnExecuting(ExecutingEventArgs args)
        {
            provider.OnExecuting(args);
        }

        private void OnExecuted(ExecutedEventArgs args)
        {
            provider.OnExecuted(args);
        }

        #region IStreamingContentProvider Members

        /// <summary>
        /// Gets a download stream to the specified item
        /// </summary>
        /// <param name="libraryContent"></param>
        /// <returns></returns>
        public Telerik.Cms.Engine.Streaming.DownloadStream GetDownloadStream(IStreamableContent libraryContent)
        {
            // The cast requires the streamable item to also implement IContent.
            return new ChunkDownloadStream((IContent)libraryContent, this);
        }

        /// <summary>
        /// Gets an upload stream to the specified item
        /// </summary>
        /// <param name="libraryContent"></param>
        /// <returns></returns>
        public Telerik.Cms.Engine.Streaming.UploadStream GetUploadStream(IStreamableContent libraryContent)
        {
            return new ChunkUploadStream(libraryContent, this);
        }

        #endregion

        #region IStreamingContentProvider Members


        /// <summary>
        /// Queues deletion of the chunks of every content version into the item's transaction.
        /// Nothing is committed here; the caller's commit does that.
        /// </summary>
        public void DeleteContent(IStreamableContent content)
        {
            CmsContentBase obj = content as CmsContentBase;

            if (obj != null)
            {

                Nolics.ORMapper.Base.Transaction tran = ((Nolics.ORMapper.Base.IOdbClass)obj).CurrentTransaction;

                // Starts a transaction only when the item is not already in one, so an existing
                // unit of work is reused.
                if (tran == null)
                {
                    tran = new Nolics.ORMapper.Base.Transaction();
                    tran.Join(obj);
                }
                foreach (ContentVersion version in obj.ContentVersions)
                {
                    if (version.Chunks != null)
                    {
                        // Each version is joined only if it has no transaction of its own, because
                        // joining it twice would conflict.
                        if (((Nolics.ORMapper.Base.IOdbClass)version).CurrentTransaction == null)
                        {
                            tran.Join(version);
                        }
                        tran.Delete((Nolics.ORMapper.Base.IOdbClass)version.Chunks);
                    }
                }
            }
        }

        #endregion

        #region IChunkContentProvider Members

        /// <summary>
        /// Gets or sets the size of a chunk.
        /// </summary>
        /// <value></value>
        public long ChunkSize
        {
            get
            {
                // Chunk size is stored on the owning provider, so changes here affect every stream
                // created afterwards.
                return provider.StreamingChunkSize;
            }
            set
            {
                provider.StreamingChunkSize = value;
            }
        }

        /// <summary>
        /// Creates a new instance of chunk info which represents the describing object for the contents
        /// chunks. Based on its <see cref="IChunkInfo.NumberOfChunks"/> and <see cref="IChunkInfo.ChunkSize"/>
        /// properties and navigated via <see cref="IChunkInfo.GetChunk(int)"/>, the rest of the stream's 
        /// chunks are collected.
        /// </summary>
        /// <param name="contentID">
        /// The content item's identifier.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IChunkInfo"/> 
        /// </returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkInfo CreateChunkInfo(Guid contentID)
        {
            // An empty ID is rejected up front instead of being passed on to a content lookup.
            if (contentID == Guid.Empty)
            {
                throw new ArgumentException("contentID cannot be Guid.Empty!");
            }

            IContent cnt = provider.GetContent(contentID);

            return this.CreateChunkInfo(cnt);
        }

        /// <summary>
        /// Creates a new instance of chunk info which represents the describing object for the contents
        /// chunks. Based on its <see cref="IChunkInfo.NumberOfChunks"/> and <see cref="IChunkInfo.ChunkSize"/>
        /// properties and navigated via <see cref="IChunkInfo.GetChunk(int)"/>, the rest of the stream's 
        /// chunks are collected.
        /// </summary>
        /// <param name="contentToAttachTo">
        /// The content item the info is attached to.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IChunkInfo"/> 
        /// </returns>
        /// <remarks>
        /// This method does not do any actual changed in the data source until the commit of the transaction 
        /// for the chunk info.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkInfo CreateChunkInfo(IContent contentToAttachTo)
        {
            if (contentToAttachTo == null)
            {
                throw new ArgumentNullException("contentToAttachTo");
            }

            ChunkInfo info = new ChunkInfo();

            ExecutingEventArgs e = new ExecutingEventArgs("Create", info);
            this.OnExecuting(e);

            // A handler that cancels the event makes this return null, so callers must handle a
            // null chunk info.
            if (e.Cancel)
            {
                info = null;
                return null;
            }

            int lCID;
            // Chunk records are keyed by culture LCID; content with no language uses the invariant
            // culture. The same mapping must be used when creating and querying, or records will
            // not match.
            if (!String.IsNullOrEmpty(contentToAttachTo.Language))
            {
                lCID = CultureInfo.GetCultureInfo(contentToAttachTo.Language).LCID;
            }
            else
            {
                lCID = CultureInfo.InvariantCulture.LCID;
            }

            Nolics.ORMapper.Base.Transaction tran = new Nolics.ORMapper.Base.Transaction();

            info.ContentID = contentToAttachTo.ID;
            info.Application = this.provider.Application;
            info.Culture = lCID;
            // Create only registers the new record in a fresh transaction; it is written when that
            // transaction commits, for example in SaveChunkInfo.
            info.Create(tran, odbProvider, Nolics.ORMapper.Base.ObDataCache.Current);

            // The Executed event carries Guid.Empty instead of the item's ID.
            provider.OnExecuted(new ExecutedEventArgs("Create", Guid.Empty, info.GetType()));

            return info;
        }

        /// <summary>
        /// Gets an existing chunk info representing the describing record for the content's chunks.
        /// </summary>
        /// <param name="contentID">
        /// The content item's identifier.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IChunkInfo"/>, or BaseNullValue if the specified contentID does not exist.
        /// </returns>
        /// <remarks>
        /// This method will fetch the object form the provider and return a version of it, which does not
        /// depend on joins in transactions. Therefore, the functionality of this instance will be limited 
        /// to basic plumbing such as <see cref="Delete(Nolics.ORMapper.Base.Transaction)"/>, which will 
        /// internally create a new transaction, join the instance in it and internally commit it.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkInfo GetChunkInfo(Guid contentID)
        {
            // Returns null for an empty ID instead of throwing, unlike CreateChunkInfo.
            if (contentID == Guid.Empty)
            {
                return null;
            }

            ChunkInfo info = new ChunkInfo();
            info.ContentID = contentID;
            info.Application = provider.Application;

            // The primary key is the content ID together with the application; this lookup does
            // not use the culture.
            info = (ChunkInfo)Nolics.ORMapper.Base.OdbClass.LoadByPrimaryKey(info, odbProvider, Nolics.ORMapper.Base.ObDataCache.Current);

            if (info != null)
            {
                Nolics.ORMapper.Base.IOdbClass odb = (Nolics.ORMapper.Base.IOdbClass)info;
                // A loaded record is joined to a new transaction so that later Save or Delete
                // calls can commit it without the caller supplying one.
                if (odb.CurrentTransaction == null)
                {
                    Nolics.ORMapper.Base.Transaction tran = new Nolics.ORMapper.Base.Transaction();
                    tran.Join(odb);
                }
            }

            return info;
        }

        /// <summary>
        /// Gets an already created <see cref="IChunkInfo"/> which is assigned to the specified content.
        /// </summary>
        /// <param name="content">The content to obtain the info for.</param>
        /// <returns>
        /// An instance of <see cref="IChunkInfo"/>, or BaseNullValue if the specified contentID does not exist.
        /// </returns>
        /// <remarks>
        /// This method will fetch the object form the provider and return a version of it, which does not
        /// depend on joins in transactions. Therefore, the functionality of this instance will be limited 
        /// to basic plumbing such as <see cref="Delete(Nolics.ORMapper.Base.Transaction)"/>, which will 
        /// internally create a new transaction, join the instance in it and internally commit it.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkInfo GetChunkInfo(IContent content)
        {
            if (content == null)
            {
                return null;
            }

            // No data-source access: this only returns the content's Content value when it already
            // is an IChunkInfo.
            return content.Content as IChunkInfo;
        }

        /// <summary>
        /// Removes the instance from the data source
        /// </summary>
        /// <param name="chunkInfoToDelete">The item to be deleted</param>
        /// <remarks>
        /// This methoid works in its own individual transaction and commits right after the deletion. If
        /// the object has already been joined or used in another transaction, this method will use this one
        /// instead.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DeleteChunkInfo(IChunkInfo chunkInfoToDelete)
        {
            if (chunkInfoToDelete == null)
            {
                throw new ArgumentNullException("chunkInfoToDelete");
            }

            ExecutingEventArgs e = new ExecutingEventArgs("Delete", chunkInfoToDelete);
            OnExecuting(e);

            if (e.Cancel)
            {
                return;
            }

            Nolics.ORMapper.Base.IOdbClass odb = (Nolics.ORMapper.Base.IOdbClass)chunkInfoToDelete;
            // Items loaded through another ORM provider are rejected, so a transaction never mixes
            // providers.
            if (odb.Provider != odbProvider)
            {
                throw new InvalidOperationException(Messages.ItemBelongsToOtherProvider);
            }

            Nolics.ORMapper.Base.Transaction tran = odb.CurrentTransaction;
            if (tran == null)
            {
                tran = new Nolics.ORMapper.Base.Transaction();
                tran.Join(odb);
            }

            // Deletion is committed right away, even when the transaction came from the item
            // itself, so any other pending changes in that transaction are committed too.
            odb.Delete();
            tran.Commit();

            OnExecuted(new ExecutedEventArgs("Delete", Guid.Empty, chunkInfoToDelete.GetType()));
        }

        /// <summary>
        /// Saves the instance into the data source, depending on the commit of the transaction.
        /// </summary>
        /// <param name="chunkToSave">The item to be saved</param>
        /// <remarks>
        /// This methoid works in its own individual transaction and commits right after saving. If
        /// the object has already been joined or used in another transaction, this method will use this one
        /// instead.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveChunkInfo(IChunkInfo chunkToSave)
        {
            if (chunkToSave == null)
            {
                throw new ArgumentNullException("chunkToSave");
            }

            ExecutingEventArgs e = new ExecutingEventArgs("Save", chunkToSave);
            OnExecuting(e);

            if (e.Cancel)
            {
                return;
            }

            Nolics.ORMapper.Base.IOdbClass odb = (Nolics.ORMapper.Base.IOdbClass)chunkToSave;
            if (odb.Provider != odbProvider)
            {
                throw new InvalidOperationException(Messages.ItemBelongsToOtherProvider);
            }

            Nolics.ORMapper.Base.Transaction tran = odb.CurrentTransaction;
            if (tran == null)
            {
                tran = new Nolics.ORMapper.Base.Transaction();

                // An object in the default state has never been attached to the ORM, so it is
                // created in the transaction instead of joined.
                if (odb.CurrentState == default(Nolics.ORMapper.Base.OdbObjectStates))
                {
                    tran.Create(odb, odbProvider);
                }
                else
                {
                    tran.Join(odb);
                }
            }
            tran.Commit();

            OnExecuted(new ExecutedEventArgs("Save", Guid.Empty, chunkToSave.GetType()));

        }

        /// <summary>
        /// Tries to load the content's corresponing IChunkInfo class from the data source
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkInfo QueryChunkInfo(IContent content)
        {
            if (content == null)
            {
                return null;
            }

            return QueryChunkInfo(content.ID);
        }
        
        /// <summary>
        /// Tries to load the corresponing info from the data source
        /// </summary>
        /// <param name="contentID"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkInfo QueryChunkInfo(Guid contentID)
        {
            // Matches on application and content ID only; when several records match, the first
            // one is returned.
            ChunkInfoQuery query = new ChunkInfoQuery();
            query.Provider = odbProvider;
            query.AndCondition("Application", Nolics.ORMapper.Base.QueryCondition.Equals, this.provider.Application);
            query.AndCondition("ContentID", Nolics.ORMapper.Base.QueryCondition.Equals, contentID);
            query.LoadAll();

            if(query.Count > 0)
            {
                ChunkInfo info = query[0];
                return info;
            }

            return null;
        }

        /// <summary>
        /// Tries to fetch the corresponding instance of <see cref="IChunkData"/> from the data source
        /// </summary>
        /// <param name="contentAttachedTo"></param>
        /// <param name="ordinal"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkData QueryChunkData(IContent contentAttachedTo, int ordinal)
        {
            if (contentAttachedTo == null)
            {
                return null;
            }

            int lCID;
            if (!String.IsNullOrEmpty(contentAttachedTo.Language))
            {
                lCID = CultureInfo.GetCultureInfo(contentAttachedTo.Language).LCID;
            }
            else
            {
                lCID = CultureInfo.InvariantCulture.LCID;
            }

            ChunkDataQuery query = new ChunkDataQuery();
            query.Provider = odbProvider;
            query.AndCondition("Application", Nolics.ORMapper.Base.QueryCondition.Equals, this.provider.Application);
            query.AndCondition("ContentID", Nolics.ORMapper.Base.QueryCondition.Equals, contentAttachedTo.ID);
            query.AndCondition("Ordinal", Nolics.ORMapper.Base.QueryCondition.Equals, ordinal);
            // Culture is part of the match, so each language of a content item has its own set of
            // chunks.
            query.AndCondition("Culture", Nolics.ORMapper.Base.QueryCondition.Equals, lCID);


            query.LoadAll();

            if(query.Count > 0)
            {
                return query[0];
            }
            
            return null;
        }

        /// <summary>
        /// Tries to fetch the corresponding instance of <see cref="IChunkData"/> from the data source
        /// </summary>
        /// <param name="contentID"></param>
        /// <param name="ordinal"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkData QueryChunkData(Guid contentID, int ordinal)
        {
            // Resolves the content first so its language can be turned into a culture; unknown
            // content returns null.
            IContent cnt = provider.GetContent(contentID);            
            if(cnt!=null)
            {
                return QueryChunkData(cnt, ordinal);
            }
     
            return null;
        }

        /// <summary>
        /// Creates a new instance IChunkData in the context of a content
        /// </summary>
        /// <param name="contentID">The contentID of the parent <see cref="IChunkInfo"/> instance</param>
        /// <param name="ordinal">The ordinal of the chunk</param>
        /// <remarks>The newly created instance is not sent to the data store until the enclosing instance is saved.</remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkData CreateChunkData(Guid contentID, int ordinal)
        {
            // When the content is not found, the overload below returns null instead of throwing.
            IContent cnt = provider.GetContent(contentID);
            return CreateChunkData(cnt, ordinal);
        }

        /// <summary>
        /// Creates a new instance IChunkData in the context of a content
        /// </summary>
        /// <param name="contentToAttachTo">The content the chunk belongs to</param>
        /// <param name="ordinal">The ordinal of the chunk</param>
        /// <remarks>The newly created instance is not sent to the data store until the enclosing instance is saved.</remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkData CreateChunkData(IContent contentToAttachTo, int ordinal)
        {
            if (contentToAttachTo == null)
            {
                return null;
            }

            ChunkData data = new ChunkData();

            ExecutingEventArgs e = new ExecutingEventArgs("Create", data);
            this.OnExecuting(e);
            if (e.Cancel)
            {
                return null;
            }

            int lCID;
            if (!String.IsNullOrEmpty(contentToAttachTo.Language))
            {
                lCID = CultureInfo.GetCultureInfo(contentToAttachTo.Language).LCID;
            }
            else
            {
                lCID = CultureInfo.InvariantCulture.LCID;
            }

            Nolics.ORMapper.Base.Transaction tran = new Nolics.ORMapper.Base.Transaction();
            data.Application = provider.Application;
            data.Culture = lCID;
            data.ContentID = contentToAttachTo.ID;
            data.Ordinal = ordinal;

            // The chunk is only registered in a new transaction; SaveChunkData commits it.
            data.Create(tran, odbProvider, Nolics.ORMapper.Base.ObDataCache.Current);

            OnExecuted(new ExecutedEventArgs("Create", Guid.Empty, data.GetType()));

            return data;
        }

        /// <summary>
        /// Gets an instance of IChunkData in the context of the specified content
        /// </summary>
        /// <param name="contentAttachedTo"></param>
        /// <param name="ordinal"></param>
        /// <returns></returns>
        /// <remarks>
        /// This method will fetch the object form the provider and return a version of it, which does not
        /// depend on joins in transactions. Therefore, the functionality of this instance will be limited 
        /// to basic plumbing such as <see cref="Delete(Nolics.ORMapper.Base.Transaction)"/>, which will 
        /// internally create a new transaction, join the instance in it and internally commit it.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkData GetChunkData(IContent contentAttachedTo, int ordinal)
        {
            if (contentAttachedTo == null)
            {
                return null;
            }

            int lCID;
            if (!String.IsNullOrEmpty(contentAttachedTo.Language))
            {
                lCID = CultureInfo.GetCultureInfo(contentAttachedTo.Language).LCID;
            }
            else
            {
                lCID = CultureInfo.InvariantCulture.LCID;
            }

            ChunkData data = new ChunkData();
            data.ContentID = contentAttachedTo.ID;
            data.Ordinal = ordinal;
            data.Culture = lCID;
            data.Application = provider.Application;

            // The primary key is content ID, ordinal, culture and application, so the language
            // must match the language the chunk was written with.
            data = (ChunkData)Nolics.ORMapper.Base.OdbClass.LoadByPrimaryKey(data, odbProvider, Nolics.ORMapper.Base.ObDataCache.Current);

            if (data != null)
            {
                Nolics.ORMapper.Base.IOdbClass odb = (Nolics.ORMapper.Base.IOdbClass)data;
                if (odb.CurrentTransaction == null)
                {
                    Nolics.ORMapper.Base.Transaction tran = new Nolics.ORMapper.Base.Transaction();
                    tran.Join(odb);
                }
            }

            return data;
        }

        /// <summary>
        /// Gets an instance of IChunkData in the context of the specified content
        /// </summary>
        /// <param name="contentID"></param>
        /// <param name="ordinal"></param>
        /// <returns></returns>
        /// <remarks>
        /// This method will fetch the object form the provider and return a version of it, which does not
        /// depend on joins in transactions. Therefore, the functionality of this instance will be limited 
        /// to basic plumbing such as <see cref="Delete(Nolics.ORMapper.Base.Transaction)"/>, which will 
        /// internally create a new transaction, join the instance in it and internally commit it.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IChunkData GetChunkData(Guid contentID, int ordinal)
        {
            // An empty ID returns null without a lookup.
            if (contentID == Guid.Empty)
            {
                return null;
            }

            IContent cnt = provider.GetContent(contentID);
            return GetChunkData(cnt, ordinal);
        }

        /// <summary>
        /// Removes the instance from the data store depending on the commit of the enclosing transaction of the item.
        /// </summary>		
        /// <remarks>
        /// If the item has not been used in a transaction, it will create a new one, join the instance and
        /// internally commit it immediately.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DeleteChunkData(IChunkData dataToDelete)
        {
            if (dataToDelete == null)
            {
                throw new ArgumentNullException("dataToDelete");
            }

            ExecutingEventArgs e = new ExecutingEventArgs("Delete", dataToDelete);
            OnExecuting(e);
            if (e.Cancel)
            {
                return;
            }

            Nolics.ORMapper.Base.IOdbClass odb = (Nolics.ORMapper.Base.IOdbClass)dataToDelete;
            if (odb.Provider != odbProvider)
            {
                throw new InvalidOperationException(Messages.ItemBelongsToOtherProvider);
            }

            Nolics.ORMapper.Base.Transaction tran = odb.CurrentTransaction;
            if (tran == null)
            {
                tran = new Nolics.ORMapper.Base.Transaction();
                tran.Join(odb);
            }

            odb.Delete();
            tran.Commit();

            OnExecuted(new ExecutedEventArgs("Delete", Guid.Empty, dataToDelete.GetType()));
        }

        /// <summary>
        /// Saves the currently existing data instnace to the data store depending on the commit of the enclosing transaction of the item.
        /// </summary>		
        /// <remarks>
        /// If the item has not been used in a transaction, it will create a new one, join the instance and
        /// internally commit it immediately.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveChunkData(IChunkData dataToDelete)
        {
            if (dataToDelete == null)
            {
                throw new ArgumentNullException("dataToDelete");
            }

            ExecutingEventArgs e = new ExecutingEventArgs("Save", dataToDelete);
            OnExecuting(e);
            if (e.Cancel)
            {
                return;
            }

            Nolics.ORMapper.Base.IOdbClass odb = (Nolics.ORMapper.Base.IOdbClass)dataToDelete;
            if (odb.Provider != odbProvider)
            {
                throw new InvalidOperationException(Messages.ItemBelongsToOtherProvider);
            }

            Nolics.ORMapper.Base.Transaction tran = odb.CurrentTransaction;
            if (tran == null)
            {
                tran = new Nolics.ORMapper.Base.Transaction();

                if (odb.CurrentState == default(Nolics.ORMapper.Base.OdbObjectStates))
                {
                    tran.Create(odb, odbProvider);
                }
                else
                {
                    tran.Join(odb);
                }
            }
            // Commits whichever transaction the chunk belongs to, so other work pending in that
            // transaction is committed with it.
            tran.Commit();

            OnExecuted(new ExecutedEventArgs("Save", Guid.Empty, dataToDelete.GetType()));

        }

        #endregion
    }    
}
