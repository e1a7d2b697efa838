/*
 * Maps one sf_CmsContentThumbnail row to an object holding binary content with a title, MIME type,
 * extension, size and dimensions. It is keyed by Application, ID and Culture and linked to a
 * ContentVersion through Application, ParentID and Culture. Each column has a current _fld__ field
 * and an _org__ snapshot: loading fills both, setters change the current one, nn_committed copies
 * current into the snapshot, and nn_undo copies it back. Loading, saving, transactions and
 * deletion go through OdbClassHelper, which writes the provider, cache, transaction and state
 * fields through ref parameters. The resolved Parent is cached and dropped whenever a link field
 * changes.
 */
using Nolics.ORMapper.Base;
using System;
using System.ComponentModel;
using Telerik.DataAccess.CustomTypes;
namespace Telerik.Cms.Engine.Data
{
#pragma warning disable 219,659
    // object table is: sf_CmsContentThumbnail
    [DataSourceAttribute]
    [NObjectAttribute(TableName="sf_CmsContentThumbnail")]
    public class Thumbnail : IThumbnail, IOdbEventCreate, IOdbEventEdit, IOdbClass, IOdbView, INotifyPropertyChanged
    {
        /// <summary>
        /// Lazily filled cache for ContentProvider; it is separate from nn_provider, which is the
        /// data provider the object is attached to.
        /// </summary>
        private ContentProviderBase provider;

        /// <summary>
        /// Stamps both creation and modification times from the local clock. The two DateTime.Now
        /// calls are separate, so the values can differ by the ticks between them.
        /// </summary>
        public void CreateObject (OdbDataProvider provider)
        {
            this.DateCreated = DateTime.Now;
            this.DateModified = DateTime.Now;
        }

        /// <summary>
        /// Refreshes only the modification time on each edit; DateCreated keeps its value.
        /// </summary>
        public void EditObject ()
        {
            this.DateModified = DateTime.Now;
        }

        public void EditingObject (Transaction transaction)
        {
        }

        /// <summary>
        /// Gets the provider name
        /// </summary>
        public string ProviderName
        {
            get
            {
                // Reads the name of the attached data provider. Until Create, Attach or a load has
                // set nn_provider, Provider is null and the Name access throws.
                return ((IOdbView)this).Provider.Name;
            }
        }

        public ContentProviderBase ContentProvider
        {
            get
            {
                // The lookup by ProviderName happens once; later reads return the cached provider
                // even if ProviderName would now give another name.
                if (this.provider == null)
                {
                    this.provider = ContentManager.Providers[ProviderName];
                }
                return this.provider;
            }
        }

        /// <summary>
        /// Derives the thumbnail address from the parent content's address by swapping its
        /// extension for the provider's thumbnail extension. Parent must resolve to a
        /// ContentVersion for this to work.
        /// </summary>
        public string Url
        {
            get
            {
                var url = Parent.ContentBase.Url;
                // An address with no extension gets the thumbnail extension appended.
                if (url.LastIndexOf('.') < 0)
                    return url + ContentProvider.ThumbnailExtension;
                // Example: for "/lib/photo.jpg" the last dot gives ".jpg", the last occurrence of
                // ".jpg" is cut off, leaving "/lib/photo", and the thumbnail extension is appended
                // to that.
                var extension = url.Substring(url.LastIndexOf('.'));
                return url.Remove(url.LastIndexOf(extension)) + ContentProvider.ThumbnailExtension;
            }
        }

        public Thumbnail() : base()
        {
            // Lets OdbClassHelper prepare the instance before any property is assigned on it.
            OdbClassHelper.ContructClass(this);
        }

        /// <summary>
        /// First primary-key part and also the first part of the Parent link. Its length is limited
        /// to 50 characters, which nn_verifyData checks again at commit.
        /// </summary>
        [NControlProperty(NControlPropertyTypes.Key)]
        [StringValue(Length=50)]
        public virtual String Application
        {
            get
            {
                return _fld__Application;
            }
            set
            {
                // Key properties go through CheckCPAssign, while the other properties use
                // CheckAssign.
                OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
                _fld__Application = value;
                // The field is written before the change event fires, so handlers see the new
                // value. The cached Parent is then dropped because it was resolved with the old
                // key part.
                FirePropertyChanged("Application");
                // FK: "_fld__Parent" is the name of the field in which the FK is resolved.
                _fld__Parent.Unresolve();
                // if there is a value in the LinkFrom properties, we must update the FK field...
                OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
                // ...here
            }
        }
        /// <summary>
        /// Current value; _org__Application holds the value last loaded or committed, which nn_undo
        /// restores.
        /// </summary>
        private String _fld__Application;
        private String _org__Application;

