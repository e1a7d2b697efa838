/*
 * Maps one row of the sf_ReadComments table, keyed by Application, CommentID and User, to an
 * object that the Nolics OR mapper loads, tracks and saves. Each column keeps a current value and
 * an original value. Loading fills both, a commit copies current into original, and an undo copies
 * original back into current. Application and CommentID also form a link to a Comment, which is
 * resolved lazily and reset whenever either column changes. The provider, cache, transaction and
 * state fields are written only by passing them by ref to OdbClassHelper calls.
 */
namespace Telerik.Cms.Engine.Data {
    using System;
    using System.Data;
    using System.ComponentModel;
    using Nolics.ORMapper.Base;
    
    #region Data Object for Table
    
    [NObject(TableName="sf_ReadComments")]
    [DataSource()]
    public class ReadComment : IOdbClass, IOdbView, INotifyPropertyChanged {
        
        #region Members
        [NonSerialized()]
        private OdbDataProvider nn_provider;
        [NonSerialized()]
        private ObDataCache nn_cache;
        [NonSerialized()]
        private Transaction nn_transaction;
        [NonSerialized()]
        private OdbObjectStates nn_state;
        /// <summary>
        /// The _fld__ fields hold current values and the _org__ fields hold the values as last
        /// loaded or committed. nn_SaveDSData passes both of each pair to SetValue, and nn_undo
        /// copies the _org__ side back.
        /// </summary>
        private string _fld__Application;
        private string _org__Application;
        private Guid _fld__CommentID;
        private Guid _org__CommentID;
        private string _fld__User;
        private string _org__User;
        /// <summary>
        /// Caches the resolved Comment. It is unresolved whenever Application or CommentID is
        /// assigned, on load and on undo, so the next read of Comment resolves it again against the
        /// current key values.
        /// </summary>
        private LinkToValue<Comment> _fld__Comment;
        #endregion // Members
        
        #region Constructors
        public ReadComment() {
            OdbClassHelper.ContructClass(this);
        }
        #endregion // Constructors
        
        OdbDataProvider IOdbView.Provider {
            get {
                return this.nn_provider;
            }
        }
        
        ObDataCache IOdbView.Cache {
            get {
                return this.nn_cache;
            }
        }

        #region Implementation of IOdbClass

        OdbObjectStates IOdbClass.CurrentState {
            get {
                return this.nn_state;
            }
        }
        
        Transaction IOdbClass.CurrentTransaction {
            get {
                return this.nn_transaction;
            }
        }

        #endregion
        #region Properties

        [NControlProperty(NControlPropertyTypes.Key)]
        [StringValue(Length=50)]
        public virtual string Application {
            get {
                return this._fld__Application;
            }
            set {
                // CheckCPAssign receives the old field value and the new one, so it must run
                // before the field is overwritten. Application is one of the two link columns, so
                // after notifying listeners the setter drops the cached Comment and refreshes
                // FK__Comment.
                OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
                this._fld__Application = value;
                FirePropertyChanged("Application");
                this._fld__Comment.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(FK__Comment));
            }
        }

