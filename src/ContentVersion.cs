/*
 * Persists one language version of a content item as a row keyed by Application, ID and LangID.
 * Through the same key parts it links to its parent CmsContentBase (Application and ID only) and
 * to text, binary and chunk rows (all three parts), and it reaches its metadata and thumbnail
 * children through their Parent link. Content is read through a fallback chain, and writes go
 * through SetContent, which needs a current transaction. Each persisted field keeps a current
 * _fld__ value and an _org__ value. nn_committed copies current into original on create and
 * commit, nn_undo copies it back on rollback, and VerifyObject compares the two Status values to
 * detect a change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Telerik.Cms.Engine.Data.Resources;
using Telerik.DataAccess.CustomTypes;
using Telerik.Security;
using Telerik.Framework;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.QueryModel;

namespace Telerik.Cms.Engine.Data
{
    /// <summary>
	/// Provides data access to the content version table with basic create, load, save and delete operations.
    /// </summary>
    [NObject(TableName = "sf_CmsContentVersion")]
	[System.ComponentModel.TypeDescriptionProviderAttribute(typeof(Telerik.Cms.Engine.ContentTypeDescriptionProvider))]
	[System.Security.Permissions.HostProtection(System.Security.Permissions.SecurityAction.LinkDemand, SharedState=true)]
	[DataSource]
	public class ContentVersion : IOdbEventDelete, IOdbEventVerify, IOdbClass, IOdbView, System.ComponentModel.INotifyPropertyChanged
	{
		#region Private memebers and logic

		/// <summary>
		/// Cached content provider, filled on first read of ContentProvider from the name of this
		/// object's data provider.
		/// </summary>
		ContentProviderBase provider;
        	/// <summary>
        	/// Lazily built map from metadata key to row for this version's language. The MetaData
        	/// getter fills it once per instance, and SetMetaDataInternal adds each row it creates.
        	/// </summary>
        	Dictionary<string, MetaData> metaData;
        
	        /// <summary>
	        /// Content rows that SetContent found or created. The Content getter checks these after
	        /// the linked Text and Binary rows, so a value set through this instance can still be
	        /// returned while the link resolves to null.
	        /// </summary>
	        BinaryContent binary;
	        TextContent text;

		/// <summary>
		/// When true, the next VerifyObject leaves DateModified unchanged and then clears the flag,
		/// so it affects only one save.
		/// </summary>
		internal bool isSilentChange;

		#endregion
        
        
        #region Public properties
	        
        	/// <summary>
	        /// Gets/sets the content of the associated ContentBase object
	        /// </summary>
	        /// <value>A CmsContentBase object</value>
        	public CmsContentBase ContentBase
        	{
	            // On every read a non-null item is first given this version through
	            // SetContentVersion. A null item is returned without the call.
	            get	
				{ 
					if (contentBase != null)
						contentBase.SetContentVersion(this); 
					return contentBase; 
				}
	            set { contentBase = value; }
	        }


	        /// <summary>
	        /// Gets/sets the content value associated with ContentVersion.
	        /// Do not use setter if Chunks has been initalized.
	        /// </summary>
	        /// <value>An object which represents the content</value>
	        public object Content
	        {
	            // Checks in a fixed order: the linked Text row, the cached text, the linked Binary
	            // row, the cached binary, then the Chunks object itself rather than a content
	            // value. For example, a version with only a binary row returns its byte array, and
	            // a version with nothing attached returns null.
	            get
	            {
	                if (Text != null)
	                    return Text.Content;
	                if (text != null)
	                    return text.Content;
	                if (Binary != null)
	                    return Binary.Content;
	                if (binary != null)
	                    return binary.Content;
	                if (Chunks != null)
	                    return Chunks;
	                return null;
	            }
	            // The runtime type picks the target: a string goes to a text row and a byte array
	            // to a binary row, each cached in its field. An IChunkInfo goes to the Chunks link
	            // and is not cached. Any other value, including null, is ignored without error.
	            set
	            {
	                if (value is string)
	                {
	                    text = SetContent(Text, value);
	                }
	                else if (value is byte[])
	                {
	                    binary = SetContent(Binary, value);
	                }
	                else if (value is IChunkInfo)
	                {
	                    SetContent(Chunks, value);
	                }
	            }
	        }

	        /// <summary>
	        /// Prefers the cached text over the linked Text row, which is the reverse of the order
	        /// the Content getter uses.
	        /// </summary>
	        internal TextContent TextContentInternal
	        {
	            get
	            {
	                if (text != null)
	                    return text;
	                return Text;
	            }
	        }

	        /// <summary>
	        /// Throws InvalidOperationException when this version has no current transaction. A row
	        /// passed in is joined to that transaction. Otherwise the transaction is searched for a
	        /// T whose Parent is this instance, and if none is found a new T is created with Parent
	        /// set to this and registered with this object's provider. The value is assigned last,
	        /// so it is tracked by the transaction.
	        /// </summary>
	        private T SetContent<T>(T content, object value) where T:IContentType,IOdbClass,new()
	        {
	            IOdbClass thisClass = this;

	            if (thisClass.CurrentTransaction == null)
	                throw new InvalidOperationException(Messages.NoTransaction);

	            if (content != null)
	                thisClass.CurrentTransaction.Join(content);
	            else
	            {
	                // The loop does not stop at a match, so if several T rows in the transaction
	                // name this version as Parent, the last one enumerated is used.
	                foreach (IOdbClass odb in thisClass.CurrentTransaction)
	                {
	                    if (odb is T)
	                    {
	                        T tmpContent = (T)odb;
	                        // The casts to object make this a reference comparison, so only this
	                        // exact instance counts as the parent.
	                        if ((object)tmpContent.Parent == (object)this)
	                            content = tmpContent;
	                    }
	                }

	                if (content == null)
	                {
	                    content = new T();
						content.Parent = this;
						thisClass.CurrentTransaction.Create(content, ((IOdbView)thisClass).Provider);
	                }
	            }

	            content.Content = value;
	            return content;
	        }
        #endregion        

        #region Public methods
	        /// <summary>
	        /// Gets the metadata object in which the key equals "key" for the current instance with the current language
	        /// </summary>
	        /// <param name="key">The key of the metadata object</param>
	        /// <returns>A metadata value</returns>
	        public virtual object GetMetaData(string key)
	        {
	            // A null or empty key returns null without touching the MetaData dictionary. Any
	            // other key triggers the lazy load, and a key with no row also gives null.
	            if (!string.IsNullOrEmpty(key))
	            {
	                MetaData md = null;
	                if (MetaData.TryGetValue(key, out md))
	                    return md.Value;
	            }
	            return null;
	        }

	        /// <summary>
	        /// Sets the metadata object in which the key equals key for the current instance with the current language
	        /// </summary>
	        /// <param name="key">The key from the metadata object</param>
	        /// <param name="value">A new metadata object value</param>
	        public virtual void SetMetaData(string key, object value)
	        {
	            Transaction tran = ((IOdbClass)this).CurrentTransaction;
	            // When this object is not in a transaction, a fresh one is used, and the item joins
	            // it as well, so that SaveContent commits the change with the item.
	            if (tran == null)
	            {
	                tran = new Transaction();
	                tran.Join(contentBase);
	                tran.Join(this);
	            }
	            // The key is resolved to its definition through the provider's MetaKeys. That
	            // definition supplies the key, value type and localizable flag used below.
	            var metaInfo = ContentProvider.MetaKeys[key];
	            SetMetaDataInternal(tran, metaInfo, value);

	            // A non-localizable value is copied to every other language version of the same
	            // content item, inside the same transaction. For example, setting a
	            // non-localizable key on the 1033 version while a 1031 version exists also writes
	            // it to 1031. This applies only when the provider allows localization and more
	            // than one version exists.
	            if (ContentProvider.AllowLocalization && !metaInfo.Localizable && contentBase.ContentVersions.Count > 1)
	            {
	                foreach (ContentVersion version in contentBase.ContentVersions)
	                {
	                    if (version.LangID != LangID)
	                    {
	                        version.SetMetaDataInternal(tran, metaInfo, value);
	                    }
	                }
	            }
	        }

	        /// <summary>
	        /// Reading Count through MetaDataInternal refreshes the relation by this version's key.
	        /// The loop then walks the same relation object through MetaDataInternal_static, which
	        /// does not refresh it again. The first row whose Key matches is updated.
	        /// </summary>
	        internal void SetMetaDataInternal(Transaction tran, IMetaInfo metaInfo, object value)
	        {
	            MetaData md = null;
	            if (MetaDataInternal.Count > 0)
	            {
	                foreach (MetaData data in MetaDataInternal_static)
	                {
	                    if (data.Key == metaInfo.Key)
	                    {
	                        md = data;
	                        break;
	                    }
	                }
	            }

	            // No existing row means a new one is created for this version. CntPrntID is copied
	            // from the content item's ParentID, and the key and value type come from the
	            // definition.
	            if (md == null)
	            {
	                md = new MetaData();
	                md.Parent = this;
	                md.CntPrntID = ContentBase.ParentID;
	                md.Key = metaInfo.Key;
	                md.ValueType = metaInfo.ValueType;
	                // The value is set before the row joins the transaction, so a value of the
	                // wrong type leaves no new row behind.
	                md.Value = value;
	                tran.Create(md, ((IOdbView)this).Provider);
	                // Reading MetaData here loads the dictionary first if it has not been built,
	                // and the new row then replaces any entry under the same key.
	                MetaData[metaInfo.Key] = md;
	            }
	            else
	            {
	                // The existing row joins the transaction before its value changes, so the
	                // change is committed or undone with the rest.
	                tran.Join(md);
	                md.Value = value;
	            }
	        }
        #endregion

        #region Public properties
		/// <summary>
		/// The first read queries all metadata rows whose ContentID is this ID, for every language,
		/// and keeps only valid ones. A row for this version's LangID is always stored and
		/// overwrites an entry. A non-localizable row stored under the invariant culture LCID (127)
		/// is added only when the key is still free. So for a key present under both 1033 and 127,
		/// the 1033 version ends up with its own row whatever the query order.
		/// </summary>
		public Dictionary<string,MetaData> MetaData
		{
			get
			{
				if (metaData == null)
				{
					metaData = new Dictionary<string, MetaData>();
					CntMetaDataQuery q = new CntMetaDataQuery();
					q.Provider = ((IOdbView)this).Provider;
					q.ContentID = ID;
					q.LoadAll();
					foreach (MetaData item in q)
					{
						if (item.IsValid)
						{
							if (item.LangID == LangID)
								metaData[item.Key] = item;
							else if (!item.Localizable && item.LangID == System.Globalization.CultureInfo.InvariantCulture.LCID && !metaData.ContainsKey(item.Key))
								metaData.Add(item.Key, item);
						}
					}
				}
				return metaData;
			}
		}

        /// <summary>
        /// Looks the provider up in ContentManager.Providers by the data provider's Name and caches
        /// a non-null result. A null result is looked up again on the next read.
        /// </summary>
        public ContentProviderBase ContentProvider
        {
            get
            {
                if (provider == null)
                {
					provider = ContentManager.Providers[((IOdbView)this).Provider.Name];
                }
                return provider;
            }
        }
        #endregion
        #region IOdbEvent Members

		/// <summary>
		/// Runs inside the current transaction. It deletes the linked text and binary rows, every
		/// metadata row and every thumbnail, then the items returned by the provider's
		/// Version.GetItems for this content item and language. Metadata and thumbnails are deleted
		/// from list copies, so the relations are not enumerated while deletions are made.
		/// </summary>
		public void DeleteObject()
		{
			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (Text != null)
				tran.Delete(Text);
			if (Binary != null)
				tran.Delete(Binary);

			if (MetaDataInternal.Count > 0)
			{
				List<MetaData> md = new List<MetaData>(MetaDataInternal_static);
				foreach (MetaData item in md)
				{
					tran.Delete(item);
				}
			}

			if (Thumbnails.Count > 0)
			{
				List<Thumbnail> thumbs = new List<Thumbnail>(Thumbnails_static);
				foreach (Thumbnail item in thumbs)
				{
					tran.Delete(item);
				}
			}

			// The CultureInfo is built from LangID, so a LangID that is not a valid culture
			// identifier throws here.
			System.Collections.IList binList = this.ContentProvider.Version.GetItems(this.ContentBase.ID, new System.Globalization.CultureInfo(this.LangID));
			foreach (object item in binList)
			{
				if (item is IOdbClass)
				{
					IOdbClass binObject = (IOdbClass)item;
					// An item held by a different transaction leaves it first, so that its
					// deletion is tracked by this version's transaction alone.
					if (binObject.CurrentTransaction != null && binObject.CurrentTransaction != tran)
						binObject.CurrentTransaction.Leave(binObject);
					tran.Delete(item as IOdbClass);
				}
			}
		}

		#endregion
		
		#region IOdbVerify Members

		/// <summary>
		/// For an object that is not deleted, a newly created one gets the current user as Owner
		/// and local time as DateCreated. Metadata is revisited only when Status differs from its
		/// committed value or the content item's parent changed. Then every row must have a value
		/// if mandatory, otherwise ArgumentNullException is thrown naming its key. Each row joins
		/// the transaction and takes CntPrntID from the content item. Localizable rows always copy
		/// this version's Status, while non-localizable rows copy it only when the version is
		/// Published.
		/// </summary>
		public void VerifyObject()
		{
			IOdbClass thisClass = this;
			if (thisClass.CurrentState != OdbObjectStates.Deleted)
			{
				if (thisClass.CurrentState == OdbObjectStates.Created)
				{
					Owner = SecurityManager.GetCurrentUserName();
					DateCreated = DateTime.Now;
				}

				if (this.MetaData.Count > 0)
				{
					if (_org__Status != _fld__Status || contentBase.ParentChanged)
					{
						foreach (MetaData item in this.MetaData.Values)
						{
							if (item.Mandatory && item.Value == null)
								throw new ArgumentNullException(string.Format(Messages.MandatoryException, item.Key));

							thisClass.CurrentTransaction.Join(item);
							if (item.Localizable)
							{
								item.Status = this.Status;
							}
							else if (this.Status == ContentStatus.Published)
							{
								item.Status = this.Status;
							}

							item.CntPrntID = this.contentBase.ParentID;
						}
					}
				}
			}

			// A silent change keeps the previous modification date for that one save. Every other
			// verify, including one on a deleted object, sets it to the current local time.
			if (!isSilentChange)
				DateModified = DateTime.Now;
			isSilentChange = false;
		}

		#endregion

		#region constructors
		/// <summary>
		/// Passes the new instance to OdbClassHelper.ContructClass before any property is used.
		/// </summary>
		public ContentVersion()
		{
			OdbClassHelper.ContructClass((IOdbView)this);
		}
		#endregion
		#region IOdbView Members

		/// <summary>
		/// The provider, cache, state and transaction fields are exposed only through explicit
		/// interface members. They are filled through ref parameters by OdbClassHelper in Create,
		/// Attach, EndLoadClass, JoinTransaction and LeaveTransaction.
		/// </summary>
		[NonSerialized]
		private OdbDataProvider nn_provider;
		OdbDataProvider IOdbView.Provider
		{
			get{ return nn_provider;}
		}

		[NonSerialized]
		private ObDataCache nn_cache;
		ObDataCache IOdbView.Cache
		{
			get{ return nn_cache;}
		}

		#endregion

		#region IOdbClass Members

		[NonSerialized]
		private OdbObjectStates nn_state;
		OdbObjectStates IOdbClass.CurrentState
		{
			get{ return nn_state;}
		}

		[NonSerialized]
		private Transaction nn_transaction;
		Transaction IOdbClass.CurrentTransaction
		{
			get{ return nn_transaction; }
		}
		#endregion

        #region Serialized properties

		/// <summary>
		/// The setter pattern for key columns is: check the assignment, store it, raise
		/// PropertyChanged, then for each link that uses this column drop the cached target and
		/// update its foreign key. Application and ID belong to all four links. LangID belongs only
		/// to Text, Binary and Chunks, because the content item link uses Application and ID alone.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		[NControlProperty(NControlPropertyTypes.Tracked)]
		[StringValue(Length=50)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set
			{
				OdbClassHelper.CheckCPAssign((IOdbView)this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged( "Application" );
				_fld__contentBase.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__contentBase));
				_fld__Text.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__Text));
				_fld__Binary.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__Binary));
				_fld__Chunks.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__Chunks));
			}
		}

        private Guid _fld__ID;
		private Guid _org__ID;
		[NControlProperty(NControlPropertyTypes.Tracked, Ordinal=1)]
		[GuidValue(AutoGenGUID=true)]
		public virtual Guid ID
		{
			get { return _fld__ID; }
			set
			{
				OdbClassHelper.CheckCPAssign((IOdbView)this, "ID", _fld__ID, value);
				_fld__ID = value;
				FirePropertyChanged( "ID" );
				_fld__contentBase.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__contentBase));
				_fld__Text.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__Text));
				_fld__Binary.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__Binary));
				_fld__Chunks.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__Chunks));
			}
		}

        private int _fld__LangID;
		private int _org__LangID;
		[NControlProperty(NControlPropertyTypes.Tracked, Ordinal=2)]
		[IntegerValue()]
		public virtual int LangID
		{
			get { return _fld__LangID; }
			set
			{
				OdbClassHelper.CheckCPAssign((IOdbView)this, "LangID", _fld__LangID, value);
				_fld__LangID = value;
				FirePropertyChanged( "LangID" );
				_fld__Text.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__Text));
				_fld__Binary.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__Binary));
				_fld__Chunks.Unresolve();
				OdbClassHelper.UpdateFK((IOdbView)this, typeof(FK__Chunks));
			}
		}

        /// <summary>
        /// Status, the dates and Owner are checked with CheckAssign rather than CheckCPAssign and
        /// touch no links. Their columns carry a Loc suffix.
        /// </summary>
        private Telerik.Cms.Engine.ContentStatus _fld__Status;
		private Telerik.Cms.Engine.ContentStatus _org__Status;
		[EnumValue(FieldName="StatusLoc")]
		[Index("IX_ContentVersion_Status")]
		public virtual Telerik.Cms.Engine.ContentStatus Status
		{
			get { return _fld__Status; }
			set
			{
				OdbClassHelper.CheckAssign((IOdbView)this, "Status", _fld__Status, value);
				_fld__Status = value;
				FirePropertyChanged( "Status" );
			}
		}

        /// <summary>
        /// VerifyObject sets this with DateTime.Now on each save that is not marked silent. Column
        /// conversion goes through UtcDateTimeValueAttribute on load and save.
        /// </summary>
        private System.DateTime _fld__DateModified;
		private System.DateTime _org__DateModified;
		[Index("IX_ContentVersion_Modified")]
		[UtcDateTimeValue(FieldName="DateModifiedLoc")]
		public virtual System.DateTime DateModified
		{
			get { return _fld__DateModified; }
			set
			{
				OdbClassHelper.CheckAssign((IOdbView)this, "DateModified", _fld__DateModified, value);
				_fld__DateModified = value;
				FirePropertyChanged( "DateModified" );
			}
		}

        private System.DateTime _fld__DateCreated;
		private System.DateTime _org__DateCreated;
		[UtcDateTimeValue(FieldName="DateCreatedLoc")]
		[Index("IX_ContentVersion_DateCreated")]
		public virtual System.DateTime DateCreated
		{
			get { return _fld__DateCreated; }
			set
			{
				OdbClassHelper.CheckAssign((IOdbView)this, "DateCreated", _fld__DateCreated, value);
				_fld__DateCreated = value;
				FirePropertyChanged( "DateCreated" );
			}
		}

        /// <summary>
        /// Limited to 50 characters, a limit enforced at commit by nn_verifyData.
        /// </summary>
        private string _fld__Owner;
		private string _org__Owner;
		[Index("IX_ContentVersion_Owner")]
		[StringValue(Length=50, FieldName="OwnerLoc")]
		public virtual string Owner
		{
			get { return _fld__Owner; }
			set
			{
				OdbClassHelper.CheckAssign((IOdbView)this, "Owner", _fld__Owner, value);
				_fld__Owner = value;
				FirePropertyChanged( "Owner" );
			}
		}

        /// <summary>
        /// A two-part key (Application, ID) that identifies the parent content item. The
        /// constructors take the parts directly, copy them by position from another key (0
        /// Application, 1 ID), or build a null key from DBNull. Equality compares both parts, and
        /// the hash combines them with AddHash.
        /// </summary>
        [Serializable]
		public class FK__contentBase : ObKey
		{
			public FK__contentBase(OdbDataProvider _provider, string p__Application, Guid p__ID) : base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID; 
			}
			public FK__contentBase(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (Guid)keys[1];
			}
			public FK__contentBase(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}

			internal string f__Application;

			internal Guid f__ID;

			protected override bool KeysEqual(ObKey key)
			{
				return
					f__Application == ((FK__contentBase)key).f__Application
					&&
					f__ID == ((FK__contentBase)key).f__ID;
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
				return new object[] { f__Application, f__ID }; 
			}
		}
		/// <summary>
		/// Cached link to the parent content item. It belongs to the Localization group, which
		/// nn_LoadedDSData uses to decide whether to preload it.
		/// </summary>
		private LinkToValue<CmsContentBase> _fld__contentBase;
		[LinkTo(LinkFields="Application,ID", Indexed=true, Groups="Localization", Constraint=ConstraintModes.Ignore)]
		private CmsContentBase contentBase
        {
            // A null Application or an empty ID resolves to null without a lookup. Otherwise the
            // item is resolved by its primary key built from those two fields.
            get
            {
				if (_fld__Application == null || _fld__ID == default(Guid))
					_fld__contentBase.ResolveNull();
				else
					_fld__contentBase.Resolve(new CmsContentBase.PrimaryKey(((IOdbView)this).Provider, _fld__Application,_fld__ID),this);
				return _fld__contentBase.Value;
            }
            // Copies the item's key parts (Application, then ID) into this version's own fields,
            // and null clears both. Because those fields are part of this version's primary key,
            // assigning a different item changes this version's identity.
            set
            {
				OdbClassHelper.CheckLinkAssign((IOdbView)this, "contentBase", this._fld__contentBase, value);

				if (value == null)
				{
					this.Application = null;
					this.ID = default(Guid);
				}
				else
				{
					object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
					this.Application = (string)keys[0];
					this.ID = (Guid)keys[1];
				}
            }
        }

        /// <summary>
        /// Three-part key (Application, ID, LangID) with the same constructor, equality and hash
        /// scheme as FK__contentBase. The position read order is 0, 1, 2.
        /// </summary>
        [Serializable]
		public class FK__Text : ObKey
		{
			public FK__Text(OdbDataProvider _provider, string p__Application, Guid p__ID, int p__LangID) : base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID;
				f__LangID = p__LangID; 
			}
			public FK__Text(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (Guid)keys[1];
				f__LangID = (int)keys[2];
			}
			public FK__Text(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}

			internal string f__Application;

			internal Guid f__ID;

			internal int f__LangID;

			protected override bool KeysEqual(ObKey key)
			{
				return
					f__Application == ((FK__Text)key).f__Application
					&&
					f__ID == ((FK__Text)key).f__ID
					&&
					f__LangID == ((FK__Text)key).f__LangID;
			}
			protected override int KeysHash()
			{
				return AddHash(AddHash(
				f__Application.GetHashCode(),
				f__ID.GetHashCode()),
				f__LangID.GetHashCode()
				);
			}
			public override object[] Keys()
			{
				return new object[] { f__Application, f__ID, f__LangID }; 
			}
		}
		/// <summary>
		/// The text row is keyed by exactly this version's own primary key parts, so it exists at
		/// most once per version.
		/// </summary>
		private LinkToValue<TextContent> _fld__Text;
		[LinkTo(
		LinkFields="Application,ID,LangID", Indexed=false, Constraint=ConstraintModes.Ignore)]
		public virtual TextContent Text
        {
            get
            {
				// A null Application, an empty ID or a LangID of 0 counts as no key, and the link
				// resolves to null.
				if (_fld__Application == null || _fld__ID == default(Guid) || _fld__LangID == 0)
					_fld__Text.ResolveNull();
				else
					_fld__Text.Resolve(new TextContent.PrimaryKey(((IOdbView)this).Provider, _fld__Application,_fld__ID,_fld__LangID),this);
				return _fld__Text.Value;
            }
            // Writes Application, ID and LangID from the text row's primary key, and null clears
            // all three. Each of those setters drops every cached link, so assigning Text also
            // forces the content item, Binary and Chunks links to resolve again.
            set
            {
				OdbClassHelper.CheckLinkAssign((IOdbView)this, "Text", this._fld__Text, value);

				if (value == null)
				{
					this.Application = null;
					this.ID = default(Guid);
					this.LangID = 0;
				}
				else
				{
					object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
					this.Application = (string)keys[0];
					this.ID = (Guid)keys[1];
					this.LangID = (int)keys[2];
				}
            }
        }

        

        #region Relation__MetaDataInternal


        /// <summary>
		/// A class that encapsulate the Parent property
		/// </summary>
		[Serializable]
		public class Relation__MetaDataInternal : Relation<MetaData>
		{
			/// <summary>Instantiate a Relation class with specified parameters</summary>
			public Relation__MetaDataInternal(IOdbClass parent, string linkProperty, bool fLoaded) : base(parent, linkProperty, fLoaded)
			{
			}
		}
		/// <summary>
		/// Backing relation shared by MetaDataInternal and MetaDataInternal_static, created
		/// unloaded on first use and replaced on each data load.
		/// </summary>
		Relation__MetaDataInternal _fld__MetaDataInternal;
		/// <summary>
		/// A property that represents a one to many relation between two classes
		/// </summary>
		[RelationTo(Groups="Meta", Transient=true, ChildLinkProperty="Parent")]
		public virtual Relation__MetaDataInternal MetaDataInternal
		{
			// Every read refreshes the relation with a key built from this version's current
			// primary key. A version with an incomplete key therefore refreshes against a null
			// key.
			get
			{
				if (_fld__MetaDataInternal == null)
				{
					_fld__MetaDataInternal = new Relation__MetaDataInternal(this, "Parent", false);
				}
				_fld__MetaDataInternal.DoAutoRefresh(new MetaData.FK__Parent(((IOdbClass)this).GetPrimaryKey()));
				return _fld__MetaDataInternal;
			}
		}

                
		/// <summary>
		/// A method that returns the Relation__MetaDataInternal object without specifying the parent
		/// </summary>
		public virtual Relation__MetaDataInternal MetaDataInternal_static
		{
			// Returns the same relation object without refreshing it. It is used where a refresh
			// has just happened or the loader fills the relation.
			get
			{
				if (_fld__MetaDataInternal == null)
				{
					_fld__MetaDataInternal = new Relation__MetaDataInternal(this, "Parent", false);
				}
				return _fld__MetaDataInternal;
			}
		}
		#endregion
		#region FK__Binary


        /// <summary>
        /// Three-part key for the binary row, built and compared the same way as FK__Text.
        /// </summary>
        [Serializable]
		public class FK__Binary : ObKey
		{
			public FK__Binary(OdbDataProvider _provider, string p__Application, Guid p__ID, int p__LangID) : base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID;
				f__LangID = p__LangID; 
			}
			public FK__Binary(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (Guid)keys[1];
				f__LangID = (int)keys[2];
			}
			public FK__Binary(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}

			internal string f__Application;

			internal Guid f__ID;

			internal int f__LangID;

			protected override bool KeysEqual(ObKey key)
			{
				return
					f__Application == ((FK__Binary)key).f__Application
					&&
					f__ID == ((FK__Binary)key).f__ID
					&&
					f__LangID == ((FK__Binary)key).f__LangID;
			}
			protected override int KeysHash()
			{
				return AddHash(AddHash(
				f__Application.GetHashCode(),
				f__ID.GetHashCode()),
				f__LangID.GetHashCode()
				);
			}
			public override object[] Keys()
			{
				return new object[] { f__Application, f__ID, f__LangID }; 
			}
		}
		private LinkToValue<BinaryContent> _fld__Binary;
		[LinkTo(
		LinkFields="Application,ID,LangID", Indexed=false, Constraint=ConstraintModes.Ignore)]
		public virtual BinaryContent Binary
        {
            get
            {
				// Resolves the same way as Text: a missing key part gives null, otherwise the
				// lookup uses this version's own key parts.
				if (_fld__Application == null || _fld__ID == default(Guid) || _fld__LangID == 0)
					_fld__Binary.ResolveNull();
				else
					_fld__Binary.Resolve(new BinaryContent.PrimaryKey(((IOdbView)this).Provider, _fld__Application,_fld__ID,_fld__LangID),this);
				return _fld__Binary.Value;
            }
            set
            {
				// Like the Text setter, this rewrites this version's key fields from the row's
				// primary key and drops all cached links.
				OdbClassHelper.CheckLinkAssign((IOdbView)this, "Binary", this._fld__Binary, value);

				if (value == null)
				{
					this.Application = null;
					this.ID = default(Guid);
					this.LangID = 0;
				}
				else
				{
					object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
					this.Application = (string)keys[0];
					this.ID = (Guid)keys[1];
					this.LangID = (int)keys[2];
				}
            }
        }
		#endregion


        #region FK__Chunks


        /// <summary>
        /// Three-part key for the chunk row, built and compared the same way as FK__Text.
        /// </summary>
        [Serializable]
		public class FK__Chunks : ObKey
		{
			public FK__Chunks(OdbDataProvider _provider, string p__Application, Guid p__ID, int p__LangID) : base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID;
				f__LangID = p__LangID; 
			}
			public FK__Chunks(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (Guid)keys[1];
				f__LangID = (int)keys[2];
			}
			public FK__Chunks(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}

			internal string f__Application;

			internal Guid f__ID;

			internal int f__LangID;

			protected override bool KeysEqual(ObKey key)
			{
				return
					f__Application == ((FK__Chunks)key).f__Application
					&&
					f__ID == ((FK__Chunks)key).f__ID
					&&
					f__LangID == ((FK__Chunks)key).f__LangID;
			}
			protected override int KeysHash()
			{
				return AddHash(AddHash(
				f__Application.GetHashCode(),
				f__ID.GetHashCode()),
				f__LangID.GetHashCode()
				);
			}
			public override object[] Keys()
			{
				return new object[] { f__Application, f__ID, f__LangID }; 
			}
		}
		private LinkToValue<ChunkInfo> _fld__Chunks;
		[LinkTo(
		LinkFields="Application,ID,LangID", Indexed=false, Constraint=ConstraintModes.Ignore)]
		public virtual ChunkInfo Chunks
		{
			get
			{
				// Resolves the same way as Text and Binary, using all three key parts and treating
				// a LangID of 0 as no key.
				if (_fld__Application == null || _fld__ID == default(Guid) || _fld__LangID == 0)
					_fld__Chunks.ResolveNull();
				else
					_fld__Chunks.Resolve(new ChunkInfo.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ID, _fld__LangID), this);
				return _fld__Chunks.Value;
			}
			set
			{
				// Like the other link setters, this rewrites Application, ID and LangID from the
				// chunk row's primary key, and null clears them.
				OdbClassHelper.CheckLinkAssign((IOdbView)this, "Chunks", this._fld__Chunks, value);

				if (value == null)
				{
					this.Application = null;
					this.ID = default(Guid);
					this.LangID = 0;
				}
				else
				{
					object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
					this.Application = (string)keys[0];
					this.ID = (Guid)keys[1];
					this.LangID = (int)keys[2];
				}
			}
		}
		#endregion


		#region Relation__Thumbnails


        /// <summary>
		/// A class that encapsulate the Parent property
		/// </summary>
		[Serializable]
		public class Relation__Thumbnails : Relation<Thumbnail>
		{
			/// <summary>Instantiate a Relation class with specified parameters</summary>
			public Relation__Thumbnails(IOdbClass parent, string linkProperty, bool fLoaded) : base(parent, linkProperty, fLoaded)
			{
			}
		}
		/// <summary>
		/// Backing relation for thumbnails, shared by Thumbnails and Thumbnails_static with the
		/// same refresh rules as the metadata relation. It has no load group.
		/// </summary>
		Relation__Thumbnails _fld__Thumbnails;
		/// <summary>
		/// A property that represents a one to many relation between two classes
		/// </summary>
		[RelationTo(Transient=true, ChildLinkProperty="Parent")]
		public virtual Relation__Thumbnails Thumbnails
		{
			get
			{
				if (_fld__Thumbnails == null)
				{
					_fld__Thumbnails = new Relation__Thumbnails(this, "Parent", false);
				}
				_fld__Thumbnails.DoAutoRefresh(new Thumbnail.FK__Parent(((IOdbClass)this).GetPrimaryKey()));
				return _fld__Thumbnails;
			}
		}

                
		/// <summary>
		/// A method that returns the Relation__Thumbnails object without specifying the parent
		/// </summary>
		public virtual Relation__Thumbnails Thumbnails_static
		{
			get
			{
				if (_fld__Thumbnails == null)
				{
					_fld__Thumbnails = new Relation__Thumbnails(this, "Parent", false);
				}
				return _fld__Thumbnails;
			}
		}
		#endregion

        #endregion

		#region implementing INotifyPropertyChanged
		/// <summary>
		/// Subscriber list for PropertyChanged. Add and remove are marked Synchronized, so
		/// concurrent subscriptions on one instance are serialized by a lock on the instance.
		/// </summary>
		private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { propertyChangedHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { propertyChangedHandler -= value; }
		}

		/// <summary>
		/// Every tracked setter calls this with its property name after storing the value. Delivery
		/// to subscribers is left to OdbClassHelper.PropertyChanged.
		/// </summary>
		public virtual void FirePropertyChanged( string propertyName )
		{
			OdbClassHelper.PropertyChanged(propertyChangedHandler, this, propertyName);
		}
		#endregion

		#region IOdbClass Members
		/// <summary>
		/// Key of this version in the order Application, ID, LangID. This is the order the link
		/// setters read from keys[0], keys[1] and keys[2] of a target's primary key.
		/// </summary>
		[Serializable]
		public class PrimaryKey : ObKey
		{
			public PrimaryKey(OdbDataProvider _provider, string p__Application, Guid p__ID, int p__LangID) : base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID;
				f__LangID = p__LangID; 
			}

			public PrimaryKey(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (Guid)keys[1];
				f__LangID = (int)keys[2];
			}
			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}

			internal string f__Application;

			internal Guid f__ID;

			internal int f__LangID;

			protected override bool KeysEqual(ObKey key)
			{
				return
					f__Application == ((PrimaryKey)key).f__Application
					&&
					f__ID == ((PrimaryKey)key).f__ID
					&&
					f__LangID == ((PrimaryKey)key).f__LangID;
			}
			protected override int KeysHash()
			{
				return AddHash(AddHash(
				f__Application.GetHashCode(),
				f__ID.GetHashCode()),
				f__LangID.GetHashCode()
				);
			}
			public override object[] Keys()
			{
				return new object[] { f__Application, f__ID, f__LangID }; 
			}
		}

		/// <summary>
		/// Any unset part gives a null key: a null Application, an empty ID or a LangID of 0. For
		/// example, a version with a set ID but LangID 0 has a null key, and so do its relation
		/// lookups.
		/// </summary>
		ObKey IOdbClass.GetPrimaryKey()
		{
			if (_fld__Application == null || _fld__ID == default(Guid) || _fld__LangID == 0)
				return new ContentVersion.PrimaryKey(nn_provider, System.DBNull.Value);

			return new ContentVersion.PrimaryKey(nn_provider, _fld__Application,_fld__ID,_fld__LangID);
		}
        #region IOdbView Members

		[NonSerialized]
		private ClassState nn_classState;
		/// <summary>
		/// Loading runs in three steps: the helper begins the load, the fields are read, and
		/// EndLoadClass fills the state, transaction, provider and cache fields and supplies the
		/// returned view.
		/// </summary>
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass((IOdbClass)this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass((IOdbClass)this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Each column is read twice, as the current value (false) and the original value (true),
		/// so a loaded object starts with a known baseline. Links are then dropped and both
		/// relations replaced with unloaded ones, so nothing cached before the load survives.
		/// </summary>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			_fld__Application =  (string)serInfo.GetValue("Application", false);
			_org__Application =  (string)serInfo.GetValue("Application", true);
			_fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
			_org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
			_fld__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", false));
			_org__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", true));
			_fld__Status = (Telerik.Cms.Engine.ContentStatus)EnumValueAttribute.ValueFromDS(serInfo.GetValue("StatusLoc", false));
			_org__Status = (Telerik.Cms.Engine.ContentStatus)EnumValueAttribute.ValueFromDS(serInfo.GetValue("StatusLoc", true));
			_fld__DateModified = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateModifiedLoc", false));
			_org__DateModified = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateModifiedLoc", true));
			_fld__DateCreated = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateCreatedLoc", false));
			_org__DateCreated = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateCreatedLoc", true));
			_fld__Owner =  (string)serInfo.GetValue("OwnerLoc", false);
			_org__Owner =  (string)serInfo.GetValue("OwnerLoc", true);
			_fld__contentBase.Unresolve();
			_fld__Text.Unresolve();
			_fld__MetaDataInternal = new Relation__MetaDataInternal(this, "Parent", false);
			_fld__Binary.Unresolve();
			_fld__Chunks.Unresolve();
			_fld__Thumbnails = new Relation__Thumbnails(this, "Parent", false);
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		/// <summary>
		/// Preloads the content item when the Localization group was loaded, and Text and Binary
		/// with the default group. Metadata rows are filled from the Meta group and thumbnails from
		/// the default group. Chunks is not preloaded and resolves on first read.
		/// </summary>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
            if (LinkToAttribute.LoadedInGroup(loader, "Localization"))
            {
                LinkToAttribute.PreloadLink(this.contentBase);
            }

            if (LinkToAttribute.LoadedInGroup(loader, null))
            {
                LinkToAttribute.PreloadLink(this.Text);
            }

			MetaDataInternal_static.LoadRelation2(loader, new MetaData.FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Meta");

            if (LinkToAttribute.LoadedInGroup(loader, null))
            {
                LinkToAttribute.PreloadLink(this.Binary);
            }

			Thumbnails_static.LoadRelation2(loader, new Thumbnail.FK__Parent(((IOdbClass)this).GetPrimaryKey()), null);
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
            OdbClassHelper.SaveClass((IOdbView)this, serInfo);
            nn_SaveDSData(serInfo);
		}

		/// <summary>
		/// Writes each column as a current and original pair, using the same column names and value
		/// converters that nn_LoadDSData reads with.
		/// </summary>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("Application", (IOdbView)this, _fld__Application, _org__Application, typeof(string));
			serInfo.SetValue("ID", (IOdbView)this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_org__ID), typeof(Guid));
			serInfo.SetValue("LangID", (IOdbView)this, IntegerValueAttribute.ValueToDS(_fld__LangID), IntegerValueAttribute.ValueToDS(_org__LangID), typeof(int));
			serInfo.SetValue("StatusLoc", (IOdbView)this, (int)_fld__Status, (int)_org__Status, typeof(int));
			serInfo.SetValue("StatusLoc", (IOdbView)this, _fld__Status, _org__Status, typeof(int));
			serInfo.SetValue("DateModifiedLoc", (IOdbView)this, UtcDateTimeValueAttribute.ValueToDS(_fld__DateModified), UtcDateTimeValueAttribute.ValueToDS(_org__DateModified), typeof(System.DateTime));
			serInfo.SetValue("DateCreatedLoc", (IOdbView)this, UtcDateTimeValueAttribute.ValueToDS(_fld__DateCreated), UtcDateTimeValueAttribute.ValueToDS(_org__DateCreated), typeof(System.DateTime));
			serInfo.SetValue("OwnerLoc", (IOdbView)this, _fld__Owner, _org__Owner, typeof(string));
		}

		#endregion

		/// <summary>
		/// An empty ID gets a new Guid written straight to the field, so no setter event or foreign
		/// key update runs. nn_committed then records the values as the baseline before the helper
		/// registers the object as created in the transaction.
		/// </summary>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			if (_fld__ID == default(Guid))
				_fld__ID = Guid.NewGuid();
			nn_committed();
			OdbClassHelper.CreateClass((IOdbClass)this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass((IOdbClass)this, ref nn_state);
		}

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider((IOdbClass)this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Child checks run before the object is marked deleted. nn_DeleteObject asks both the
		/// metadata and thumbnail relations to check deletion by their Parent link.
		/// </summary>
		public virtual void Delete()
		{
			nn_DeleteObject();
			OdbClassHelper.DeleteClass((IOdbClass)this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
			MetaDataInternal.CheckDelete(new MetaData.FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Parent");
			Thumbnails.CheckDelete(new Thumbnail.FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Parent");
		}

		/// <summary>
		/// After the helper's class check, nn_verifyData throws LengthException for an Application
		/// or Owner longer than 50 characters. For example, a 51-character owner name fails at
		/// commit rather than on assignment.
		/// </summary>
		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass((IOdbClass)this);
			nn_verifyData();
		}

		protected virtual void nn_verifyData()
		{
			if (Application != null && Application.Length > 50)
				throw new LengthException("Application", 50);

			if (Owner != null && Owner.Length > 50)
				throw new LengthException("Owner", 50);
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction((IOdbClass)this, tran, ref nn_transaction, ref nn_state);
		}

		/// <summary>
		/// After leaving the transaction, an undo restores the original values and a commit makes
		/// the current values the new originals. The Status comparison in VerifyObject depends on
		/// that baseline.
		/// </summary>
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction((IOdbClass)this, tran, undo, ref nn_transaction, ref nn_state);
			if(undo)
				nn_undo();
			else
				nn_committed();
		}

		/// <summary>
		/// Restores every field to its committed value and drops cached links, so they resolve
		/// again from the restored keys. The relations themselves are left as they are.
		/// </summary>
		protected virtual void nn_undo()
		{
			_fld__Application = _org__Application;
			_fld__ID = _org__ID;
			_fld__LangID = _org__LangID;
			_fld__Status = _org__Status;
			_fld__DateModified = _org__DateModified;
			_fld__DateCreated = _org__DateCreated;
			_fld__Owner = _org__Owner;
			_fld__contentBase.Unresolve();
			_fld__Text.Unresolve();
			_fld__Binary.Unresolve();
			_fld__Chunks.Unresolve();
		}

		/// <summary>
		/// Records current values as originals. It is called on create and on a committing leave,
		/// so later change checks compare against the last saved state.
		/// </summary>
		protected virtual void nn_committed()
		{
			_org__Application = _fld__Application;
			_org__ID = _fld__ID;
			_org__LangID = _fld__LangID;
			_org__Status = _fld__Status;
			_org__DateModified = _fld__DateModified;
			_org__DateCreated = _fld__DateCreated;
			_org__Owner = _fld__Owner;
		}

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return this.nn_GetForeignKey(index);
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return this.nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// Index 0 is the content item key, 1 the text key and 2 the binary key, and any other
		/// index returns null. The content item key needs only Application and ID, while the others
		/// also need a nonzero LangID.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			if (index == 0)
			{
				if (_fld__Application == null || _fld__ID == default(Guid))
					return new ContentVersion.FK__contentBase(((IOdbView)this).Provider, System.DBNull.Value);

				return new ContentVersion.FK__contentBase(((IOdbView)this).Provider, _fld__Application,_fld__ID);
			}

			if (index == 1)
			{
				if (_fld__Application == null || _fld__ID == default(Guid) || _fld__LangID == 0)
					return new ContentVersion.FK__Text(((IOdbView)this).Provider, System.DBNull.Value);

				return new ContentVersion.FK__Text(((IOdbView)this).Provider, _fld__Application,_fld__ID,_fld__LangID);
			}

			if (index == 2)
			{
				if (_fld__Application == null || _fld__ID == default(Guid) || _fld__LangID == 0)
					return new ContentVersion.FK__Binary(((IOdbView)this).Provider, System.DBNull.Value);

				return new ContentVersion.FK__Binary(((IOdbView)this).Provider, _fld__Application,_fld__ID,_fld__LangID);
			}

			return null;
		}

		/// <summary>
		/// Chooses the key by its type instead of its index, with the same null-key rules as the
		/// index overload. Unlisted types return null.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(FK__contentBase))
			{
				if (_fld__Application == null || _fld__ID == default(Guid))
					return new ContentVersion.FK__contentBase(((IOdbView)this).Provider, System.DBNull.Value);

				return new ContentVersion.FK__contentBase(((IOdbView)this).Provider, _fld__Application,_fld__ID);
			}

			if (keyType == typeof(FK__Text))
			{
				if (_fld__Application == null || _fld__ID == default(Guid) || _fld__LangID == 0)
					return new ContentVersion.FK__Text(((IOdbView)this).Provider, System.DBNull.Value);

				return new ContentVersion.FK__Text(((IOdbView)this).Provider, _fld__Application,_fld__ID,_fld__LangID);
			}

			if (keyType == typeof(FK__Binary))
			{
				if (_fld__Application == null || _fld__ID == default(Guid) || _fld__LangID == 0)
					return new ContentVersion.FK__Binary(((IOdbView)this).Provider, System.DBNull.Value);

				return new ContentVersion.FK__Binary(((IOdbView)this).Provider, _fld__Application,_fld__ID,_fld__LangID);
			}

			return null;
		}
		#endregion
	}
}
