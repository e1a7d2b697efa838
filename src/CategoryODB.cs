/*
 * Category's persistence half for the ORM provider. It keeps each mapped column twice: a current
 * value (_fld__) and a baseline (_org__). The pairs are read from OdbSerializationLoad and written
 * to OdbSerializationSave, and provider, cache, object state and transaction are tracked through
 * OdbClassHelper. Create fills in a missing ID, takes the baseline and registers the object.
 * BeginCommit checks string lengths before a commit. Leave either restores the baseline (undo) or
 * makes the current values the new baseline, and the primary key is the (Application, ID) pair.
 */
namespace Telerik.Cms.Engine.Data {
	using System;
	using Nolics.ORMapper.Base;


	///<summary>Schema Name: sf_CmsCategory</summary>
	public partial class Category : Nolics.ORMapper.Base.IOdbClass, Nolics.ORMapper.Base.IOdbView, System.ComponentModel.INotifyPropertyChanged {
		/// <summary>
		/// These four are only changed by OdbClassHelper calls that receive them by ref (load,
		/// create, attach, join, leave, delete, undelete); the explicit interface properties below
		/// only read them.
		/// </summary>
		private Nolics.ORMapper.Base.OdbDataProvider nn_provider;
		private Nolics.ORMapper.Base.ObDataCache nn_cache;
		private Nolics.ORMapper.Base.Transaction nn_transaction;
		private Nolics.ORMapper.Base.OdbObjectStates nn_state;
		/// <summary>
		/// Each column has a _fld__ field holding the current value and an _org__ field holding the
		/// value last loaded or committed; nn_undo copies _org__ into _fld__ and nn_committed does
		/// the reverse.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		private System.Guid _fld__ID;
		private System.Guid _org__ID;
		private bool _fld__InheritsPermissions;
		private bool _org__InheritsPermissions;
		private string _fld__CategoryName;
		private string _org__CategoryName;
		private System.DateTime _fld__DateCreated;
		private System.DateTime _org__DateCreated;
		private System.Guid _fld__ParentID;
		private System.Guid _org__ParentID;
		private System.Guid _fld__ParentCategoryID;
		private System.Guid _org__ParentCategoryID;
		private string _fld__Owner;
		private string _org__Owner;

		/// <summary>
		/// Takes the security provider name as given and never looks up the content provider,
		/// unlike the single-argument constructor.
		/// </summary>
		public Category(string contentProviderName, string securityProviderName)
		: this() {
			this.contentProviderName = contentProviderName;
			this.securityProviderName = securityProviderName;
			this.securityManager = new Telerik.Security.SecurityManager(securityProviderName);
		}
		/// <summary>
		/// The security provider name is taken from the named content provider; if the lookup
		/// yields null, securityProviderName stays unset and that unset value is what the
		/// SecurityManager is built with.
		/// </summary>
		public Category(string contentProviderName)
		: this() {
			this.contentProviderName = contentProviderName;
			var cp = Telerik.Cms.Engine.ContentManager.Providers[contentProviderName];
			if (cp != null) { this.securityProviderName = cp.SecurityProviderName; }
			this.securityManager = new Telerik.Security.SecurityManager(securityProviderName);
		}
		// NolicsODB TEMPLATE
		// NolicsODB * BEGIN HEADERS ********************************

		public Category()
		{
		// Both provider-name constructors chain here, so the helper's setup runs before
		// contentProviderName, securityProviderName and securityManager are assigned.
		OdbClassHelper.ContructClass((IOdbView)this);
		}

		Nolics.ORMapper.Base.OdbDataProvider	IOdbView.Provider
		{
			get
			{
				return nn_provider;
			}
		}

		Nolics.ORMapper.Base.ObDataCache	IOdbView.Cache 
		{
			get
			{
				return nn_cache;
			}
		}

		OdbObjectStates		IOdbClass.CurrentState 
		{
			get
			{
				return nn_state;
			}
		}

