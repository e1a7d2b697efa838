/*
 * Maps one row of the sf_CmsTaggedContent table, which pairs a content item with a tag inside an
 * application, to an object the mapper can load, track and save. Each of the four columns has a
 * current _fld__ field and an original _org__ field. Setters change only the current value,
 * nn_committed copies current to original after create or commit, and nn_undo copies the originals
 * back on rollback. The Tag link is not stored; it is resolved from Application and TagID, so
 * changing either of those drops the cached link and refreshes the foreign key. The nested
 * PrimaryKey and FK__Tag_lnk classes carry the key values in a fixed order.
 */
#pragma warning disable 1591

namespace Telerik.Cms.Engine.Data {
	using System;
	using System.Runtime.CompilerServices;
	using Nolics.ORMapper.Base;
	
	
	#region Persistable Class: TaggedContent
	
	[NObject(TableName="sf_CmsTaggedContent")]
	[DataSource()]
	public class TaggedContent : IOdbEventCreate, Telerik.Security.Permissions.IOwnership, ITaggedContent, IOdbClass, IOdbView, System.ComponentModel.INotifyPropertyChanged {
		
		/// <summary>
		/// Provider, cache, transaction and state are only filled through the helper calls that
		/// take them by ref (load end, create, attach, join, leave and delete or undelete); the
		/// class never assigns them directly.
		/// </summary>
		private OdbDataProvider nn_provider;
		
		private ObDataCache nn_cache;
		
		private Transaction nn_transaction;
		
		private OdbObjectStates nn_state;

		
		#region Declaration of private fields
		
		/// <summary>
		/// Both values of each column are written on save, so the current value can be compared
		/// with the one last loaded or committed.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		private Guid _fld__ContentID;
		private Guid _org__ContentID;
		private Guid _fld__TagID;
		private Guid _org__TagID;
		private string _fld__Owner;
		private string _org__Owner;
		/// <summary>
		/// Cached Tag reference that is never saved; it is rebuilt from Application and TagID and
		/// reset whenever they change, on load and on undo.
		/// </summary>
		private LinkToValue<Tag> _fld__Tag_lnk;

		#endregion

		
		#region Event CreateObject
		
		public void CreateObject(OdbDataProvider provider)
		{
			// Only a null or empty Owner is replaced by the current user's name, so an owner set
			// before creation is kept.
			if (string.IsNullOrEmpty(this.Owner))
			{
				this.Owner = Telerik.Security.SecurityManager.GetCurrentUserName();
			}
		}

		#endregion
		#region Implementation of IOwnership

		
		public int DefaultOwnerRights
		{
			get
			{
				return Telerik.Security.Permissions.ApplicationPermission.DefaultOwnerRights;
			}
		}

		#endregion

		
		#region Constructor with setting
		public TaggedContent ()
		{
			// All setup is left to the helper; fields start at null and Guid.Empty, which the key
			// methods treat as unset.
			OdbClassHelper.ContructClass(this);
        }

        #endregion


		#region IOdbView Members

		OdbDataProvider IOdbView.Provider 
		{
			get { return this.nn_provider; }
		}
		
		ObDataCache IOdbView.Cache 
		{
			get { return this.nn_cache; }
		}

		#endregion

		#region IOdbClass Members
		OdbObjectStates IOdbClass.CurrentState
		{
			get { return nn_state; }
		}

		Transaction IOdbClass.CurrentTransaction
		{
			get { return nn_transaction; }
		}
		#endregion

		
		#region Property definitions
		