        /// <summary>
        /// Second key part. Create fills it with a new Guid when it is still Guid.Empty, so callers
        /// may leave it unset.
        /// </summary>
        [GuidValue(AutoGenGUID=true)]
        [NControlProperty(NControlPropertyTypes.Key,Ordinal=1)]
        public virtual System.Guid ID
        {
            get
            {
                return _fld__ID;
            }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);
                _fld__ID = value;
                FirePropertyChanged("ID");
            }
        }
        private System.Guid _fld__ID;
        private System.Guid _org__ID;

        /// <summary>
        /// Third key part and third part of the Parent link. The value 0 counts as missing in
        /// GetPrimaryKey, the Parent getter and both foreign-key methods.
        /// </summary>
        [NControlProperty(NControlPropertyTypes.Key,Ordinal=2)]
        [IntegerValue]
        public virtual Int32 Culture
        {
            get
            {
                return _fld__Culture;
            }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "Culture", _fld__Culture, value);
                _fld__Culture = value;
                FirePropertyChanged("Culture");
                // FK: "_fld__Parent" is the name of the field in which the FK is resolved.
                _fld__Parent.Unresolve();
                // if there is a value in the LinkFrom properties, we must update the FK field...
                OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
                // ...here
            }
        }
        private int _fld__Culture;
        private int _org__Culture;

	  /// <summary>
	  /// The content we are serving
	  /// </summary>
        [BinaryValue(Mandatory=true)]
        public virtual Byte[] Content
        {
            // Stores and returns the array reference itself, so replacing the content means
            // assigning a new array through this setter, which also fires the change event.
            get
            {
                return _fld__Content;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "Content", _fld__Content, value);
                _fld__Content = value;
                FirePropertyChanged("Content");
            }
        }
        private Byte[] _fld__Content;
        private Byte[] _org__Content;

        /// <summary>
        /// Mandatory: nn_verifyData rejects a null Title at commit, while an empty string passes
        /// that check.
        /// </summary>
        [StringValue(Mandatory=true)]
        public virtual String Title
        {
            get
            {
                return _fld__Title;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "Title", _fld__Title, value);
                _fld__Title = value;
                FirePropertyChanged("Title");
            }
        }
        private String _fld__Title;
        private String _org__Title;

        /// <summary>
        /// Mandatory like Title; nn_verifyData throws MandatoryException when it is null.
        /// </summary>
        [StringValue(Mandatory=true)]
        public virtual String MIMEType
        {
            get
            {
                return _fld__MIMEType;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "MIMEType", _fld__MIMEType, value);
                _fld__MIMEType = value;
                FirePropertyChanged("MIMEType");
            }
        }
        private String _fld__MIMEType;
        private String _org__MIMEType;

        /// <summary>
        /// Mandatory like Title. It is stored on its own and is not the extension that Url appends.
        /// </summary>
        [StringValue(Mandatory=true)]
        public virtual String Extension
        {
            get
            {
                return _fld__Extension;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "Extension", _fld__Extension, value);
                _fld__Extension = value;
                FirePropertyChanged("Extension");
            }
        }
        private String _fld__Extension;
        private String _org__Extension;

        [IntegerValue]
        public virtual Int32 Width
        {
            get
            {
                return _fld__Width;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "Width", _fld__Width, value);
                _fld__Width = value;
                FirePropertyChanged("Width");
            }
        }
        private int _fld__Width;
        private int _org__Width;

        [IntegerValue]
        public virtual Int32 Height
        {
            get
            {
                return _fld__Height;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "Height", _fld__Height, value);
                _fld__Height = value;
                FirePropertyChanged("Height");
            }
        }
        private int _fld__Height;
        private int _org__Height;

        [IntegerValue]
        public virtual Int32 Size
        {
            get
            {
                return _fld__Size;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "Size", _fld__Size, value);
                _fld__Size = value;
                FirePropertyChanged("Size");
            }
        }
        private int _fld__Size;
        private int _org__Size;

        /// <summary>
        /// Second part of the Parent link. It is set through CheckAssign rather than CheckCPAssign,
        /// yet it still drops the cached Parent and updates the link key, as the key setters do.
        /// </summary>
        [GuidValue]
        public virtual System.Guid ParentID
        {
            get
            {
                return _fld__ParentID;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "ParentID", _fld__ParentID, value);
                _fld__ParentID = value;
                FirePropertyChanged("ParentID");
                // FK: "_fld__Parent" is the name of the field in which the FK is resolved.
                _fld__Parent.Unresolve();
                // if there is a value in the LinkFrom properties, we must update the FK field...
                OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
                // ...here
            }
        }
        private System.Guid _fld__ParentID;
        private System.Guid _org__ParentID;

        /// <summary>
        /// Resolves on every read from Application, ParentID and Culture. If Application is null,
        /// ParentID is Guid.Empty or Culture is 0, the ResolveNull path is taken; for example,
        /// Culture 0 gives no parent even when ParentID is set.
        /// </summary>
        [LinkTo(LinkFields="Application,ParentID,Culture",Indexed=true,Constraint=ConstraintModes.NoConstraint)]
        public virtual ContentVersion Parent
        {
            get
            {
                if (_fld__Application == null || (_fld__ParentID == default(System.Guid) || _fld__Culture == 0))
                {
                    _fld__Parent.ResolveNull();
                }
                else
                {
                    // The lookup key uses this object's data provider and the three link fields in
                    // the order Application, ParentID, Culture.
                    _fld__Parent.Resolve(new ContentVersion.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ParentID, _fld__Culture), this);
                }
                return _fld__Parent.Value;
            }
            set
            {
                // Assigning null clears all three link fields. Assigning a version copies its key
                // through the property setters, so each one fires its change event and refreshes
                // the link key.
                OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
                if (value == null) // detach link
                {
                    this.Application = null;
                    this.ParentID = default(System.Guid);
                    this.Culture = 0;
                }
                else
                {
                    // {LinkTo.Target.PrimaryKey: Telerik.Cms.Engine.Data.ContentVersion.PrimaryKey}
                    object[] vals = ((IOdbClass)value).GetPrimaryKey().Keys();
                    // The target key is read by position as Application, ID and Culture, so
                    // ContentVersion's key must keep that order and those types or the casts
                    // throw.
                    this.Application = (String)vals[0]/* {Application} */;
                    this.ParentID = (System.Guid)vals[1]/* {ParentID} */;
                    this.Culture = (int)vals[2]/* {Culture}({int}->{int}) */;
                }
            }
        }
        /// <summary>
        /// Holds the resolved ContentVersion. Every change of a link field, every load and every
        /// undo calls Unresolve, so the next Parent read resolves again.
        /// </summary>
        private LinkToValue<ContentVersion> _fld__Parent=new LinkToValue<ContentVersion>();

        /// <summary>
        /// Holds the date when this object were last stored in the database.
        /// </summary>
        [UtcDateTimeValue]
        public virtual System.DateTime DateModified
        {
            get
            {
                return _fld__DateModified;
            }
            set
            {
                // CreateObject and EditObject set this from DateTime.Now; other callers can still
                // assign it directly.
                OdbClassHelper.CheckAssign(this, "DateModified", _fld__DateModified, value);
                _fld__DateModified = value;
                FirePropertyChanged("DateModified");
            }
        }
        private System.DateTime _fld__DateModified;
        private System.DateTime _org__DateModified;

        /// <summary>
        /// Holds the date when this object were stored in the database for the first time.
        /// </summary>
        [UtcDateTimeValue]
        public virtual System.DateTime DateCreated
        {
            get
            {
                return _fld__DateCreated;
            }
            set
            {
                // Set once by CreateObject; EditObject leaves it alone.
                OdbClassHelper.CheckAssign(this, "DateCreated", _fld__DateCreated, value);
                _fld__DateCreated = value;
                FirePropertyChanged("DateCreated");
            }
        }
        private System.DateTime _fld__DateCreated;
        private System.DateTime _org__DateCreated;


        /// <summary>
        /// An event telling that a property value changed.
        ///</summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Add and remove lock on the instance, so two threads subscribing at once cannot lose
            // a handler while the delegate is combined.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.__fire_PropertyChanged = (PropertyChangedEventHandler)Delegate.Combine(this.__fire_PropertyChanged, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.__fire_PropertyChanged = (PropertyChangedEventHandler)Delegate.Remove(this.__fire_PropertyChanged, value);
            }
        }
        /// <summary>
        /// Combined handler list, null while nobody is subscribed.
        /// </summary>
        private PropertyChangedEventHandler __fire_PropertyChanged;

        /// <summary>
        /// Fires the PropertyChanged event.
        ///</summary>
        public virtual void FirePropertyChanged(string propertyName)
        {
            // Every property setter calls this after writing its field.
            OdbClassHelper.PropertyChanged(__fire_PropertyChanged, this, propertyName);
        }


        /// <summary>
        /// Attachment state. In this class it is written only through ref parameters passed to
        /// OdbClassHelper by Create, Attach, load, Join, Leave, Delete and Undelete.
        /// </summary>
        private OdbDataProvider nn_provider;
        private ObDataCache nn_cache;
        private Transaction nn_transaction;
        private OdbObjectStates nn_state;
        /// <summary>
        /// Returns the primary key of this object.
        /// </summary>
        ObKey IOdbClass.GetPrimaryKey()
        {
            // An incomplete key becomes a null key. For example, an object with its ID set but
            // Culture still 0 yields a DBNull primary key.
            if (_fld__Application == null || (_fld__ID == default(System.Guid) || _fld__Culture == 0))
            {
                return new PrimaryKey(nn_provider, DBNull.Value);
            }
            return new PrimaryKey(nn_provider, _fld__Application, _fld__ID, _fld__Culture);
        }

        /// <summary>
        /// Gets the data provider this object is attached to.
        /// </summary>
        OdbDataProvider IOdbView.Provider
        {
            get
            {
                return nn_provider;
            }
        }

        /// <summary>
        /// Gets the data cache this object is attached to.
        /// </summary>
        ObDataCache IOdbView.Cache
        {
            get
            {
                return nn_cache;
            }
        }

        /// <summary>
        /// Gets the state this object is in.
        /// </summary>
        OdbObjectStates IOdbClass.CurrentState
        {
            get
            {
                return nn_state;
            }
        }

        /// <summary>
        /// Gets the Transaction this object belongs to.
        /// </summary>
        Transaction IOdbClass.CurrentTransaction
        {
            get
            {
                return nn_transaction;
            }
        }


        /// <summary>
        /// Loads the extended properties of this object. This method is called by view objects.
        /// </summary>
        IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
        {
            // Loading runs in three steps: the helper begins, nn_LoadDSData copies the column
            // values, and EndLoadClass sets state, transaction, provider and cache and supplies
            // the view that is returned.
            OdbClassHelper.BeginLoadClass(this, serInfo);
            // Custom code -->
            nn_LoadDSData(serInfo);
            // <-- Custom code
            return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
        }
        /// <summary>
        /// Reads each column twice: the false flag gives the current value and the true flag gives
        /// the original, so both the current field and the snapshot are filled by the load.
        /// </summary>
        protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
        {
            this._fld__Application = (string)serInfo.GetValue("Application", false);
            this._org__Application = (string)serInfo.GetValue("Application", true);
            this._fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
            this._org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
            this._fld__Culture = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Culture", false));
            this._org__Culture = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Culture", true));
            this._fld__Content = (byte[])serInfo.GetValue("Content", false);
            this._org__Content = (byte[])serInfo.GetValue("Content", true);
            this._fld__Title = (string)serInfo.GetValue("Title", false);
            this._org__Title = (string)serInfo.GetValue("Title", true);
            this._fld__MIMEType = (string)serInfo.GetValue("MIMEType", false);
            this._org__MIMEType = (string)serInfo.GetValue("MIMEType", true);
            this._fld__Extension = (string)serInfo.GetValue("Extension", false);
            this._org__Extension = (string)serInfo.GetValue("Extension", true);
            this._fld__Width = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Width", false));
            this._org__Width = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Width", true));
            this._fld__Height = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Height", false));
            this._org__Height = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Height", true));
            this._fld__Size = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Size", false));
            this._org__Size = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Size", true));
            this._fld__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", false));
            this._org__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", true));
            // Parent has no column of its own. Its cache is dropped so it resolves from the
            // freshly loaded link fields.
            this._fld__Parent.Unresolve();
            this._fld__DateModified = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateModified", false));
            this._org__DateModified = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateModified", true));
            this._fld__DateCreated = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateCreated", false));
            this._org__DateCreated = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateCreated", true));
        }

        /// <summary>
        /// This method is called after an object has been loaded.
        /// Here you have to do preparations needed after the initialization of all objects loaded.
        /// </summary>
        void IOdbView.LoadedDSData(GroupLoader loader)
        {
            nn_LoadedDSData(loader);
        }
        /// <summary>
        /// After a group load, preloads the parent version when LinkToAttribute.LoadedInGroup
        /// reports so; reading this.Parent is what triggers the resolve.
        /// </summary>
        protected virtual void nn_LoadedDSData(GroupLoader loader)
        {
            if (LinkToAttribute.LoadedInGroup(loader, null))
            {
                LinkToAttribute.PreloadLink(this.Parent);
            }
        }

        /// <summary>
        /// Stores the extended properties of this object. Used by view objects, therefore it has be public.
        /// </summary>
        void IOdbView.SaveDSData(OdbSerializationSave serInfo)
        {
            // The helper's save step runs before the field values are handed over.
            OdbClassHelper.SaveClass(this, serInfo);
            // Custom code -->
            nn_SaveDSData(serInfo);
            // <-- Custom code
        }
        /// <summary>
        /// Passes the current and snapshot value of each column. Guid, integer and date values go
        /// through their attributes' ValueToDS conversions, mirroring the ValueFromDS calls on
        /// load. Parent is stored only through its three link fields.
        /// </summary>
        protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
        {
            serInfo.SetValue("Application", this, this._fld__Application, this._org__Application, typeof(string));
            serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(this._fld__ID), GuidValueAttribute.ValueToDS(this._org__ID), typeof(System.Guid));
            serInfo.SetValue("Culture", this, IntegerValueAttribute.ValueToDS(this._fld__Culture), IntegerValueAttribute.ValueToDS(this._org__Culture), typeof(Int32));
            serInfo.SetValue("Content", this, this._fld__Content, this._org__Content, typeof(byte[]));
            serInfo.SetValue("Title", this, this._fld__Title, this._org__Title, typeof(string));
            serInfo.SetValue("MIMEType", this, this._fld__MIMEType, this._org__MIMEType, typeof(string));
            serInfo.SetValue("Extension", this, this._fld__Extension, this._org__Extension, typeof(string));
            serInfo.SetValue("Width", this, IntegerValueAttribute.ValueToDS(this._fld__Width), IntegerValueAttribute.ValueToDS(this._org__Width), typeof(Int32));
            serInfo.SetValue("Height", this, IntegerValueAttribute.ValueToDS(this._fld__Height), IntegerValueAttribute.ValueToDS(this._org__Height), typeof(Int32));
            serInfo.SetValue("Size", this, IntegerValueAttribute.ValueToDS(this._fld__Size), IntegerValueAttribute.ValueToDS(this._org__Size), typeof(Int32));
            serInfo.SetValue("ParentID", this, GuidValueAttribute.ValueToDS(this._fld__ParentID), GuidValueAttribute.ValueToDS(this._org__ParentID), typeof(System.Guid));
            serInfo.SetValue("DateModified", this, UtcDateTimeValueAttribute.ValueToDS(this._fld__DateModified), UtcDateTimeValueAttribute.ValueToDS(this._org__DateModified), typeof(System.DateTime));
            serInfo.SetValue("DateCreated", this, UtcDateTimeValueAttribute.ValueToDS(this._fld__DateCreated), UtcDateTimeValueAttribute.ValueToDS(this._org__DateCreated), typeof(System.DateTime));
        }

        /// <summary>
        /// Creates this object and makes it persistent.
        /// </summary>
        public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
        {
            // The new Guid is written straight to the field, bypassing the ID setter, so no change
            // event fires and no link update runs for it.
            if (_fld__ID == default(System.Guid))
            {
                _fld__ID = System.Guid.NewGuid();
            }
            // Takes the current values as the snapshot before the helper creates the object, so a
            // later undo returns to the values the object was created with.
            this.nn_committed();
            OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
        }

        /// <summary>
        /// Undeletes a deleted object.
        /// </summary>
        void IOdbClass.Undelete()
        {
            OdbClassHelper.UndeleteClass(this, ref nn_state);
        }

        void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
        {
            // Attaches without reading data; the helper sets provider, cache and state.
            OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
        }

        public virtual void Delete()
        {
            // The overridable hook runs before the helper changes the state to deleted.
            nn_DeleteObject();
            OdbClassHelper.DeleteClass(this, ref nn_state);
        }
        protected virtual void nn_DeleteObject()
        {
        }

        /// <summary>
        /// Called at the begin of a commit. Here you can verify all data.
        /// </summary>
        void IOdbClass.BeginCommit()
        {
            // The helper's checks run first, then the class-specific ones in nn_verifyData; either
            // can throw.
            OdbClassHelper.VerifyClass(this);
            nn_verifyData();
        }
        protected virtual void nn_verifyData()
        {
            // Mirrors StringValue(Length=50): an Application of 51 characters throws
            // LengthException, while a null Application passes this check.
            if (Application != null && Application.Length > 50)
            {
                throw new LengthException("Application", 50);
            }
            // Title, MIMEType and Extension are checked for null only, so an empty string is
            // accepted.
            if (Title == null)
            {
                throw new MandatoryException("Title");
            }
            if (MIMEType == null)
            {
                throw new MandatoryException("MIMEType");
            }
            if (Extension == null)
            {
                throw new MandatoryException("Extension");
            }
        }

        /// <summary>
        /// Called when the object joins a transaction.
        /// </summary>
        void IOdbClass.Join(Transaction tran)
        {
            OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
        }

        /// <summary>
        /// Called when the object leaves a transaction.
        /// </summary>
        void IOdbClass.Leave(Transaction tran, System.Boolean undo)
        {
            // The helper updates the transaction and state first. After that, an undo restores
            // every field from its snapshot, and a commit copies every field into it.
            OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
            if (undo)
            {
                this.nn_undo();
            }
            else
            {
                this.nn_committed();
            }
        }

        /// <summary>
        /// Undos all changes made to this object.
        /// </summary>
        protected virtual void nn_undo()
        {
            this._fld__Application = this._org__Application;
            this._fld__ID = this._org__ID;
            this._fld__Culture = this._org__Culture;
            this._fld__Content = this._org__Content;
            this._fld__Title = this._org__Title;
            this._fld__MIMEType = this._org__MIMEType;
            this._fld__Extension = this._org__Extension;
            this._fld__Width = this._org__Width;
            this._fld__Height = this._org__Height;
            this._fld__Size = this._org__Size;
            this._fld__ParentID = this._org__ParentID;
            // Dropped because the restored link fields may differ from the ones the cached Parent
            // was resolved with.
            this._fld__Parent.Unresolve();
            this._fld__DateModified = this._org__DateModified;
            this._fld__DateCreated = this._org__DateCreated;
        }

        /// <summary>
        /// Marks all changes as committed.
        /// </summary>
        protected virtual void nn_committed()
        {
            // Parent is not touched here, because committing does not change the link fields.
            this._org__Application = this._fld__Application;
            this._org__ID = this._fld__ID;
            this._org__Culture = this._fld__Culture;
            this._org__Content = this._fld__Content;
            this._org__Title = this._fld__Title;
            this._org__MIMEType = this._fld__MIMEType;
            this._org__Extension = this._fld__Extension;
            this._org__Width = this._fld__Width;
            this._org__Height = this._fld__Height;
            this._org__Size = this._fld__Size;
            this._org__ParentID = this._fld__ParentID;
            this._org__DateModified = this._fld__DateModified;
            this._org__DateCreated = this._fld__DateCreated;
        }


        /// <summary>
        /// Gets one of the 
        /// foreign keys by its index.
        /// Use -1 for the query key.
        /// </summary>
        ObKey IOdbClass.GetForeignKey(int index)
        {
            return nn_GetForeignKey(index);
        }

        /// <summary>
        /// Gets one of the 
        /// foreign keys by its type.
        /// </summary>
        ObKey IOdbClass.GetForeignKey(Type keyType)
        {
            return nn_GetForeignKey(keyType);
        }

        protected virtual ObKey nn_GetForeignKey(int index)
        {
            // Index 0 is the Parent link, and any other index returns null. The null rule matches
            // the Parent getter: a missing link part gives a DBNull key.
            if (index == 0)
            {
                if (_fld__Application == null || (_fld__ParentID == default(System.Guid) || _fld__Culture == 0))
                {
                    return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
                }
                return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ParentID, _fld__Culture);
            }
            return null;
        }

        protected virtual ObKey nn_GetForeignKey(Type keyType)
        {
            // Only FK__Parent is known; any other key type returns null.
            if (keyType == typeof(FK__Parent))
            {
                if (_fld__Application == null || (_fld__ParentID == default(System.Guid) || _fld__Culture == 0))
                {
                    return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
                }
                return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ParentID, _fld__Culture);
            }
            return null;
        }


        /// <summary>
        /// Key class for elements of type Thumbnail
        /// </summary>
        public class PrimaryKey : ObKey
        {
            /// <summary>
            /// Key parts in the order Application, ID and Culture, which Keys returns and the ObKey
            /// constructor below expects.
            /// </summary>
            private string f__Application;
            private System.Guid f__ID;
            private int f__Culture;

            public PrimaryKey(OdbDataProvider _provider, string p__Application, System.Guid p__ID, int p__Culture) :
                    base(_provider)
            {
                this.f__Application = p__Application;
                this.f__ID = p__ID;
                this.f__Culture = p__Culture;
            }

            /// <summary>
            /// Copies the parts by position from another key. That key must list a string, a Guid
            /// and an int in that order, or the casts throw.
            /// </summary>
            public PrimaryKey(ObKey key) : base(key)
            {
                object[] keys = key.Keys();
                this.f__Application = (string) keys[0];
                this.f__ID = (System.Guid) keys[1];
                this.f__Culture = (int) keys[2];
            }

            /// <summary>
            /// Null key, used when any part is missing; the part fields keep their defaults.
            /// </summary>
            public PrimaryKey(OdbDataProvider _provider, DBNull _null)
                    : base(_provider, _null)
            {
            }

            /// <summary>
            /// Assumes key is a PrimaryKey, because the cast throws for any other key type.
            /// Application is compared as string values, so keys with equal text match.
            /// </summary>
            protected override bool KeysEqual(ObKey key)
            {
                return this.f__Application == ((PrimaryKey) key).f__Application
                        && this.f__ID == ((PrimaryKey) key).f__ID
                        && this.f__Culture == ((PrimaryKey) key).f__Culture;
            }

            protected override int KeysHash()
            {
                // Combines the three parts' hashes in order with ObKey.AddHash, so keys that
                // compare equal hash alike.
                return ObKey.AddHash(ObKey.AddHash(this.f__Application.GetHashCode(), this.f__ID.GetHashCode()), this.f__Culture.GetHashCode());
            }

            public override object[] Keys()
            {
                return new object[] { this.f__Application, this.f__ID, this.f__Culture};
            }
        }

        /// <summary>
        /// Key class for link variables
        /// </summary>
        public class FK__Parent : ObKey
        {
            /// <summary>
            /// Same shape as PrimaryKey, but its second part is ParentID, so it points at the
            /// linked ContentVersion rather than at this thumbnail.
            /// </summary>
            private string f__Application;
            private System.Guid f__ParentID;
            private int f__Culture;

            public FK__Parent(OdbDataProvider _provider, string p__Application, System.Guid p__ParentID, int p__Culture) :
                    base(_provider)
            {
                this.f__Application = p__Application;
                this.f__ParentID = p__ParentID;
                this.f__Culture = p__Culture;
            }

            public FK__Parent(ObKey key) : base(key)
            {
                // Reads the parts by position as Application, ParentID and Culture, matching the
                // order Keys returns.
                object[] keys = key.Keys();
                this.f__Application = (string) keys[0];
                this.f__ParentID = (System.Guid) keys[1];
                this.f__Culture = (int) keys[2];
            }

            public FK__Parent(OdbDataProvider _provider, DBNull _null)
                    : base(_provider, _null)
            {
            }

            protected override bool KeysEqual(ObKey key)
            {
                // Assumes key is an FK__Parent; all three parts must be equal.
                return this.f__Application == ((FK__Parent) key).f__Application
                        && this.f__ParentID == ((FK__Parent) key).f__ParentID
                        && this.f__Culture == ((FK__Parent) key).f__Culture;
            }

            protected override int KeysHash()
            {
                return ObKey.AddHash(ObKey.AddHash(this.f__Application.GetHashCode(), this.f__ParentID.GetHashCode()), this.f__Culture.GetHashCode());
            }

            public override object[] Keys()
            {
                return new object[] { this.f__Application, this.f__ParentID, this.f__Culture};
            }
        }
    }
#pragma warning restore 219,659
}