		Nolics.ORMapper.Base.Transaction		IOdbClass.CurrentTransaction
		{
			get
			{
				return nn_transaction;
			}
		}
	
		// NolicsODB * END HEADERS ********************************


		// NolicsODB * BEGIN PROPERTY Application ********************************
		[StringValueAttribute(Length=50)]
		[NControlProperty(NControlPropertyTypes.PrimaryKeyProperty)]
		virtual public	string Application
		{
			get
			{
				return _fld__Application;
			}
			set
			{
				// Application and ID are the primary-key properties and are checked with
				// CheckCPAssign; the other properties use CheckAssign. In both cases the check
				// runs before the field changes and before PropertyChanged fires.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
			}
		}
		// NolicsODB * END PROPERTY Application ********************************


		// NolicsODB * BEGIN PROPERTY ID ********************************
		[GuidValueAttribute(AutoGenGUID=true)]
		[NControlProperty(NControlPropertyTypes.PrimaryKeyProperty, Ordinal=1)]
		virtual public	Guid ID
		{
			get
			{
				return _fld__ID;
			}
			set
			{
				// ID stays Guid.Empty until assigned here or until Create generates one, and
				// GetPrimaryKey treats an empty ID as no key.
				OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);
				_fld__ID = value;
				FirePropertyChanged("ID");
			}
		}
		// NolicsODB * END PROPERTY ID ********************************


		// NolicsODB * BEGIN PROPERTY InheritsPermissions ********************************
		[BooleanValueAttribute()]
		virtual public	bool InheritsPermissions
		{
			get
			{
				return _fld__InheritsPermissions;
			}
			set
			{
				// Non-key properties share this order: helper check, field write, then the change
				// notification.
				OdbClassHelper.CheckAssign(this, "InheritsPermissions", _fld__InheritsPermissions, value);
				_fld__InheritsPermissions = value;
				FirePropertyChanged("InheritsPermissions");
			}
		}
		// NolicsODB * END PROPERTY InheritsPermissions ********************************