		[NControlProperty(NControlPropertyTypes.ReadOnly)]
		[StringValue(Length = 50)]
		public virtual string Application
		{
			get
			{
				return this._fld__Application;
			}
			set
			{
				// Application is part of both keys, so after storing it the setter also unresolves
				// the cached Tag and refreshes the Tag foreign key.
				OdbClassHelper.CheckCPAssign(this, "Application", this._fld__Application, value);
				this._fld__Application = value;
				this.FirePropertyChanged("Application");
				this._fld__Tag_lnk.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Tag_lnk));
			}
		}
		
		[NControlProperty(NControlPropertyTypes.ReadOnly, Ordinal = 1)]
		[GuidValue()]
		public virtual Guid ContentID
		{
			get
			{
				return this._fld__ContentID;
			}
			// ContentID belongs to the primary key but not to the Tag link, so unlike Application
			// and TagID it leaves the cached link and foreign key alone.
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ContentID", this._fld__ContentID, value);
				this._fld__ContentID = value;
				this.FirePropertyChanged("ContentID");
			}
		}
		
		[NControlProperty(NControlPropertyTypes.ReadOnly, Ordinal = 2)]
		[GuidValue()]
		public virtual Guid TagID
		{
			get
			{
				return this._fld__TagID;
			}
			set
			{
				OdbClassHelper.CheckCPAssign(this, "TagID", this._fld__TagID, value);
				this._fld__TagID = value;
				this.FirePropertyChanged("TagID");
				this._fld__Tag_lnk.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Tag_lnk));
			}
		}
		
		[StringValue(Length = 50)]
		public virtual string Owner
		{
			get
			{
				return this._fld__Owner;
			}
			set
			{
				// Owner is the only column checked with CheckAssign rather than CheckCPAssign, and
				// it is the only one not marked read-only.
				OdbClassHelper.CheckAssign(this, "Owner", this._fld__Owner, value);
				this._fld__Owner = value;
				this.FirePropertyChanged("Owner");
			}
		}
		
		[LinkTo(LinkFields="Application,TagID", Indexed=true, Constraint=default(ConstraintModes))]
		public virtual Tag Tag_lnk
		{
			// Resolved on every read: if Application is null or TagID is empty the link resolves
			// to null, otherwise Tag is looked up by a Tag.PrimaryKey built from those two values
			// through this object's provider.
			get
			{
				if ((this._fld__Application == null) || (this._fld__TagID == Guid.Empty))
				{
					this._fld__Tag_lnk.ResolveNull();
				}
				else
				{
					this._fld__Tag_lnk.Resolve(new Tag.PrimaryKey(((IOdbView)(this)).Provider, this._fld__Application, this._fld__TagID), this);
				}
				return this._fld__Tag_lnk.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Tag_lnk", this._fld__Tag_lnk, value);
				// A Tag's key values are copied in the order Application, TagID; for a key {"app",
				// g} this sets Application to "app" and TagID to g. Each of those setters
				// unresolves the link, so the next read resolves it afresh. Null clears both
				// columns, which makes the getter return null.
				if (value == null)
				{
					this.Application = null;
					this.TagID = Guid.Empty;
				}
				else
				{
					object[] keys = ((IOdbClass)(value)).GetPrimaryKey().Keys();
					this.Application = ((string)(keys[0]));
					this.TagID = ((Guid)(keys[1]));
				}
			}
		}

		#endregion

		
		#region INotifyPropertyChanged Members

		/// <summary>
		/// Handler list behind PropertyChanged; add and remove are synchronized on the instance, so
		/// concurrent subscriptions cannot overwrite each other.
		/// </summary>
		private System.ComponentModel.PropertyChangedEventHandler ah;
		
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            [MethodImpl(MethodImplOptions.Synchronized)] 
			add { ah += value; }
            [MethodImpl(MethodImplOptions.Synchronized)] 
			remove { ah -= value; }
        }

        /// <summary>
        /// Every setter calls this after storing the field, so handlers already see the new value.
        /// </summary>
        public virtual void FirePropertyChanged(string propertyName) 
        {
            Nolics.ORMapper.Base.OdbClassHelper.PropertyChanged(ah, this, propertyName);
        }

        #endregion


        #region IOdbClass Members

        ObKey IOdbClass.GetPrimaryKey() 
{
			// A partly set key is never returned: if any of the three columns is unset, the DBNull
			// key is used. For example, Application "a" with a ContentID but an empty TagID yields
			// the null key.
			if ((this._fld__Application == null) || (this._fld__ContentID == Guid.Empty) || (this._fld__TagID == Guid.Empty))
			{
				return new PrimaryKey(this.nn_provider, DBNull.Value);
			}
			else
			{
				return new PrimaryKey(this.nn_provider, this._fld__Application, this._fld__ContentID, this._fld__TagID);
			}
		}

		#endregion

		#region IOdbView Members

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// The order is fixed: the helper begins the load, the fields are read, and
			// EndLoadClass then sets state, transaction, provider and cache by ref and supplies
			// the returned view.
			OdbClassHelper.BeginLoadClass(this, serInfo);
			this.nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref this.nn_state, ref this.nn_transaction, ref this.nn_provider, ref this.nn_cache);
		}

		/// <summary>
		/// Actually loads fields from serialization info.
		/// </summary>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// Each column is read twice, with false for the current value and true for the
			// original. Guid columns pass through ValueFromDS before the cast. The link is
			// unresolved last, so it follows the loaded columns.
			this._fld__Application = ((string)(serInfo.GetValue("Application", false)));
			this._org__Application = ((string)(serInfo.GetValue("Application", true)));
			this._fld__ContentID = ((Guid)(GuidValueAttribute.ValueFromDS(serInfo.GetValue("ContentID", false))));
			this._org__ContentID = ((Guid)(GuidValueAttribute.ValueFromDS(serInfo.GetValue("ContentID", true))));
			this._fld__TagID = ((Guid)(GuidValueAttribute.ValueFromDS(serInfo.GetValue("TagID", false))));
			this._org__TagID = ((Guid)(GuidValueAttribute.ValueFromDS(serInfo.GetValue("TagID", true))));
			this._fld__Owner = ((string)(serInfo.GetValue("Owner", false)));
			this._org__Owner = ((string)(serInfo.GetValue("Owner", true)));
			this._fld__Tag_lnk.Unresolve();
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			this.nn_LoadedDSData(loader);
		}

		/// <summary>
		/// Actually triggered after the LoadDSData method has completed
		/// </summary>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// When the helper reports a group load, reading Tag_lnk resolves the link, and the
			// result is handed to PreloadLink.
			if (LinkToAttribute.LoadedInGroup(loader, null))
			{
				LinkToAttribute.PreloadLink(this.Tag_lnk);
			}
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			this.nn_SaveDSData(serInfo);
		}

		/// <summary>
		/// Actually saves all fields to serialization info object.
		/// </summary>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Current and original values go together for each column, with Guids converted by
			// ValueToDS; Tag_lnk is not written because its columns already are.
			serInfo.SetValue("Application", this, this._fld__Application, this._org__Application, typeof(string));
			serInfo.SetValue("ContentID", this, GuidValueAttribute.ValueToDS(this._fld__ContentID), GuidValueAttribute.ValueToDS(this._org__ContentID), typeof(Guid));
			serInfo.SetValue("TagID", this, GuidValueAttribute.ValueToDS(this._fld__TagID), GuidValueAttribute.ValueToDS(this._org__TagID), typeof(Guid));
			serInfo.SetValue("Owner", this, this._fld__Owner, this._org__Owner, typeof(string));
		}

		#endregion

		#region IOdbClass Members

		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache) 
		{
			// Originals are set to the initial values before the helper runs, so a later undo
			// returns to the created values and not to nulls.
			this.nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
		}

		void IOdbClass.Undelete() 
		{
			OdbClassHelper.UndeleteClass(this, ref this.nn_state);
		}

		#endregion

		#region IOdbView Members


		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache) 
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
		}

 

		#endregion

		#region IOdbClass Members

		public virtual void Delete() 
		{
			// nn_DeleteObject is an empty hook that runs before the helper marks the object
			// deleted.
			this.nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref this.nn_state);
		}

		protected virtual void nn_DeleteObject() 
		{
		}

		void IOdbClass.BeginCommit() 
		{
			// The helper's checks run first, then the column length limits; an exception from
			// either stops the commit at this point.
			OdbClassHelper.VerifyClass(this);
			this.nn_verifyData();
		}

		protected virtual void nn_verifyData() 
		{
			// These limits match the 50-character StringValue lengths: a 51-character Owner throws
			// LengthException with the column name and 50, while null values pass.
			if (this.Application!=null && this.Application.Length > 50)
				throw new LengthException("Application",50);

			if (this.Owner!=null && this.Owner.Length > 50)
				throw new LengthException("Owner",50);

		}

		void IOdbClass.Join(Transaction tran) 
		{
			OdbClassHelper.JoinTransaction(this, tran, ref this.nn_transaction, ref this.nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo) 
		{
			// After the helper leaves the transaction, an undo restores the originals and drops
			// the link; otherwise the current values become the new originals. For example, an
			// Owner changed from "a" to "b" and rolled back reads "a" again.
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref this.nn_transaction, ref this.nn_state);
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
			this._fld__ContentID = this._org__ContentID;
			this._fld__TagID = this._org__TagID;
			this._fld__Owner = this._org__Owner;
			this._fld__Tag_lnk.Unresolve();
		}

		protected virtual void nn_committed() 
		{
			this._org__Application = this._fld__Application;
			this._org__ContentID = this._fld__ContentID;
			this._org__TagID = this._fld__TagID;
			this._org__Owner = this._fld__Owner;
		}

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
			// Index 0, the Tag link, is the only foreign key, and any other index gives null.
			// Unset link columns give a DBNull key, the same rule the Tag_lnk getter applies.
			switch (index)
			{
				case 0:
				{
					if ((this._fld__Application == null) || (this._fld__TagID == Guid.Empty))
					{
						return new FK__Tag_lnk(((IOdbView)(this)).Provider, DBNull.Value);
					}
					else
					{
						return new FK__Tag_lnk(((IOdbView)(this)).Provider, this._fld__Application, this._fld__TagID);
					}
				}
				default:
				{
					return null;
				}
			}
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType) 
		{
			// This overload selects the key by type instead of index; the Application and TagID
			// setters pass typeof(FK__Tag_lnk) to UpdateFK.
			if (keyType == typeof(FK__Tag_lnk)) 
			{
				if ((this._fld__Application == null) || (this._fld__TagID == Guid.Empty))
				{
					return new FK__Tag_lnk(((IOdbView)(this)).Provider, DBNull.Value);
				}
				else
				{
					return new FK__Tag_lnk(((IOdbView)(this)).Provider, this._fld__Application, this._fld__TagID);
				}
			}
			else 
			{
				return null;
			}
		}

		#endregion

		#region Nested class definition: PrimaryKey
		/// <summary>
		/// A three-part key in the order Application, ContentID, TagID; Keys returns this order and
		/// the ObKey constructor reads it back by position, so the two must stay aligned.
		/// </summary>
		public class PrimaryKey : ObKey
		{
    
			private string f__Application;

			private Guid f__ContentID;

			private Guid f__TagID;
    
			#region Implementation of ObKey
    
			public PrimaryKey(OdbDataProvider _provider, string p__Application, Guid p__ContentID, Guid p__TagID) : 
					base(_provider)
			{
				this.f__Application = p__Application;
				this.f__ContentID = p__ContentID;
				this.f__TagID = p__TagID;
			}
    
			public PrimaryKey(ObKey key) : 
					base(key)
			{
				object[] keys = key.Keys();
				this.f__Application = ((string)(keys[0]));
				this.f__ContentID = ((Guid)(keys[1]));
				this.f__TagID = ((Guid)(keys[2]));
			}
    
			/// <summary>
			/// The null-key constructor leaves all three parts at null and Guid.Empty.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : 
					base(_provider, _null)
			{
			}
    
			protected override bool KeysEqual(ObKey key)
			{
				// All three parts must match, and the cast requires key to be a PrimaryKey.
				return ((this.f__Application == ((PrimaryKey)(key)).f__Application) && 
						(this.f__ContentID == ((PrimaryKey)(key)).f__ContentID) && 
						(this.f__TagID == ((PrimaryKey)(key)).f__TagID));
			}
    
			protected override int KeysHash()
			{
				// AddHash is applied twice: first to combine Application with ContentID, then to
				// combine that result with TagID.
				return AddHash(AddHash(this.f__Application.GetHashCode(), this.f__ContentID.GetHashCode()), this.f__TagID.GetHashCode());
			}
    
			public override object[] Keys()
			{
				object[] retValue = new object[3];
				retValue[0] = this.f__Application;
				retValue[1] = this.f__ContentID;
				retValue[2] = this.f__TagID;
				return retValue;
			}
    
			#endregion
		}

		#endregion

		
		#region Nested class definition: FK__Tag_lnk
		/// <summary>
		/// A two-part key in the order Application, TagID, which is the order the Tag_lnk setter
		/// reads from a Tag's Keys.
		/// </summary>
		public class FK__Tag_lnk : ObKey
		{
    
			private string f__Application;

			private Guid f__TagID;
    
			#region Implementation of ObKey
    
			public FK__Tag_lnk(OdbDataProvider _provider, string p__Application, Guid p__TagID) : 
					base(_provider)
			{
				this.f__Application = p__Application;
				this.f__TagID = p__TagID;
			}
    
			public FK__Tag_lnk(ObKey key) : 
					base(key)
			{
				// Reads positions 0 and 1 of the given key, so the source key must list
				// Application and TagID in that order.
				object[] keys = key.Keys();
				this.f__Application = ((string)(keys[0]));
				this.f__TagID = ((Guid)(keys[1]));
			}
    
			public FK__Tag_lnk(OdbDataProvider _provider, DBNull _null) : 
					base(_provider, _null)
			{
			}
    
			protected override bool KeysEqual(ObKey key)
			{
				return ((this.f__Application == ((FK__Tag_lnk)(key)).f__Application) && 
						(this.f__TagID == ((FK__Tag_lnk)(key)).f__TagID));
			}
    
			protected override int KeysHash()
			{
				return AddHash(this.f__Application.GetHashCode(), this.f__TagID.GetHashCode());
			}
    
			public override object[] Keys()
			{
				object[] retValue = new object[2];
				retValue[0] = this.f__Application;
				retValue[1] = this.f__TagID;
				return retValue;
			}
    
			#endregion
		}

		#endregion

	}
	
	#endregion
	
}

#pragma warning restore 1591