        [NControlProperty(NControlPropertyTypes.Key, Ordinal=1)]
        [GuidValue()]
        public virtual Guid CommentID {
            get {
                return this._fld__CommentID;
            }
            set {
                OdbClassHelper.CheckCPAssign(this, "CommentID", _fld__CommentID, value);
                this._fld__CommentID = value;
                FirePropertyChanged("CommentID");
                this._fld__Comment.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(FK__Comment));
            }
        }

        [NControlProperty(NControlPropertyTypes.Key, Ordinal=2)]
        [StringValue(Length=50)]
        public virtual string User {
            get {
                return this._fld__User;
            }
            set {
                // User is part of the primary key but not of the Comment link, so unlike the other
                // two setters this one leaves _fld__Comment and FK__Comment untouched.
                OdbClassHelper.CheckCPAssign(this, "User", _fld__User, value);
                this._fld__User = value;
                FirePropertyChanged("User");
            }
        }

        [LinkTo(Groups="Comment", LinkFields="Application,CommentID", Indexed=true, Constraint=default(ConstraintModes))]
        public virtual Comment Comment {
            get {
                // A null Application or an empty CommentID means there is no linked comment, and
                // the link resolves to null without building a key. Otherwise a Comment primary
                // key is built from these two fields and this object's provider.
                if (this._fld__Application == null || this._fld__CommentID == Guid.Empty) {
                    this._fld__Comment.ResolveNull();
                }
                else {
                    this._fld__Comment.Resolve(new Comment.PrimaryKey(((IOdbView)this).Provider, this._fld__Application, this._fld__CommentID), this);
                }
                return this._fld__Comment.Value;
            }
            set {
                // Assigning a Comment copies its key into the two link columns through their
                // setters, so each column also fires PropertyChanged and unresolves the link.
                // Assigning null clears both columns, which the getter then reads as no link. The
                // key array is read by position, so index 0 must hold the application string and
                // index 1 the Guid, or the casts throw.
                OdbClassHelper.CheckLinkAssign(this, "Comment", _fld__Comment, value);
                if (value == null) {
                    this.Application = null;
                    this.CommentID = Guid.Empty;
                }
                else {
                    object[] _lnk = ((IOdbClass)value).GetPrimaryKey().Keys();
                    this.Application = ((string)(_lnk[0]));
                    this.CommentID = ((Guid)(_lnk[1]));
                }
            }
        }
        #endregion // Properties
        
        #region Notification Events
        
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            // Synchronized locks the instance during add and remove, so two concurrent
            // subscriptions cannot both read the old delegate and lose one handler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.PropertyChangedEvent = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(this.PropertyChangedEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.PropertyChangedEvent = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(this.PropertyChangedEvent, value);
            }
        }
        
        /// <summary>
        /// The key setters call this after writing the field, so handlers already see the new
        /// value.
        /// </summary>
        public virtual void FirePropertyChanged(string propertyName) {
            OdbClassHelper.PropertyChanged(this.PropertyChangedEvent, this, propertyName);
        }
        #endregion // Notification Events
        
        #region Implementation of IOdbClass or partial implementation of IOdbView

        ObKey IOdbClass.GetPrimaryKey() {
            // If any of the three key parts is unset, a DBNull key is returned instead of a
            // partial one. For example, an object with Application and User set but CommentID
            // still Guid.Empty gets the null key.
            if (this._fld__Application == null || this._fld__CommentID == Guid.Empty || this._fld__User == null) {
                return new PrimaryKey(this.nn_provider, global::System.DBNull.Value);
            }
            return new PrimaryKey(this.nn_provider, _fld__Application, _fld__CommentID, _fld__User);
        }

        IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo) {
            // The column copy runs between BeginLoadClass and EndLoadClass, and only EndLoadClass
            // receives the four bookkeeping fields by ref.
            OdbClassHelper.BeginLoadClass(this, serInfo);
            this.nn_LoadDSData(serInfo);
            return OdbClassHelper.EndLoadClass(this, serInfo, ref this.nn_state, ref this.nn_transaction, ref this.nn_provider, ref this.nn_cache);
        }

        protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo) {
            // Each column is read twice: false gives the current value and true gives the
            // original. Guids go through GuidValueAttribute.ValueFromDS rather than a cast. The
            // link is unresolved last, so a Comment cached before the load is not reused with the
            // new key.
            this._fld__Application = ((string)(serInfo.GetValue("Application", false)));
            this._org__Application = ((string)(serInfo.GetValue("Application", true)));
            this._fld__CommentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("CommentID", false));
            this._org__CommentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("CommentID", true));
            this._fld__User = ((string)(serInfo.GetValue("User", false)));
            this._org__User = ((string)(serInfo.GetValue("User", true)));
            this._fld__Comment.Unresolve();
        }

        void IOdbView.LoadedDSData(GroupLoader loader) {
            this.nn_LoadedDSData(loader);
        }

        protected virtual void nn_LoadedDSData(GroupLoader loader) {
            // Only when the loader's group includes "Comment", the group named on the LinkTo
            // attribute, does this read the Comment property to resolve the link before its first
            // use.
            if (LinkToAttribute.LoadedInGroup(loader, "Comment")) {
                LinkToAttribute.PreloadLink(this.Comment);
            }
        }

        void IOdbView.SaveDSData(OdbSerializationSave serInfo) {
            OdbClassHelper.SaveClass(this, serInfo);
            this.nn_SaveDSData(serInfo);
        }

        protected virtual void nn_SaveDSData(OdbSerializationSave serInfo) {
            // Each column is written with its current value, its original value and its CLR type.
            // CommentID is converted with ValueToDS, mirroring ValueFromDS in the load path.
            serInfo.SetValue("Application", this, this._fld__Application, this._org__Application, typeof(string));
            serInfo.SetValue("CommentID", this, GuidValueAttribute.ValueToDS(this._fld__CommentID), GuidValueAttribute.ValueToDS(this._org__CommentID), typeof(Guid));
            serInfo.SetValue("User", this, this._fld__User, this._org__User, typeof(string));
        }
        #endregion // Implementation of IOdbClass or partial implementation of IOdbView

        #region Implementation of IOdbView

        public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache) {
            // nn_committed runs first, so the values set before Create become the originals that a
            // later undo returns to.
            this.nn_committed();
            OdbClassHelper.CreateClass(this, tran, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
        }
        
        void IOdbClass.Undelete() {
            OdbClassHelper.UndeleteClass(this, ref this.nn_state);
        }
        
        void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache) {
            OdbClassHelper.AttachProvider(this, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
        }

        public virtual void Delete() {
            // nn_DeleteObject is an empty overridable hook that runs before the helper changes the
            // object's state.
            this.nn_DeleteObject();
            OdbClassHelper.DeleteClass(this, ref this.nn_state);
        }

        protected virtual void nn_DeleteObject() {
        }
        #endregion // Implementation of IOdbView

        #region Implementation of IOdbClass
        
        void IOdbClass.BeginCommit() {
            // The helper's verification runs before the length checks in nn_verifyData.
            OdbClassHelper.VerifyClass(this);
            this.nn_verifyData();
        }

        protected virtual void nn_verifyData() {
            // Both string key columns are limited to 50 characters, matching their StringValue
            // attributes, and null passes. A 51-character User therefore throws
            // LengthException("User", 50) at commit, not when it is assigned. CommentID has no
            // check.
            if (this.Application != null && this.Application.Length > 50)
                 throw new LengthException("Application", 50);
            if (this.User != null && this.User.Length > 50)
                 throw new LengthException("User", 50);
        }
        
        void IOdbClass.Join(Transaction tran) {
            OdbClassHelper.JoinTransaction(this, tran, ref this.nn_transaction, ref this.nn_state);
        }
        
        void IOdbClass.Leave(Transaction tran, bool undo) {
            // The helper leaves the transaction first. An undo then restores every column from its
            // original and drops the resolved link, while a commit makes the current values the
            // new originals.
            OdbClassHelper.LeaveTransaction(this, tran, undo, ref this.nn_transaction, ref this.nn_state);
            if (undo)
                this.nn_undo();
            else
                this.nn_committed();
        }

        protected virtual void nn_undo() {
            this._fld__Application = this._org__Application;
            this._fld__CommentID = this._org__CommentID;
            this._fld__User = this._org__User;
            // The restored key values may differ from the ones the cached Comment was resolved
            // with, so the link is reset.
            this._fld__Comment.Unresolve();
        }

        protected virtual void nn_committed() {
            this._org__Application = this._fld__Application;
            this._org__CommentID = this._fld__CommentID;
            this._org__User = this._fld__User;
        }
        
        ObKey IOdbClass.GetForeignKey(int index) {
           return this.nn_GetForeignKey(index);
        }

        ObKey IOdbClass.GetForeignKey(Type keyType) {
           return this.nn_GetForeignKey(keyType);
        }

        protected virtual ObKey nn_GetForeignKey(int index) {
            // Index 0 is the only foreign key, FK__Comment, and any other index returns null. An
            // incomplete link yields a DBNull key, using the same null-or-empty test as the
            // Comment getter.
            if (index == 0)
                if (this._fld__Application == null || this._fld__CommentID == Guid.Empty) {
                    return new FK__Comment(((IOdbView)this).Provider, global::System.DBNull.Value);
                }
                else {
                    return new FK__Comment(((IOdbView)this).Provider, this._fld__Application, this._fld__CommentID);
                }
            else
                return null;
        }
        
        protected virtual ObKey nn_GetForeignKey(Type keyType) {
            // This is the type-based twin of the index lookup: only typeof(FK__Comment) matches,
            // and any other type returns null.
            if (keyType == typeof(FK__Comment))
                if (this._fld__Application == null || this._fld__CommentID == Guid.Empty) {
                    return new FK__Comment(((IOdbView)this).Provider, global::System.DBNull.Value);
                }
                else {
                    return new FK__Comment(((IOdbView)this).Provider, this._fld__Application, this._fld__CommentID);
                }
            else
                return null;
        }
        #endregion // Implementation of IOdbClass
        
        #region Primary Key class definition
        /// <summary>
        /// Holds the three key parts in the order Application, CommentID, User. Keys returns them
        /// in that order, and the ObKey-copying constructor reads them back by the same positions.
        /// </summary>
        public class PrimaryKey : ObKey {
            private string f__Application;
            private Guid f__CommentID;
            private string f__User;
            public PrimaryKey(OdbDataProvider _provider, string p__Application, Guid p__CommentID, string p__User) : 
                    base(_provider) {
                this.f__Application = p__Application;
                this.f__CommentID = p__CommentID;
                this.f__User = p__User;
            }

            public PrimaryKey(ObKey key) : 
                    base(key) {
                object[] _lnk = key.Keys();
                this.f__Application = ((string)(_lnk[0]));
                this.f__CommentID = ((Guid)(_lnk[1]));
                this.f__User = ((string)(_lnk[2]));
            }

            /// <summary>
            /// With this constructor the three fields keep their defaults, which are null strings
            /// and Guid.Empty.
            /// </summary>
            public PrimaryKey(OdbDataProvider _provider, System.DBNull _null) : 
                    base(_provider, _null) {
            }

            /// <summary>
            /// The argument is cast to PrimaryKey, so it must be a key of this same type. The
            /// strings are compared with ==, which compares their contents.
            /// </summary>
            protected override bool KeysEqual(ObKey key) {
                return ((this.f__Application == ((PrimaryKey)(key)).f__Application) 
                            && ((this.f__CommentID == ((PrimaryKey)(key)).f__CommentID) 
                            && (this.f__User == ((PrimaryKey)(key)).f__User)));
            }

            protected override int KeysHash() {
                // The three part hashes are combined with ObKey.AddHash in the same order that
                // Keys returns the parts.
                return ObKey.AddHash(ObKey.AddHash(f__Application.GetHashCode(), f__CommentID.GetHashCode()), f__User.GetHashCode());
            }
            
            public override object[] Keys() {
                return new object[] { f__Application, f__CommentID, f__User };
            }
        }
        #endregion // Primary Key class definition
        
        #region Foreign Key class definition

        /// <summary>
        /// Has the same shape as PrimaryKey but holds only Application and CommentID, the columns
        /// listed in LinkFields. It identifies the Comment that this row points to.
        /// </summary>
        public class FK__Comment : ObKey {
            private string f__Application;
            private Guid f__CommentID;
            public FK__Comment(OdbDataProvider _provider, string p__Application, Guid p__CommentID) : 
                    base(_provider) {
                this.f__Application = p__Application;
                this.f__CommentID = p__CommentID;
            }

            public FK__Comment(ObKey key) : 
                    base(key) {
                object[] _lnk = key.Keys();
                this.f__Application = ((string)(_lnk[0]));
                this.f__CommentID = ((Guid)(_lnk[1]));
            }

            public FK__Comment(OdbDataProvider _provider, System.DBNull _null) : 
                    base(_provider, _null) {
            }

            protected override bool KeysEqual(ObKey key) {
                return ((this.f__Application == ((FK__Comment)(key)).f__Application) 
                            && (this.f__CommentID == ((FK__Comment)(key)).f__CommentID));
            }

            protected override int KeysHash() {
                // The hash combines the same two parts that KeysEqual compares.
                return ObKey.AddHash(f__Application.GetHashCode(), f__CommentID.GetHashCode());
            }

            public override object[] Keys() {
                return new object[] { f__Application, f__CommentID };
            }
        }
        #endregion // Foreign Key class definition
    }
    #endregion // Data Object for Table
}
