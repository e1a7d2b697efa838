/*
 * Maps one row of the sf_CmsComment table to an object managed through OdbClassHelper. Each column
 * is held twice: an _fld__ field that setters change after an OdbClassHelper assign check, and an
 * _org__ field holding the value as of the last load, create or commit. nn_committed copies
 * current values into the originals, and nn_undo copies them back. Loading runs LoadDSData and
 * then LoadedDSData, which preloads the parent link and the read-status relation; saving passes
 * each column's current and original value. Application plus ID form the primary key, and
 * Application plus CntID link the comment to its parent content item.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Telerik.DataAccess.CustomTypes;

namespace Telerik.Cms.Engine.Data
{

	[DataSource]
	[NObject(TableName = "sf_CmsComment")]
	public class Comment : IComment, IOdbEventCreate, IOdbClass, IOdbView, INotifyPropertyChanged
	{		
		/// <summary>
		/// Caches the ContentProviderBase found by ContentProvider; it stays null until the first
		/// lookup returns a provider.
		/// </summary>
		ContentProviderBase provider;

		/// <summary>
		/// These four fields are written only by OdbClassHelper, through the ref arguments in
		/// Create, Attach, EndLoadClass, Join and Leave. The explicit IOdbView and IOdbClass
		/// members expose them read-only.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;

		/// <summary>
		/// In each _fld__/_org__ pair, _fld__ is the live value and _org__ is the value as of the
		/// last load, create or commit. nn_undo and nn_committed copy between the two halves, and
		/// nn_SaveDSData sends both halves.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		private Guid _fld__ID;
		private Guid _org__ID;
		private string _fld__TextValue;
		private string _org__TextValue;
		private string _fld__Author;
		private string _org__Author;
		private string _fld__Email;
		private string _org__Email;
		private string _fld__WebSite;
		private string _org__WebSite;
		private bool _fld__Visible;
		private bool _org__Visible;
		private DateTime _fld__DateCreated;
		private DateTime _org__DateCreated;
		private string _fld__IpAddress;
		private string _org__IpAddress;
		private string _fld__Owner;
		private string _org__Owner;
		private Guid _fld__CntID;
		private Guid _org__CntID;
		/// <summary>
		/// Holds the resolved parent content item. It is unresolved whenever Application or CntID
		/// changes, on load and on undo, so the next Parent read resolves again from the current
		/// key fields.
		/// </summary>
		private LinkToValue<CmsContentBase> _fld__Parent;
		/// <summary>
		/// Created lazily by ReadStatus or ReadStatus_static, and replaced with a fresh instance on
		/// every load.
		/// </summary>
		private Relation__ReadStatus _fld__ReadStatus;
	
		#region IComment Members
		IContent IComment.Parent
		{
			get { return Parent; }
		}
	
		public string Text
		{
			get 
			{
				return TextValue;
			}
			set { TextValue = value; }
		}

		public DateTime GetCreationDate()
		{
			return DateCreated;
		}

		/// <summary>
		/// Enumerates ReadStatus, which refreshes itself on each read. Returns true on the first
		/// ReadComment whose User equals userName or is the empty string, so an empty-user record
		/// marks the comment read for everyone. For records "ann" and "", IsReadByUser("bob") is
		/// true. With no records, the result is false.
		/// </summary>
		public bool IsReadByUser(string userName)
		{
			foreach (ReadComment readComment in ReadStatus)
				if (readComment.User == userName || readComment.User == string.Empty)
					return true;
			return false;
		}
		#endregion

		public ContentProviderBase ContentProvider
		{
			get
			{
				if (provider == null)
				{
					// Looks the provider up by the name of the data provider held in nn_provider.
					// The result is cached, but a null result is looked up again on the next read.
					provider = ContentManager.Providers[((IOdbView)this).Provider.Name];
				}
				return provider;
				
			}
		}

		#region IOdbEventCreate Members

		public void CreateObject(OdbDataProvider provider)
		{
			// Stamps local DateTime.Now through the DateCreated setter, so the assign check and
			// PropertyChanged both run.
			this.DateCreated = DateTime.Now;
		}

		#endregion

		public Comment()
		{
			// All construction-time setup is delegated to OdbClassHelper.ContructClass.
			OdbClassHelper.ContructClass(this);
		}

		OdbDataProvider IOdbView.Provider
		{
			get { return nn_provider; }
		}

		ObDataCache IOdbView.Cache
		{
			get { return nn_cache; }
		}

		OdbObjectStates IOdbClass.CurrentState
		{
			get { return nn_state; }
		}

		Transaction IOdbClass.CurrentTransaction
		{
			get { return nn_transaction; }
		}

		/// <summary>
		/// Application is the first part of both the primary key and the parent link. Its setter
		/// uses CheckCPAssign instead of CheckAssign. It calls Unresolve and UpdateFK only after
		/// the field is written, so a foreign key built from the fields (see nn_GetForeignKey) sees
		/// the new value.
		/// </summary>
		[StringValue(Length = 50)]
		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}

		/// <summary>
		/// Besides AutoGenGUID, Create fills an empty ID with Guid.NewGuid before the object is
		/// created.
		/// </summary>
		[GuidValue(AutoGenGUID = true)]
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
		public virtual Guid ID
		{
			get { return _fld__ID; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);
				_fld__ID = value;
				FirePropertyChanged("ID");
			}
		}

		[StringValue(FieldName = "TextValue")]
		public virtual string TextValue
		{
			get { return _fld__TextValue; }
			set
			{
				OdbClassHelper.CheckAssign(this, "TextValue", _fld__TextValue, value);
				_fld__TextValue = value;
				FirePropertyChanged("TextValue");
			}
		}

		/// <summary>
		/// Setters do not enforce the StringValue lengths. An over-long Author, Email, WebSite,
		/// IpAddress, Owner or Application is rejected only when nn_verifyData runs at BeginCommit.
		/// </summary>
		[StringValue(Length = 50)]
		public virtual string Author
		{
			get { return _fld__Author; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Author", _fld__Author, value);
				_fld__Author = value;
				FirePropertyChanged("Author");
			}
		}

		[StringValue(Length = 256)]
		public virtual string Email
		{
			get { return _fld__Email; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Email", _fld__Email, value);
				_fld__Email = value;
				FirePropertyChanged("Email");
			}
		}

		[StringValue(Length = 256)]
		public virtual string WebSite
		{
			get { return _fld__WebSite; }
			set
			{
				OdbClassHelper.CheckAssign(this, "WebSite", _fld__WebSite, value);
				_fld__WebSite = value;
				FirePropertyChanged("WebSite");
			}
		}

		/// <summary>
		/// Stored as an integer column: save converts it with SaveAsInt32, and load converts it
		/// back with ValueFromDS.
		/// </summary>
		[BooleanValue(AsInteger = true)]
		public virtual bool Visible
		{
			get { return _fld__Visible; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Visible", _fld__Visible, value);
				_fld__Visible = value;
				FirePropertyChanged("Visible");
			}
		}

		/// <summary>
		/// Both current and original values pass through UtcDateTimeValueAttribute converters on
		/// load and save.
		/// </summary>
		[UtcDateTimeValue]
		public virtual DateTime DateCreated
		{
			get { return _fld__DateCreated; }
			set
			{
				OdbClassHelper.CheckAssign(this, "DateCreated", _fld__DateCreated, value);
				_fld__DateCreated = value;
				FirePropertyChanged("DateCreated");
			}
		}

		[StringValue(Length = 41)]
		public virtual string IpAddress
		{
			get { return _fld__IpAddress; }
			set
			{
				OdbClassHelper.CheckAssign(this, "IpAddress", _fld__IpAddress, value);
				_fld__IpAddress = value;
				FirePropertyChanged("IpAddress");
			}
		}

		[StringValue(Length = 50)]
		public virtual string Owner
		{
			get { return _fld__Owner; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Owner", _fld__Owner, value);
				_fld__Owner = value;
				FirePropertyChanged("Owner");
			}
		}

		/// <summary>
		/// CntID is the second part of the parent link. As with Application, changing it unresolves
		/// Parent and rebuilds FK__Parent after the field is written.
		/// </summary>
		[GuidValue]
		public virtual Guid CntID
		{
			get { return _fld__CntID; }
			set
			{
				OdbClassHelper.CheckAssign(this, "CntID", _fld__CntID, value);
				_fld__CntID = value;
				FirePropertyChanged("CntID");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}

		/// <summary>
		/// The parent is found through the pair Application, CntID, which is read as a
		/// CmsContentBase primary key.
		/// </summary>
		[LinkTo(LinkFields = "Application,CntID", Indexed = true, NonLazy = true, Constraint = ConstraintModes.None)]
		public virtual CmsContentBase Parent
		{
			get
			{
				// If either key part is unset (Application is null or CntID is Guid.Empty), the
				// link resolves to null without building a key. Otherwise it resolves against the
				// same data provider this comment uses.
				if (_fld__Application == null || _fld__CntID == Guid.Empty)
				{
					_fld__Parent.ResolveNull();
				}
				else
				{
					_fld__Parent.Resolve(new CmsContentBase.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__CntID), this);
				}
				return _fld__Parent.Value;
			}
			set
			{
				// A null value clears both link fields. Any other value has its primary key copied
				// in: key part 0 goes to Application and part 1 to CntID, so a parent keyed
				// {"app", g} sets Application="app" and CntID=g. Each of these two setter calls
				// unresolves the link and updates FK__Parent separately.
				OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
				if (value == null)
				{
					Application = null;
					CntID = Guid.Empty;
					return;
				}
				object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
				Application = (string)keys[0];
				CntID = (Guid)keys[1];
			}
		}

		/// <summary>
		/// Holds the ReadComment records whose Comment link points at this comment. Every get calls
		/// DoAutoRefresh with a FK__Comment built from this comment's primary key.
		/// </summary>
		[RelationTo(Groups = "Comment", Transient = true, ChildLinkProperty = "Comment")]
		public virtual Relation__ReadStatus ReadStatus
		{
			get
			{
				if (_fld__ReadStatus == null)
				{
					_fld__ReadStatus = new Relation__ReadStatus(this, "Comment", false);
				}
				_fld__ReadStatus.DoAutoRefresh(new ReadComment.FK__Comment(((IOdbClass)this).GetPrimaryKey()));
				return _fld__ReadStatus;
			}
		}

		/// <summary>
		/// Same relation as ReadStatus but without the auto-refresh. nn_LoadedDSData uses it to
		/// fill the relation from the group loader.
		/// </summary>
		public virtual Relation__ReadStatus ReadStatus_static
		{
			get
			{
				if (_fld__ReadStatus == null)
				{
					_fld__ReadStatus = new Relation__ReadStatus(this, "Comment", false);
				}
				return _fld__ReadStatus;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Every property setter calls this only after its field has been written.
		/// </summary>
		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
		}

		/// <summary>
		/// If either part is unset, this returns the DBNull form of the key, never a half-filled
		/// key.
		/// </summary>
		ObKey IOdbClass.GetPrimaryKey()
		{
			if (_fld__Application == null || _fld__ID == Guid.Empty)
			{
				return new PrimaryKey(nn_provider, DBNull.Value);
			}
			return new PrimaryKey(nn_provider, _fld__Application, _fld__ID);
		}

		/// <summary>
		/// The order matters: BeginLoadClass runs, then the columns are read, then EndLoadClass
		/// fills nn_state, nn_transaction, nn_provider and nn_cache through ref and returns the
		/// resulting view.
		/// </summary>
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Reads each column twice: GetValue with false gives the current value and with true gives
		/// the original. Guid, bool and DateTime columns go through their attribute converters. The
		/// parent link is then unresolved and ReadStatus replaced, so nothing resolved before the
		/// load survives it.
		/// </summary>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			_fld__Application = (string)serInfo.GetValue("Application", false);
			_org__Application = (string)serInfo.GetValue("Application", true);
			_fld__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
			_org__ID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
			_fld__TextValue = (string)serInfo.GetValue("TextValue", false);
			_org__TextValue = (string)serInfo.GetValue("TextValue", true);
			_fld__Author = (string)serInfo.GetValue("Author", false);
			_org__Author = (string)serInfo.GetValue("Author", true);
			_fld__Email = (string)serInfo.GetValue("Email", false);
			_org__Email = (string)serInfo.GetValue("Email", true);
			_fld__WebSite = (string)serInfo.GetValue("WebSite", false);
			_org__WebSite = (string)serInfo.GetValue("WebSite", true);
			_fld__Visible = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Visible", false));
			_org__Visible = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Visible", true));
			_fld__DateCreated = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateCreated", false));
			_org__DateCreated = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateCreated", true));
			_fld__IpAddress = (string)serInfo.GetValue("IpAddress", false);
			_org__IpAddress = (string)serInfo.GetValue("IpAddress", true);
			_fld__Owner = (string)serInfo.GetValue("Owner", false);
			_org__Owner = (string)serInfo.GetValue("Owner", true);
			_fld__CntID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("CntID", false));
			_org__CntID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("CntID", true));
			_fld__Parent.Unresolve();
			_fld__ReadStatus = new Relation__ReadStatus(this, "Comment", false);
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		/// <summary>
		/// If the group loader has loaded links, reading Parent here resolves it ahead of use. The
		/// relation is then loaded from the group under the "Comment" link.
		/// </summary>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			if (LinkToAttribute.LoadedInGroup(loader, null))
			{
				LinkToAttribute.PreloadLink(Parent);
			}
			ReadStatus_static.LoadRelation2(loader, new ReadComment.FK__Comment(((IOdbClass)this).GetPrimaryKey()), "Comment");
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		/// <summary>
		/// Writes each column with its current value, original value and storage type. Visible is
		/// sent as an int and the Guid and DateTime values as converted.
		/// </summary>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
			serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_org__ID), typeof(Guid));
			serInfo.SetValue("TextValue", this, _fld__TextValue, _org__TextValue, typeof(string));
			serInfo.SetValue("Author", this, _fld__Author, _org__Author, typeof(string));
			serInfo.SetValue("Email", this, _fld__Email, _org__Email, typeof(string));
			serInfo.SetValue("WebSite", this, _fld__WebSite, _org__WebSite, typeof(string));
			serInfo.SetValue("Visible", this, BooleanValueAttribute.SaveAsInt32(_fld__Visible), BooleanValueAttribute.SaveAsInt32(_org__Visible), typeof(int));
			serInfo.SetValue("DateCreated", this, UtcDateTimeValueAttribute.ValueToDS(_fld__DateCreated), UtcDateTimeValueAttribute.ValueToDS(_org__DateCreated), typeof(DateTime));
			serInfo.SetValue("IpAddress", this, _fld__IpAddress, _org__IpAddress, typeof(string));
			serInfo.SetValue("Owner", this, _fld__Owner, _org__Owner, typeof(string));
			serInfo.SetValue("CntID", this, GuidValueAttribute.ValueToDS(_fld__CntID), GuidValueAttribute.ValueToDS(_org__CntID), typeof(Guid));
		}

		/// <summary>
		/// An empty ID is filled directly in the field, which skips the assign check and
		/// PropertyChanged. nn_committed then runs before CreateClass, so a later undo returns to
		/// the values as they were at creation.
		/// </summary>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			if (_fld__ID == Guid.Empty)
			{
				_fld__ID = Guid.NewGuid();
			}
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// The ReadStatus delete check runs before DeleteClass changes the object's state.
		/// </summary>
		public virtual void Delete()
		{
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
			ReadStatus.CheckDelete(new ReadComment.FK__Comment(((IOdbClass)this).GetPrimaryKey()), "Comment");
		}

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		/// <summary>
		/// Null values pass. For example, a 51-character Author throws LengthException("Author",
		/// 50) and stops the commit at the first failing field.
		/// </summary>
		protected virtual void nn_verifyData()
		{
			if (Application != null && Application.Length > 50)
			{
				throw new LengthException("Application", 50);
			}
			if (Author != null && Author.Length > 50)
			{
				throw new LengthException("Author", 50);
			}
			if (Email != null && Email.Length > 256)
			{
				throw new LengthException("Email", 256);
			}
			if (WebSite != null && WebSite.Length > 256)
			{
				throw new LengthException("WebSite", 256);
			}
			if (IpAddress != null && IpAddress.Length > 41)
			{
				throw new LengthException("IpAddress", 41);
			}
			if (Owner != null && Owner.Length > 50)
			{
				throw new LengthException("Owner", 50);
			}
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		/// <summary>
		/// The helper updates the transaction and state first. An undo then restores the originals;
		/// otherwise the current values become the new originals.
		/// </summary>
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo)
			{
				nn_undo();
				return;
			}
			nn_committed();
		}

		/// <summary>
		/// Restores every column but fires no PropertyChanged. The parent link is unresolved
		/// because Application or CntID may have reverted; ReadStatus is left as is.
		/// </summary>
		protected virtual void nn_undo()
		{
			_fld__Application = _org__Application;
			_fld__ID = _org__ID;
			_fld__TextValue = _org__TextValue;
			_fld__Author = _org__Author;
			_fld__Email = _org__Email;
			_fld__WebSite = _org__WebSite;
			_fld__Visible = _org__Visible;
			_fld__DateCreated = _org__DateCreated;
			_fld__IpAddress = _org__IpAddress;
			_fld__Owner = _org__Owner;
			_fld__CntID = _org__CntID;
			_fld__Parent.Unresolve();
		}

		protected virtual void nn_committed()
		{
			_org__Application = _fld__Application;
			_org__ID = _fld__ID;
			_org__TextValue = _fld__TextValue;
			_org__Author = _fld__Author;
			_org__Email = _fld__Email;
			_org__WebSite = _fld__WebSite;
			_org__Visible = _fld__Visible;
			_org__DateCreated = _fld__DateCreated;
			_org__IpAddress = _fld__IpAddress;
			_org__Owner = _fld__Owner;
			_org__CntID = _fld__CntID;
		}

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// Index 0 is the only foreign key, FK__Parent; any other index gives null. The unset test
		/// matches the one in the Parent getter, so both treat a missing key part the same way.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			if (index == 0)
			{
				if (_fld__Application == null || _fld__CntID == Guid.Empty)
				{
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				}
				return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__CntID);
			}
			return null;
		}

		/// <summary>
		/// Answers only for typeof(FK__Parent); any other type gives null.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(FK__Parent))
			{
				if (_fld__Application == null || _fld__CntID == Guid.Empty)
				{
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				}
				return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__CntID);
			}
			return null;
		}

		/// <summary>
		/// Keys() returns Application, then ID. The PrimaryKey(ObKey) constructor relies on this
		/// order, and KeysEqual compares both parts after casting the other key to PrimaryKey.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private string f__Application;
			private Guid f__ID;

			public PrimaryKey(OdbDataProvider _provider, string p__Application, Guid p__ID)
				: base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID;
			}

			public PrimaryKey(ObKey key)
				: base(key)
			{
				// The casts require a key laid out as (string, Guid); any other layout throws
				// InvalidCastException.
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__ID = (Guid)keys[1];
			}

			public PrimaryKey(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				PrimaryKey other = (PrimaryKey)key;
				return f__Application == other.f__Application && f__ID == other.f__ID;
			}

			protected override int KeysHash()
			{
				return ObKey.AddHash(f__Application.GetHashCode(), f__ID.GetHashCode());
			}

			public override object[] Keys()
			{
				return new object[] { f__Application, f__ID };
			}
		}

		/// <summary>
		/// Has the same shape as PrimaryKey but carries CntID, i.e. the parent's (Application, id)
		/// pair that the Parent getter resolves.
		/// </summary>
		public class FK__Parent : ObKey
		{
			private string f__Application;
			private Guid f__CntID;

			public FK__Parent(OdbDataProvider _provider, string p__Application, Guid p__CntID)
				: base(_provider)
			{
				f__Application = p__Application;
				f__CntID = p__CntID;
			}

			public FK__Parent(ObKey key)
				: base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0];
				f__CntID = (Guid)keys[1];
			}

			public FK__Parent(OdbDataProvider _provider, DBNull _null)
				: base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				FK__Parent other = (FK__Parent)key;
				return f__Application == other.f__Application && f__CntID == other.f__CntID;
			}

			protected override int KeysHash()
			{
				return ObKey.AddHash(f__Application.GetHashCode(), f__CntID.GetHashCode());
			}

			public override object[] Keys()
			{
				return new object[] { f__Application, f__CntID };
			}
		}

		/// <summary>
		/// A typed Relation of ReadComment records. Every instance here is built with link property
		/// "Comment" and fLoaded false.
		/// </summary>
		public class Relation__ReadStatus : Relation<ReadComment>
		{
			public Relation__ReadStatus(IOdbClass parent, string linkProperty, bool fLoaded)
				: base(parent, linkProperty, fLoaded)
			{
			}
		}
	}
}