		// NolicsODB * BEGIN PROPERTY CategoryName ********************************
		[StringValueAttribute(Length=250)]
		virtual public	string CategoryName
		{
			get
			{
				return _fld__CategoryName;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "CategoryName", _fld__CategoryName, value);
				_fld__CategoryName = value;
				FirePropertyChanged("CategoryName");
			}
		}
		// NolicsODB * END PROPERTY CategoryName ********************************


		// NolicsODB * BEGIN PROPERTY DateCreated ********************************
		[DateValueAttribute()]
		virtual public	DateTime DateCreated
		{
			get
			{
				return _fld__DateCreated;
			}
			set
			{
				// Besides this setter, CreateObject in the other part of Category sets DateCreated
				// to the local current time when a provider creates the object.
				OdbClassHelper.CheckAssign(this, "DateCreated", _fld__DateCreated, value);
				_fld__DateCreated = value;
				FirePropertyChanged("DateCreated");
			}
		}
		// NolicsODB * END PROPERTY DateCreated ********************************


		// NolicsODB * BEGIN PROPERTY ParentID ********************************
		[GuidValueAttribute()]
		virtual public	Guid ParentID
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
			}
		}
		// NolicsODB * END PROPERTY ParentID ********************************


		// NolicsODB * BEGIN PROPERTY ParentCategoryID ********************************
		[GuidValueAttribute()]
		virtual public	Guid ParentCategoryID
		{
			get
			{
				return _fld__ParentCategoryID;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "ParentCategoryID", _fld__ParentCategoryID, value);
				_fld__ParentCategoryID = value;
				FirePropertyChanged("ParentCategoryID");
			}
		}
		// NolicsODB * END PROPERTY ParentCategoryID ********************************


		// NolicsODB * BEGIN PROPERTY Owner ********************************
		[StringValueAttribute(Length=250)]
		virtual public	string Owner
		{
			get
			{
				return _fld__Owner;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "Owner", _fld__Owner, value);
				_fld__Owner = value;
				FirePropertyChanged("Owner");
			}
		}
		// NolicsODB * END PROPERTY Owner ********************************


		// NolicsODB * BEGIN FIREPROPERTYCHANGED ********************************
		/// <summary>
		/// PropertyChanged is raised when a property of this
		/// object is changed. 
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			// The accessors are synchronized on the instance, so concurrent subscribe and
			// unsubscribe calls cannot lose a handler during the Combine/Remove read-modify-write.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add { m_PropertyChanged = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(m_PropertyChanged, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove { m_PropertyChanged = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(m_PropertyChanged, value); }
		}
		/// <summary>
		/// Null while nobody is subscribed; FirePropertyChanged passes it to the helper as it is.
		/// </summary>
		System.ComponentModel.PropertyChangedEventHandler m_PropertyChanged;

		/// <summary>
		/// You must call this method if you want to manually fire the PropertyChanged
		/// event for this object. When writing new properties you should use this
		/// method to fire the event.
		/// </summary>
		virtual public void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(m_PropertyChanged, this, propertyName);
		}
		// NolicsODB * END FIREPROPERTYCHANGED ********************************


		// NolicsODB * BEGIN PRIMARYKEY ********************************
		public class PrimaryKey : ObKey {
			private string f__Application;
			private System.Guid f__ID;


			public PrimaryKey(
			Nolics.ORMapper.Base.OdbDataProvider	_provider,
				string p__Application ,
				Guid p__ID)
				: 
				base(_provider) {


				f__Application = p__Application;
				f__ID = p__ID;
			}

			/// <summary>
			/// Reads keys[0] as Application and keys[1] as ID, the same order Keys() produces, so a
			/// key built from another Category key round-trips.
			/// </summary>
			public PrimaryKey(Nolics.ORMapper.Base.ObKey key)
				:
				base(key) {
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (System.Guid)keys[1];
			}

			/// <summary>
			/// The empty key, built by GetPrimaryKey when either key part is missing; it sets
			/// neither f__ field.
			/// </summary>
			public PrimaryKey(Nolics.ORMapper.Base.OdbDataProvider	_provider, System.DBNull _null)
				: base(
					_provider, _null) {
			}

			protected override bool KeysEqual(ObKey key) {
				PrimaryKey o = (PrimaryKey)key;

				return
				f__Application == o.f__Application &&
				f__ID == o.f__ID;
			}

			protected override int KeysHash() {
				return AddHash(
				f__Application.GetHashCode(),
				f__ID.GetHashCode()
				);
			}

			/// <summary>
			/// Order matters: Application first, then ID, matching the indices read by the ObKey
			/// constructor.
			/// </summary>
			public override object[] Keys() { return new object[] {
		f__Application,
		f__ID		
		}; }
		}

		// NolicsODB * END PRIMARYKEY ********************************


		// NolicsODB * BEGIN DATA MANAGEMENT ********************************
		Nolics.ORMapper.Base.ObKey Nolics.ORMapper.Base.IOdbClass.GetPrimaryKey()	{
			// For example, a new Category with Application "a" but an ID still equal to Guid.Empty
			// gets the DBNull key. A real key exists only once both parts are set, which for ID
			// means after assignment or Create.
			if (_fld__Application == null
			|| _fld__ID == System.Guid.Empty) return new PrimaryKey(nn_provider, System.DBNull.Value);
			else return new PrimaryKey(nn_provider, _fld__Application, _fld__ID);
		}

		IOdbView IOdbView.LoadDSData (
			Nolics.ORMapper.Base.OdbSerializationLoad serInfo 
			)	
		{
			// The helper's begin step runs before the fields are filled and its end step after, so
			// the loaded values are in place before state, transaction, provider and cache are set
			// by ref.
			OdbClassHelper.BeginLoadClass(this, serInfo);

			nn_LoadDSData (serInfo);

			// The view returned is the one the helper yields, not necessarily this instance.
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction , ref nn_provider, ref nn_cache);
		}

		protected virtual void nn_LoadDSData (
			Nolics.ORMapper.Base.OdbSerializationLoad serInfo 
			) 
		{
			// Every column is read twice: false gives the current value and true the original one,
			// and the ValueFromDS converters turn the data-source form into the CLR type.
			this._fld__Application = (string)serInfo.GetValue("Application", false);
			this._org__Application = (string)serInfo.GetValue("Application", true);
			this._fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
			this._org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
			this._fld__InheritsPermissions = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("InheritsPermissions", false));
			this._org__InheritsPermissions = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("InheritsPermissions", true));
			this._fld__CategoryName = (string)serInfo.GetValue("CategoryName", false);
			this._org__CategoryName = (string)serInfo.GetValue("CategoryName", true);
			this._fld__DateCreated = DateValueAttribute.ValueFromDS(serInfo.GetValue("DateCreated", false));
			this._org__DateCreated = DateValueAttribute.ValueFromDS(serInfo.GetValue("DateCreated", true));
			this._fld__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", false));
			this._org__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", true));
			this._fld__ParentCategoryID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentCategoryID", false));
			this._org__ParentCategoryID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentCategoryID", true));
			this._fld__Owner = (string)serInfo.GetValue("Owner", false);
			this._org__Owner = (string)serInfo.GetValue("Owner", true);
		}

		void IOdbView.LoadedDSData (
			Nolics.ORMapper.Base.GroupLoader loader 
			)	
		{
			nn_LoadedDSData (loader);
		}

		/// <summary>
		/// Empty hook, called through IOdbView.LoadedDSData after a group load, for overrides that
		/// need to act once loading is done.
		/// </summary>
		protected virtual void nn_LoadedDSData(
			Nolics.ORMapper.Base.GroupLoader loader 
			) {
		}

		void IOdbView.SaveDSData (
			Nolics.ORMapper.Base.OdbSerializationSave serInfo 
			)	
		{
			// The helper's save step runs first; then each column is written with both its current
			// and original value, so the provider can compare them.
			OdbClassHelper.SaveClass(this, serInfo);

			nn_SaveDSData (serInfo);
		}

		protected virtual void nn_SaveDSData (
			Nolics.ORMapper.Base.OdbSerializationSave serInfo 
			) 
		{
			serInfo.SetValue("Application", this, this._fld__Application, this._org__Application, typeof(string));
			serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(this._fld__ID), GuidValueAttribute.ValueToDS(this._org__ID), typeof(System.Guid));
			// InheritsPermissions is converted with SaveAsBool, while the Guid and date columns
			// use ValueToDS.
			serInfo.SetValue("InheritsPermissions", this, BooleanValueAttribute.SaveAsBool(this._fld__InheritsPermissions), BooleanValueAttribute.SaveAsBool(this._org__InheritsPermissions), typeof(bool));
			serInfo.SetValue("CategoryName", this, this._fld__CategoryName, this._org__CategoryName, typeof(string));
			serInfo.SetValue("DateCreated", this, DateValueAttribute.ValueToDS(this._fld__DateCreated), DateValueAttribute.ValueToDS(this._org__DateCreated), typeof(System.DateTime));
			serInfo.SetValue("ParentID", this, GuidValueAttribute.ValueToDS(this._fld__ParentID), GuidValueAttribute.ValueToDS(this._org__ParentID), typeof(System.Guid));
			serInfo.SetValue("ParentCategoryID", this, GuidValueAttribute.ValueToDS(this._fld__ParentCategoryID), GuidValueAttribute.ValueToDS(this._org__ParentCategoryID), typeof(System.Guid));
			serInfo.SetValue("Owner", this, this._fld__Owner, this._org__Owner, typeof(string));
		}

		public virtual void Create (
			Nolics.ORMapper.Base.Transaction tran, 
			Nolics.ORMapper.Base.OdbDataProvider provider,
			Nolics.ORMapper.Base.ObDataCache cache
			) 
		{
			// A new GUID is generated only when ID is still empty. nn_committed then captures it
			// in the baseline, so a later undo restores the created values, including this ID,
			// rather than Guid.Empty.
			if (_fld__ID == System.Guid.Empty) _fld__ID = System.Guid.NewGuid();

			nn_committed ();
			OdbClassHelper.CreateClass (this, tran , provider, cache, ref nn_state,
				ref nn_provider, ref nn_cache
				);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}

		void IOdbView.Attach (Nolics.ORMapper.Base.OdbDataProvider provider, Nolics.ORMapper.Base.ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		public virtual void Delete ()
		{
			// The overridable hook runs before the helper changes the object state to deleted.
			nn_DeleteObject ();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject ()
		{}

		void IOdbClass.BeginCommit()	{
			// The helper's verification runs first, then the per-column length checks.
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		protected virtual void nn_verifyData() {
			// The limits mirror the StringValueAttribute lengths (50, 250, 250). A 251-character
			// CategoryName throws LengthException("CategoryName", 250); a null value passes.
			if (Application != null
			&& Application.Length > 50)
			throw new LengthException("Application", 50);

			if (CategoryName != null
			&& CategoryName.Length > 250)
			throw new LengthException("CategoryName", 250);

			if (Owner != null
			&& Owner.Length > 250)
			throw new LengthException("Owner", 250);
		}

		void IOdbClass.Join(Transaction tran) {
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo) {
			// The helper updates transaction and state first. Then undo restores the baseline into
			// the current fields, while commit makes the current fields the new baseline.
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo)
				nn_undo();
			else nn_committed();
		}



		/// <summary>
		/// Writes the fields directly, bypassing the setters, so no assignment checks run and no
		/// PropertyChanged events are raised for the restored values.
		/// </summary>
		protected virtual void nn_undo() {
			this._fld__Application = this._org__Application;
			this._fld__ID = this._org__ID;
			this._fld__InheritsPermissions = this._org__InheritsPermissions;
			this._fld__CategoryName = this._org__CategoryName;
			this._fld__DateCreated = this._org__DateCreated;
			this._fld__ParentID = this._org__ParentID;
			this._fld__ParentCategoryID = this._org__ParentCategoryID;
			this._fld__Owner = this._org__Owner;
		}

		/// <summary>
		/// Called by Create and by a committing Leave; afterwards the next undo returns to exactly
		/// these values.
		/// </summary>
		protected virtual void nn_committed() {
			this._org__Application = this._fld__Application;
			this._org__ID = this._fld__ID;
			this._org__InheritsPermissions = this._fld__InheritsPermissions;
			this._org__CategoryName = this._fld__CategoryName;
			this._org__DateCreated = this._fld__DateCreated;
			this._org__ParentID = this._fld__ParentID;
			this._org__ParentCategoryID = this._fld__ParentCategoryID;
			this._org__Owner = this._fld__Owner;
		}

		Nolics.ORMapper.Base.ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(int index) {
			return
				nn_GetForeignKey(index);
		}

		Nolics.ORMapper.Base.ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(System.Type keyType) {
			return
				nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// Category exposes no foreign keys: any index or key type gives null, even though ParentID
		/// and ParentCategoryID hold Guid references.
		/// </summary>
		protected virtual Nolics.ORMapper.Base.ObKey nn_GetForeignKey(int index) {
			return null;
		}

		protected virtual Nolics.ORMapper.Base.ObKey nn_GetForeignKey(System.Type keyType) {
			return null;
		}
		// NolicsODB * END DATA MANAGEMENT ********************************

	}
}
