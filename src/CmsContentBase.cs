namespace Telerik.Cms.Engine.Data
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Globalization;
	using System.Runtime.CompilerServices;
	using System.Security.Permissions;
	using System.Web.Caching;

	using Nolics;
	using Nolics.ORMapper.Base;
	using Telerik.Cms.Engine;
	using Telerik.Cms.Engine.Streaming;
	using Telerik.Cms.Engine.Data;
	using Telerik.Cms.Engine.Data.Providers;
    using Telerik.Security.Permissions;
    using Telerik.Caching;
    using Telerik.Web;
	
	[System.ComponentModel.TypeDescriptionProvider(typeof(Telerik.Cms.Engine.ContentTypeDescriptionProvider))]
	[NObject(TableName="sf_CmsContentBase")]
	[DataSource]
	[HostProtectionAttribute(SecurityAction.LinkDemand, SharedState=true)]
	public class CmsContentBase : IOdbEventDelete, IOdbEventCreate, IOdbEventEdit, IOdbEventVerify, IDynamicLinkContainer, IOwnership, ICacheableItem, IStreamableContent, Telerik.Cms.Engine.IContent, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		private IStreamingContentProvider streamingProvider = null;
		#region IDynamicLinkContainer properties

		public string UrlWithExtension
		{
			get
			{
				return ((DefaultProvider)ContentProvider).GetContentUrlWithExtension(this);
			}
		}

		public string ThumbnailUrl {
			get
			{
				return this.Url + ContentProvider.ThumbnailExtension;
			}
		}

		#endregion

		#region Custom Implementation

		private ContentProviderBase provider = null;
		private List<string> langs = null;
		private ContentVersion contentVersion = null;

		private OdbObjectStates executeState = OdbObjectStates.Unchanged;

		/// <summary>
		/// Allows to retrieve and manipulate the content without having to worry about the language version.
		/// </summary>
		public object Content
		{
			get
			{
				return ContentVersion.Content;
			}
			set
			{
				ContentVersion.Content = value;
			}
		}


		/// <summary>
		/// Gets or sets the content language by the name of its culture.
		/// </summary>
		/// <remarks>
		/// <para>
		/// When the language is set, the content version for that language is used
		/// when the content is queried. Otherwise the content is initialized with the
		/// current culture when the Content Property gets queried.
		/// </para>
		/// </remarks>
		public string Language
		{
			get
			{
				if (currentLangID > 0)
				{
					// Only positive LCIDs are mapped to a name; 0 gives an empty string rather
					// than the invariant culture.
					return CultureInfo.GetCultureInfo(currentLangID).Name;
				}
				return string.Empty;
			}
			// An unknown or invalid culture name does not throw; it quietly resets LangID to 0,
			// which means the current culture is used when content is read.
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					try
					{
						LangID = CultureInfo.GetCultureInfo(value).LCID;
					}
					catch
					{
						LangID = 0;
					}
				}
				else
				{
					LangID = 0;
				}
			}
		}

		private int currentLangID;

		/// <summary>
		/// Gets or sets the current Language Code for the content.
		/// </summary>
		public int LangID
		{
			get
			{
				return currentLangID;
			}
			set
			{
				// Clears the cached version only on an actual change, so setting the same ID keeps
				// the current version and any unsaved edits to it.
				if (currentLangID != value)
				{
					currentLangID = value;
					contentVersion = null;
				}
			}
		}

		/// <summary>
		/// Gets a list of the available languages for the content.
		/// </summary>
		public IList<string> Languages
		{
			get
			{
				// The language list is built once and cached. Versions added later, for example by
				// CreateLanguageVersion, are not reflected until a new instance is loaded.
				if (langs == null)
				{
					langs = new List<string>(ContentVersions.Count);
					foreach (ContentVersion v in ContentVersions_static)
					{
						langs.Add(CultureInfo.GetCultureInfo(v.LangID).Name);
					}
				}
				return langs;
			}
		}

		/// <summary>
		/// Gets the name of the provider that is used to save the content.
		/// </summary>
		public string ProviderName
		{
			get
			{
				return ((IOdbView)this).Provider.Name;
			}
		}

		/// <summary>
		/// Gets the ContentProvider
		/// </summary>
		public ContentProviderBase ContentProvider
		{
			get
			{
				if (provider == null)
				{
					provider = ContentManager.Providers[ProviderName];
				}
				return provider;
			}
		}

		/// <summary>
		/// Gets a reference to the streaming provider used to stream the file.
		/// </summary>
		public IStreamingContentProvider StreamingProvider
		{
			get
			{
				// Only a failed lookup is retried later. An empty StreamingProviderName always
				// yields null, and a successful lookup stays cached even if the name changes
				// afterwards.
				if (streamingProvider == null && !string.IsNullOrEmpty(StreamingProviderName))
				{
					if (!ContentProvider.AvailableStreamingProviders.TryGetValue(StreamingProviderName, out streamingProvider))
					{
						streamingProvider = null;
					}
				}
				return streamingProvider;
			}
		}

		

		#region IMetaResource Members

		/// <summary>
		/// Gets the value for a specific key from the <see name="ResourceDataCollection">ResourceDataCollection</see> collection
		/// corresponding to the current culture
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public virtual object GetMetaData(string key)
		{
			return ContentVersion.GetMetaData(key);
		}

		/// <summary>
		/// Sets the respecitve value of the specified key in the <see name="ResourceDataCollection">ResourceDataCollection</see>
		/// corresponding to the current culture
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public virtual void SetMetaData(string key, object value)
		{
			ContentVersion.SetMetaData(key, value);
		}

		#endregion

		#endregion

		#region Event handlers

		public void DeleteObject()
		{
			Transaction trans = ((IOdbClass)this).CurrentTransaction;

			if (ContentVersions.Count > 0)
			{
				// Stored file data is removed only when versions exist and a streaming provider
				// name resolves; an item without versions leaves its streamed data untouched.
				if (StreamingProvider != null)
				{
					StreamingProvider.DeleteContent(this);
				}
				// The versions are copied into a list first because deleting them through the
				// transaction can change the live relation while it is being enumerated.
				List<ContentVersion> versions = new List<ContentVersion>(ContentVersions_static);
				foreach (ContentVersion version in versions)
				{
					trans.Delete(version);
				}
			}

			// Tags and comments are cleaned through the provider named by this item, independent
			// of the ORM cascade done in nn_DeleteObject.
			ContentManager.Providers[this.ProviderName].DetachTagsFromContent(ID);
			// Comments are fetched and deleted in two identical passes; the second pass catches
			// any comments still returned by the provider after the first round of deletions.
			IList items = ContentManager.Providers[this.ProviderName].GetComments(ID, false, String.Empty);
			foreach (IComment item in items)
				ContentManager.Providers[this.ProviderName].DeleteComment(item);
			items = ContentManager.Providers[this.ProviderName].GetComments(ID, false, String.Empty);
			foreach (IComment item in items)
				ContentManager.Providers[this.ProviderName].DeleteComment(item);
		}

		public void CreateObject(OdbDataProvider provider)
		{
			//On create of the object store the user in the creator field
			this.Creator = Telerik.Security.SecurityManager.GetCurrentUserName();
		}

		public void EditObject()
		{
		}

		/// <summary>
		/// Called before the item is saved. A version created or selected in memory is created in
		/// the same transaction when the item is new, or joined to it otherwise, so the version is
		/// saved with the item.
		/// </summary>
		public void EditingObject(Nolics.ORMapper.Base.Transaction transaction)
		{
			if (this.contentVersion != null)
			{
				IOdbClass odb = this;
				if (odb.CurrentState == OdbObjectStates.New)
				{
					transaction.Create(contentVersion, ((IOdbView)odb).Provider);
				}
				else
				{
					transaction.Join(contentVersion);
				}
			}
		}

		/// <summary>
		/// Runs at verification time and recomputes Url from the provider's URL rewriter, or from
		/// the default content rewriter when the provider has none. LoweredUrl is kept as the
		/// lower-case copy that is indexed for lookups, so both must be set together.
		/// </summary>
		public void VerifyObject()
		{
			IOdbClass odb = this;
			if (odb.CurrentState != OdbObjectStates.Deleted)
			{
				UrlRewriterService urs = ContentProvider.GetUrlRewriterService(this);
				if (urs != null)
                {
                    this.Url = urs.GetItemUrl(this, false);
                }
                else
                {
                    this.Url = ContentUrlRewriterService.Instance.GetItemUrl(this, false);
                }
				// Throws if the rewriter returns null. ToLower uses the current culture, so the
				// stored lowered value can depend on the server culture.
				this.LoweredUrl = this.Url.ToLower();
			}
		}

		#endregion

		#region Public Methods and Properties

		/// <summary>
		/// Returns the count of the comments that the given user have not read.
		/// </summary>
		/// <param name="userName">Identity of the user which have not or have read the comments.</param>
		/// <returns>The count of the comments that the user have not read.</returns>
		public int UnreadCommentsCount(string userName)
		{
			int res = 0;
			foreach (Comment comment in Comments)
			{
				bool isRead = false;
				foreach (ReadComment read in comment.ReadStatus)
				{
					// A read record with an empty user marks the comment as read for everyone.
					// Example: three comments where one has an empty-user record and one was read
					// by userName gives a count of 1.
					if (read.User == userName || read.User == string.Empty)
						isRead = true;
				}
				if (!isRead)
                    res++;
			}

			return res;
		}

        #endregion

        internal ContentVersion ContentVersion
		{
			get
			{
				// Resolves the version lazily and again whenever LangID has changed since the last
				// lookup. LangID 0 or below means "no language set" and falls back to the
				// provider's current culture LCID.
				if (contentVersion == null || contentVersion.LangID != currentLangID)
				{
					int newLangID = (currentLangID > 0)? currentLangID : ContentProvider.GetCurrentCulture().LCID;

					Transaction trans = ((IOdbClass)this).CurrentTransaction;

					// With no versions at all, nothing is created here and the getter returns null
					// (or a stale cached version), so callers such as Content, Owner or Status
					// fail on an item that has no version yet.
					if (ContentVersions.Count > 0)
					{
						foreach (ContentVersion v in ContentVersions_static)
						{
							if (v.LangID == newLangID)
							{
								contentVersion = v;
								// An existing version is joined to this object's transaction so
								// that edits to it are committed or rolled back together with the
								// item.
								if (trans != null)
								{
									trans.Join(contentVersion);
								}
								break;
							}
						}

                        // No version matched the wanted language. Inside a transaction a new
                        // version is created for it; outside one the first stored version is used
                        // instead, so reads still return data rather than null.
                        if (contentVersion == null)
						{
							if (trans != null)
							{
								CreateLanguageVersion(newLangID, trans);
								// A new language version copies every non-localizable metadata
								// value from the first version, so shared fields stay equal across
								// languages and only localizable ones start empty.
								IEnumerator<IMetaInfo> metaInfos = ContentProvider.MetaKeys.Values.GetEnumerator();
								while (metaInfos.MoveNext())
								{
									IMetaInfo metaInfo = metaInfos.Current;
									if (!metaInfo.Localizable)
									{
										this.contentVersion.SetMetaDataInternal(trans, metaInfo, ContentVersions[0].GetMetaData(metaInfo.Key));
									}
								}
							}
							else
							{
								contentVersion = ContentVersions[0];
							}
						}
						if (contentVersion != null)
						{
							// Syncs currentLangID to the resolved version. After a fallback to the
							// first version, Language and LangID then report that version's
							// culture rather than the requested one.
							currentLangID = contentVersion.LangID;
						}
					}
				}
				// A version cached while the item was in no or another transaction follows it into its current one.
				else if (((IOdbClass)this).CurrentTransaction != null && ((IOdbClass)contentVersion).CurrentTransaction != ((IOdbClass)this).CurrentTransaction)
				{
					if (((IOdbClass)contentVersion).CurrentTransaction != null)
						((IOdbClass)contentVersion).CurrentTransaction.Leave(contentVersion);
					((IOdbClass)this).CurrentTransaction.Join(contentVersion);
				}
				return contentVersion;
			}
		}

		internal ContentVersion CreateLanguageVersion(int langID, Transaction tran)
		{
			ContentVersion obj = new ContentVersion();
			obj.ContentBase = this;
			obj.Application = Application;
			// LangID 0 is stored as the invariant culture's LCID, so a version never keeps 0 as
			// its language.
			if (langID == 0)
				langID = CultureInfo.InvariantCulture.LCID;
			obj.LangID = langID;
			if (tran != null)
			{
				// Without a transaction the version is only cached on this object and not
				// persisted until EditingObject creates it.
				tran.Create(obj, ((IOdbView)this).Provider);
			}
			contentVersion = obj;
			return obj;
		}

		internal void SetContentVersion(ContentVersion contentVersion)
		{
			this.contentVersion = contentVersion;
		}

		#region Properties

		protected internal bool ParentChanged
		{
			get
			{
				return _org__ParentID != _fld__ParentID;
			}
		}
		#endregion

		#region IOwnership Members
        /// <summary>
        /// Gets or sets the owner of the item stored in the version. When empty string is passed or null the owner is set to the Creator.
        /// </summary>
		public string Owner
		{
			get
			{
                // Falls back to Creator when the version's owner is null or empty, so assigning ""
                // or null effectively restores the creator as owner.
                if (string.IsNullOrEmpty(this.ContentVersion.Owner))
                    return Creator;
				return this.ContentVersion.Owner;
			}
            set
            {
                ContentVersion.Owner = value;
            }
		}

        /// <summary>
        /// Gets the default rights of the owner of the item.
        /// </summary>
		public int DefaultOwnerRights
		{
			get
			{
				return ApplicationPermission.DefaultOwnerRights;
			}
		}

		#endregion

		#region IThumbnailable Members

		public System.Collections.IList Thumbnails
		{
			get
			{
				// Sorts the live collection in place, newest first, on every read, so callers
				// holding the list also see this order.
				this.ContentVersion.Thumbnails.Sort("DateCreated", ListSortDirection.Descending);
				return this.ContentVersion.Thumbnails_static;
			}
		}

		#endregion
		#region V3 Properties and methods

		/// <summary>
		/// When working with localized content and have changed the content 
		/// version to which the content is placed we need to explicitly update all the versions with the new value.
		/// </summary>
		public bool NeedToUpdateAllVersions
		{
			get
			{
				// True only when the item already had a parent and it changed. Moving an item from
				// no parent (Guid.Empty) is not treated as requiring all versions to be updated.
				if (_org__ParentID != Guid.Empty && _org__ParentID != _fld__ParentID)
				{
					return true;
				}
				return false;
			}
		}
		#endregion

		#region IContent Members
		System.Collections.IList IContent.Comments
		{
			get
			{
				return this.Comments;
			}
		}
		/// <summary>Gets or sets the status index of the content item. Locked items are not editable.</summary>
		public ContentStatus Status
		{
			get
			{
				return ContentVersion.Status;
			}
			set
			{
				ContentVersion.Status = value;
			}
		}
		/// <summary>Gets the date when the content was last modified.</summary>
		public DateTime DateModified
		{
			get
			{
				return ContentVersion.DateModified;
			}
		}
		/// <summary>Gets the date when the content was created.</summary>
		public DateTime DateCreated
		{
			get
			{
				return ContentVersion.DateCreated;
			}
		}
		/// <summary>
		/// Gets a value indicating whether the content contains dynamic links that require special processing.
		/// </summary>
		public bool HasDynamicLinks
		{
			get
			{
				// Missing text or an unknown link flag count as no dynamic links.
				if (ContentVersion.Text != null && ContentVersion.Text.ContainsRelativeLinks != null)
				{
					return ContentVersion.Text.ContainsRelativeLinks.Value;
				}
				return false;
			}
		}

		#endregion

		#region Caching Members
		/// <summary>
		/// Gets a value indicating whether the cached item needs to be cached.
		/// </summary>
		/// <remarks>
		/// In some cases, the provider might want to indicate that the item should not
		/// be cached when accessed.  This property should do the job
		/// </remarks>
		public bool RequireCaching
		{
			get
			{
				return ContentProvider.GetRequireContentCaching(this);
			}
		}

		/// <summary>
		/// Gets the cache caching related settings used when caching this instance.
		/// </summary>
		/// <remarks>
		/// This property allows us to better indicate to the editor when an item is cached,
		/// what was the policy, and so on.
		/// </remarks>
		public ICacheSettings CacheSettings
		{
			get
			{
				return ContentProvider.GetCacheSettings(this);
			}
		}
		
		/// <summary>
		/// Gets a reference to the cache manager that can be used to refer to associated data.
		/// </summary>
		public CachingManager Cache
		{
			get
			{
				return ContentProvider.Cache;
			}
		}

		/// <summary>
		/// Return a cache dependency that represents the state of this instance,
		/// it allows one to monitor for changes.
		/// </summary>
		/// <returns></returns>
		public CacheDependency GetDependency()
		{
			return ContentProvider.GetContentCacheDependency(this);
		}
		#endregion


		#region Constructor

		/// <summary>
		/// Constructor for CmsContentBase.
		/// </summary>
		public CmsContentBase()
		{
			OdbClassHelper.ContructClass(this);
		}

		#endregion

		#region IOdbClass and IOdbView members

		// Internal Properties

		private OdbDataProvider nn_provider = null;
		private ObDataCache nn_cache = null;
		private Transaction nn_transaction = null;
		private OdbObjectStates nn_state = OdbObjectStates.Unchanged;

		// Data Fields

		private System.String _fld__Application;
		private System.String _org__Application;
		private System.Guid _fld__ID;
		private System.Guid _org__ID;
		private System.String _fld__MimeType;
		private System.String _org__MimeType;
		private System.String _fld__StreamingProviderName;
		private System.String _org__StreamingProviderName;
		private Relation__Comments _fld__Comments;
		private System.Guid _fld__ParentID;
		private System.Guid _org__ParentID;
		private Relation__ContentVersions _fld__ContentVersions;
		private System.String _fld__Url;
		private System.String _org__Url;
		private System.String _fld__LoweredUrl;
		private System.String _org__LoweredUrl;
		private System.Int32 _fld__CommentsCount;
		private System.Int32 _org__CommentsCount;
		private System.String _fld__ItemInfo;
		private System.String _org__ItemInfo;
		private System.String _fld__Creator;
		private System.String _org__Creator;

		/// <summary>
		/// Get the active OdbDataProvider for the current object if it is registered with a provider, otherwise null.
		/// </summary>
		OdbDataProvider IOdbView.Provider
		{
			get {return nn_provider;}
		}

		/// <summary>
		/// Get the active ObDataCache for the current object if it is registered with a data cache, otherwise null.
		/// </summary>
		ObDataCache IOdbView.Cache
		{
			get {return nn_cache;}
		}

		/// <summary>
		/// Gets the current state of the current object.
		/// </summary>
		OdbObjectStates IOdbClass.CurrentState
		{
			get {return nn_state;}
		}

		/// <summary>
		/// Get the current transaction if the object is attached to any, otherwise null.
		/// </summary>
		Transaction IOdbClass.CurrentTransaction
		{
			get {return nn_transaction;}
		}

		#endregion

		#region DataProperties, DataRelations and Events

		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		[StringValue(Length = 50)]
		public virtual System.String Application
		{
			get
			{
				return this._fld__Application;
			}
			set
			{
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
			}
		}

		[GuidValue(AutoGenGUID=true)]
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
		public virtual System.Guid ID
		{
			get
			{
				return this._fld__ID;
			}
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);
				_fld__ID = value;
				FirePropertyChanged("ID");
			}
		}

		[Index("IX_ContentBase_MimeType")]
		[StringValue(Length = 150)]
		public virtual System.String MimeType
		{
			get
			{
				return this._fld__MimeType;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "MimeType", _fld__MimeType, value);
				_fld__MimeType = value;
				FirePropertyChanged("MimeType");
			}
		}

		[StringValue(Length = 150)]
		[Index("IX_ContentBase_StreamingProviderName")]
		public virtual System.String StreamingProviderName
		{
			get
			{
				return this._fld__StreamingProviderName;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "StreamingProviderName", _fld__StreamingProviderName, value);
				_fld__StreamingProviderName = value;
				FirePropertyChanged("StreamingProviderName");
			}
		}

		[RelationTo(ChildLinkProperty="Parent", Transient = true)]
		public virtual Relation__Comments Comments
		{
			get
			{
				if (this._fld__Comments == null)
				{
					this._fld__Comments = new Relation__Comments(this, "Parent", false);
				}
				// Comments refreshes from the store on every access, while Comments_static returns
				// whatever is already loaded. Use the static form inside loops to avoid repeated
				// refreshes.
				this._fld__Comments.DoAutoRefresh(new Comment.FK__Parent(((IOdbClass)this).GetPrimaryKey()));
				return this._fld__Comments;
			}
		}

		public virtual Relation__Comments Comments_static
		{
			get
			{
				if (this._fld__Comments == null)
				{
					this._fld__Comments = new Relation__Comments(this, "Parent", false);
				}
				return this._fld__Comments;
			}
		}

		[GuidValue()]
		[Index("IX_ContentBase_ParentID")]
		public virtual System.Guid ParentID
		{
			get
			{
				return this._fld__ParentID;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "ParentID", _fld__ParentID, value);
				_fld__ParentID = value;
				FirePropertyChanged("ParentID");
			}
		}

		[RelationTo(ChildLinkProperty="contentBase", Transient = true, Groups="Localization")]
		public virtual Relation__ContentVersions ContentVersions
		{
			get
			{
				if (this._fld__ContentVersions == null)
				{
					this._fld__ContentVersions = new Relation__ContentVersions(this, "contentBase", false);
				}
				// Same distinction as for Comments: ContentVersions reloads,
				// ContentVersions_static does not.
				this._fld__ContentVersions.DoAutoRefresh(new ContentVersion.FK__contentBase(((IOdbClass)this).GetPrimaryKey()));
				return this._fld__ContentVersions;
			}
		}

		public virtual Relation__ContentVersions ContentVersions_static
		{
			get
			{
				if (this._fld__ContentVersions == null)
				{
					this._fld__ContentVersions = new Relation__ContentVersions(this, "contentBase", false);
				}
				return this._fld__ContentVersions;
			}
		}

		[StringValue(Length = 256)]
		public virtual System.String Url
		{
			get
			{
				return this._fld__Url;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "Url", _fld__Url, value);
				_fld__Url = value;
				FirePropertyChanged("Url");
			}
		}

		[StringValue(Length = 256)]
		[Index("IX_ContentBase_Url")]
		private System.String LoweredUrl
		{
			get
			{
				return this._fld__LoweredUrl;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "LoweredUrl", _fld__LoweredUrl, value);
				_fld__LoweredUrl = value;
				FirePropertyChanged("LoweredUrl");
			}
		}

		[IntegerValue()]
		public virtual System.Int32 CommentsCount
		{
			get
			{
				return this._fld__CommentsCount;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "CommentsCount", _fld__CommentsCount, value);
				_fld__CommentsCount = value;
				FirePropertyChanged("CommentsCount");
			}
		}

		[StringValue(Length = 512)]
		public virtual System.String ItemInfo
		{
			get
			{
				return this._fld__ItemInfo;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "ItemInfo", _fld__ItemInfo, value);
				_fld__ItemInfo = value;
				FirePropertyChanged("ItemInfo");
			}
		}

		[StringValue(Length = 50)]
		public virtual System.String Creator
		{
			get
			{
				return this._fld__Creator;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "Creator", _fld__Creator, value);
				_fld__Creator = value;
				FirePropertyChanged("Creator");
			}
		}

		#region Nested Types

		public class PrimaryKey : ObKey
		{
			private System.String f__Application;
			private System.Guid f__ID;

            
			// Constructor
			public PrimaryKey(OdbDataProvider _provider, System.String p__Application, System.Guid p__ID) : base(_provider)
			{
				this.f__Application = p__Application;
				this.f__ID = p__ID;
			}

			// Copy Constructor
			public PrimaryKey(ObKey key) : base(key)
			{
				object[] keyvalues = key.Keys();
				this.f__Application = (System.String)keyvalues[0];
				this.f__ID = (System.Guid)keyvalues[1];
			}

			// Constructor for DBNull
			public PrimaryKey(OdbDataProvider _provider, System.DBNull _null) : base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				return
					(	f__Application == ((PrimaryKey)key).f__Application
				     && f__ID == ((PrimaryKey)key).f__ID
					);
			}

			protected override int KeysHash()
			{
				return AddHash(
					f__Application.GetHashCode(),
					f__ID.GetHashCode()
					);
			}

			public override object[] Keys()
			{
				return new object[] {f__Application, f__ID };
			}

		}

		public class Relation__Comments : Relation<Comment>
		{
			public Relation__Comments(IOdbClass parent, string linkProperty, bool fLoaded)
				: base(parent, linkProperty, fLoaded)
			{}
		}

		public class Relation__ContentVersions : Relation<ContentVersion>
		{
			public Relation__ContentVersions(IOdbClass parent, string linkProperty, bool fLoaded)
				: base(parent, linkProperty, fLoaded)
			{}
		}

		#endregion

		#region Notification

		private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

		public event PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				propertyChangedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				propertyChangedHandler -= value;
			}
		}

		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(propertyChangedHandler, this, propertyName);
		}

		#endregion

		#region GetPrimaryKey

		ObKey IOdbClass.GetPrimaryKey()
		{
			// A null Application or empty ID yields a DBNull key, so relation lookups on a
			// not-yet-keyed item match nothing.
			if (this._fld__Application == null
				|| this._fld__ID == Guid.Empty
				)
			{
				return new PrimaryKey(nn_provider, DBNull.Value);
			}
			return new PrimaryKey(nn_provider, this._fld__Application, this._fld__ID);
		}

		#endregion

		#region Load DataSet Data

		// The following methods are used for loading/saving the data
		// into/from the provided DataSet. No other method should access
		// the DataSet.

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this, serInfo);
			this.nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// Set properties for primary keys
		this._fld__Application = (System.String)serInfo.GetValue("Application", false);
		this._org__Application = (System.String)serInfo.GetValue("Application", true);
		this._fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
		this._org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
			// Set all other normal properties and parents
		this._fld__MimeType = (System.String)serInfo.GetValue("MimeType", false);
		this._org__MimeType = (System.String)serInfo.GetValue("MimeType", true);
		this._fld__StreamingProviderName = (System.String)serInfo.GetValue("StreamingProviderName", false);
		this._org__StreamingProviderName = (System.String)serInfo.GetValue("StreamingProviderName", true);
		this._fld__Comments = new Relation__Comments(this, "Parent", false);
		this._fld__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", false));
		this._org__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", true));
		this._fld__ContentVersions = new Relation__ContentVersions(this, "contentBase", false);
		this._fld__Url = (System.String)serInfo.GetValue("Url", false);
		this._org__Url = (System.String)serInfo.GetValue("Url", true);
		this._fld__LoweredUrl = (System.String)serInfo.GetValue("LoweredUrl", false);
		this._org__LoweredUrl = (System.String)serInfo.GetValue("LoweredUrl", true);
		this._fld__CommentsCount = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CommentsCount", false));
		this._org__CommentsCount = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CommentsCount", true));
		this._fld__ItemInfo = (System.String)serInfo.GetValue("ItemInfo", false);
		this._org__ItemInfo = (System.String)serInfo.GetValue("ItemInfo", true);
		this._fld__Creator = (System.String)serInfo.GetValue("Creator", false);
		this._org__Creator = (System.String)serInfo.GetValue("Creator", true);
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			this.nn_LoadedDSData(loader);
		}

		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			this.Comments_static.LoadRelation2(loader, new Comment.FK__Parent(((IOdbClass)this).GetPrimaryKey()), null);
			this.ContentVersions_static.LoadRelation2(loader, new ContentVersion.FK__contentBase(((IOdbClass)this).GetPrimaryKey()), "Localization");
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			this.nn_SaveDSData(serInfo);
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(System.String));
			serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_org__ID), typeof(System.Guid));
			serInfo.SetValue("MimeType", this, _fld__MimeType, _org__MimeType, typeof(System.String));
			serInfo.SetValue("StreamingProviderName", this, _fld__StreamingProviderName, _org__StreamingProviderName, typeof(System.String));
			serInfo.SetValue("ParentID", this, GuidValueAttribute.ValueToDS(_fld__ParentID), GuidValueAttribute.ValueToDS(_org__ParentID), typeof(System.Guid));
			serInfo.SetValue("Url", this, _fld__Url, _org__Url, typeof(System.String));
			serInfo.SetValue("LoweredUrl", this, _fld__LoweredUrl, _org__LoweredUrl, typeof(System.String));
			serInfo.SetValue("CommentsCount", this, IntegerValueAttribute.ValueToDS(_fld__CommentsCount), IntegerValueAttribute.ValueToDS(_org__CommentsCount), typeof(System.Int32));
			serInfo.SetValue("ItemInfo", this, _fld__ItemInfo, _org__ItemInfo, typeof(System.String));
			serInfo.SetValue("Creator", this, _fld__Creator, _org__Creator, typeof(System.String));
		}

		#endregion

		#region Create, Attach, Delete and VerifyData

		/// <summary>
		/// Create the object for the provided provider and transaction.
		/// </summary>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
		// The ID is generated before nn_committed, so the original snapshot already holds the new
		// key and undo will not reset it to empty.
		if (_fld__ID == Guid.Empty)
			{
			_fld__ID = Guid.NewGuid();
			}
			// Copies current values into the originals, making the object's starting state the
			// baseline for undo and for change checks like ParentChanged.
			this.nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}

		/// <summary>
		///	Attach object to provider and data cache.
		/// </summary>
		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Delete the object from the provider and data cache.
		/// </summary>
		public virtual void Delete()
		{
			this.nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
			// The ORM checks the dependent comments and versions before the item itself is marked
			// deleted.
			Comments.CheckDelete(new Comment.FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Parent");
			ContentVersions.CheckDelete(new ContentVersion.FK__contentBase(((IOdbClass)this).GetPrimaryKey()), "contentBase");
		}

		/// <summary>
		/// Verify the entire object (when it is new or has been changed).
		/// </summary>
		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			this.nn_verifyData();
		}

		/// <summary>
		/// These limits match the StringValue lengths on the properties; change both together or
		/// saves will fail with LengthException.
		/// </summary>
		protected virtual void nn_verifyData()
		{
			if (this.Application != null && this.Application.Length > 50)
			{
				throw new LengthException("Application", 50);
			}
			if (this.MimeType != null && this.MimeType.Length > 150)
			{
				throw new LengthException("MimeType", 150);
			}
			if (this.Url != null && this.Url.Length > 256)
			{
				throw new LengthException("Url", 256);
			}
			if (this.LoweredUrl != null && this.LoweredUrl.Length > 256)
			{
				throw new LengthException("LoweredUrl", 256);
			}
			if (this.ItemInfo != null && this.ItemInfo.Length > 512)
			{
				throw new LengthException("ItemInfo", 512);
			}
			if (this.Creator != null && this.Creator.Length > 50)
			{
				throw new LengthException("Creator", 50);
			}
		}

		#endregion

		#region Undo, Committed

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			// On undo every persisted field returns to its last committed value; on commit the
			// committed values are advanced. Cached language and version fields are not touched
			// either way.
			if (undo)
			{
				this.nn_undo();
			}
			else
			{
				this.nn_committed();
			}
		}

		protected virtual void nn_undo()
		{
			this._fld__Application = this._org__Application;
			this._fld__ID = this._org__ID;
			this._fld__MimeType = this._org__MimeType;
			this._fld__StreamingProviderName = this._org__StreamingProviderName;
			this._fld__ParentID = this._org__ParentID;
			this._fld__Url = this._org__Url;
			this._fld__LoweredUrl = this._org__LoweredUrl;
			this._fld__CommentsCount = this._org__CommentsCount;
			this._fld__ItemInfo = this._org__ItemInfo;
			this._fld__Creator = this._org__Creator;
		}

		protected virtual void nn_committed()
		{
			this._org__Application = this._fld__Application;
			this._org__ID = this._fld__ID;
			this._org__MimeType = this._fld__MimeType;
			this._org__StreamingProviderName = this._fld__StreamingProviderName;
			this._org__ParentID = this._fld__ParentID;
			this._org__Url = this._fld__Url;
			this._org__LoweredUrl = this._fld__LoweredUrl;
			this._org__CommentsCount = this._fld__CommentsCount;
			this._org__ItemInfo = this._fld__ItemInfo;
			this._org__Creator = this._fld__Creator;
		}

		#endregion

		#region Returning Foreign Keys

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return this.nn_GetForeignKey(index);
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return this.nn_GetForeignKey(keyType);
		}

		protected virtual ObKey nn_GetForeignKey(int index)
		{
			return null;
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			return null;
		}

		#endregion

		#endregion
	}
}
