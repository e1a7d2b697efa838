/*
 * Maps one row of the sf_CmsTextContent table to an object that a persistence layer loads, tracks,
 * saves and rolls back. Each stored column has a current field and an original copy. Setters check
 * the assignment through OdbClassHelper and raise PropertyChanged. Loading fills both copies,
 * saving hands both to the serializer, committing copies current into original, and undo copies
 * original back into current. The three values Application, ID and Culture form the primary key
 * and also the link to the parent ContentVersion; if any of them is null, an empty Guid or 0, that
 * key becomes a DBNull key.
 */
namespace Telerik.Cms.Engine.Data {
    using System;
    using Nolics.ORMapper.Base;
    using System.Web;

	[DataSource()]
	[NObject(TableName="sf_CmsTextContent")]
	public class TextContent : Telerik.Cms.Engine.IContentType, IOdbClass, IOdbView, System.ComponentModel.INotifyPropertyChanged
	{
		#region NOLICSGEN: Implementor... DO NOT MODIFY
		/// <summary>
		/// Provider, cache, transaction and state are never assigned in this class directly; the
		/// helper sets them through ref parameters during create, attach, load and transaction
		/// calls, and the explicit interface properties just expose them.
		/// </summary>
		private Nolics.ORMapper.Base.OdbDataProvider nn_provider;
		private Nolics.ORMapper.Base.ObDataCache nn_cache;
		private Nolics.ORMapper.Base.Transaction nn_transaction;
		private Nolics.ORMapper.Base.OdbObjectStates nn_state;

		#endregion
		#region NOLICSGEN: DoubleProperties... DO NOT MODIFY
		/// <summary>
		/// Each _fld__ field holds the current value and its _org__ partner holds the value as last
		/// loaded or committed; save sends both, and nn_undo restores the first from the second.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		private System.Guid _fld__ID;
		private System.Guid _org__ID;
		private int _fld__Culture;
		private int _org__Culture;
		/// <summary>
		/// Parent has no original copy because it is a cached link derived from the three key
		/// fields, and it is unresolved whenever any of them changes.
		/// </summary>
		private LinkToValue<ContentVersion> _fld__Parent;
		private string _fld__ContentValue;
		private string _org__ContentValue;
		private System.Nullable<bool> _fld__ContainsRelativeLinks;
		private System.Nullable<bool> _org__ContainsRelativeLinks;
		#endregion
		#region NOLICSGEN: ConstructMethod... DO NOT MODIFY
		public TextContent()
		{
			OdbClassHelper.ContructClass(this);
		}

		#endregion
		#region NOLICSGEN: IOdbClass... DO NOT MODIFY
		OdbDataProvider IOdbView.Provider
		{
			get{return nn_provider;}
		}

		ObDataCache IOdbView.Cache
		{
			get{return nn_cache;}
		}

		OdbObjectStates IOdbClass.CurrentState
		{
			get{return nn_state;}
		}

		Transaction IOdbClass.CurrentTransaction
		{
			get{return nn_transaction;}
		}


		#endregion
		#region NOLICSGEN: ClassProperties... DO NOT MODIFY THIS AREA
		/// <summary>
		/// Setting Content stores the text and recomputes ContainsRelativeLinks with LinkParser;
		/// assigning ContentValue directly leaves that flag as it was.
		/// </summary>
		public string Content
        {
            get { return ContentValue; }
            set
            {
                this.ContentValue = value;

                this.ContainsRelativeLinks = Cms.Web.LinkParser.ContainsDynamicLinks(value);
            }
        }

        object IContentType.Content
        {
            get { return this.Content; }
            // A value that is not a string throws InvalidCastException here; null passes through
            // as a null string.
            set { this.Content = (string)value; }
        }

		[NControlProperty(NControlPropertyTypes.PrimaryKeyPart)]
		[	StringValue(Length=50)]
		public virtual string Application
		{
			get
			{
				return _fld__Application;
			}

			set
			{
				// The check runs before the field changes, so if it throws, the field, the cached
				// Parent link and the foreign key all stay as they were.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
				// The field is already updated at this point, so the refreshed FK__Parent key is
				// built from the new value, and the next Parent read resolves again.
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		[GuidValue()]
		[NControlProperty(NControlPropertyTypes.PrimaryKeyPart, Ordinal=1)]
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
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		[IntegerValue()]
		[NControlProperty(NControlPropertyTypes.PrimaryKeyPart, Ordinal=2)]
		public virtual int Culture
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
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		[LinkTo(LinkFields="Application,ID,Culture", Constraint=ConstraintModes.NoConstraint, Indexed=false)]
		public virtual ContentVersion Parent
		{
			get
			{
				// A missing key part means no parent; for example, a valid Application and ID with
				// Culture 0 still returns null.
				if (_fld__Application == null
				    || _fld__ID == System.Guid.Empty
				    || _fld__Culture == default(int))
				{
					_fld__Parent.ResolveNull();
				}
				else
				{
					// The parent is looked up by a ContentVersion key built from these same three
					// values and this object's provider.
					_fld__Parent.Resolve(new ContentVersion.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ID, _fld__Culture), this);
				}
                
				return _fld__Parent.Value;
			}

			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
				// Null clears all three key parts through their setters, so one assignment raises
				// three PropertyChanged events and three foreign key updates.
				if (value == null)
				{
					Application = null;
					ID = System.Guid.Empty;
					Culture = default(int);
				}
				else
				{
					// The parent's key values are read by position as Application, ID, Culture, so
					// the casts depend on ContentVersion's key having that order and those types.
					object[] nn_ks = ((IOdbClass)value).GetPrimaryKey().Keys();
					Application = (string)(nn_ks[0]);
					ID = (System.Guid)(nn_ks[1]);
					Culture = (int)(nn_ks[2]);
				}
			}
		}
		[StringValue(FieldName="Content")]
		public virtual string ContentValue
		{
			get
			{
				return _fld__ContentValue;
			}

			set
			{
				// Non-key columns use CheckAssign and do not touch the Parent link or the foreign
				// key.
				OdbClassHelper.CheckAssign(this, "ContentValue", _fld__ContentValue, value);
				_fld__ContentValue = value;
				FirePropertyChanged("ContentValue");
			}
		}
		/// <summary>
		/// Null here means the flag has not been set; the Content setter always stores a value.
		/// </summary>
		[BooleanValue(Nullable=true)]
		public virtual System.Nullable<bool> ContainsRelativeLinks
		{
			get
			{
				return _fld__ContainsRelativeLinks;
			}

			set
			{
				OdbClassHelper.CheckAssign(this, "ContainsRelativeLinks", _fld__ContainsRelativeLinks, value);
				_fld__ContainsRelativeLinks = value;
				FirePropertyChanged("ContainsRelativeLinks");
			}
		}

		#endregion
		#region NOLICSGEN: INotifyPropertyChanged... DO NOT MODIFY THIS AREA
		/// <summary>
		/// Handlers are kept in this private delegate; the add and remove accessors are
		/// Synchronized, so they lock the instance while changing it.
		/// </summary>
		private event System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				propertyChangedHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				propertyChangedHandler -= value;
			}
		}
		public virtual void FirePropertyChanged(string propertyName)
		{
			// The current delegate is passed as is and may be null when nobody has subscribed.
			OdbClassHelper.PropertyChanged(propertyChangedHandler, this, propertyName);
		}

		#endregion
		#region NOLICSGEN: IOdbClass... DO NOT MODIFY
		ObKey IOdbClass.GetPrimaryKey()
		{
			// Uses the same missing-part test as Parent, so an incomplete key yields a DBNull key
			// instead of a partial one.
			if (_fld__Application == null
			    || _fld__ID == System.Guid.Empty
			    || _fld__Culture == default(int))
			{
				return new PrimaryKey(nn_provider, DBNull.Value);
			}

			return new PrimaryKey(nn_provider, _fld__Application, _fld__ID, _fld__Culture);
		}
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// Fields are filled between BeginLoadClass and EndLoadClass; the end call sets state,
			// transaction, provider and cache, and its return value is the object the caller
			// receives.
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
				// The false read goes into the current field and the true read into the original;
				// the stored column named Content feeds ContentValue.
				_fld__Application = (string)serInfo.GetValue("Application", false);
				_org__Application = (string)serInfo.GetValue("Application", true);
				_fld__ID = GuidValueAttribute.ValueFromDS((object)serInfo.GetValue("ID", false));
				_org__ID = GuidValueAttribute.ValueFromDS((object)serInfo.GetValue("ID", true));
				_fld__Culture = IntegerValueAttribute.ValueFromDS((object)serInfo.GetValue("Culture", false));
				_org__Culture = IntegerValueAttribute.ValueFromDS((object)serInfo.GetValue("Culture", true));
				_fld__Parent.Unresolve();
				_fld__ContentValue = (string)serInfo.GetValue("Content", false);
				_org__ContentValue = (string)serInfo.GetValue("Content", true);
				_fld__ContainsRelativeLinks = BooleanValueAttribute.NullableValueFromDS((object)serInfo.GetValue("ContainsRelativeLinks", false));
				_org__ContainsRelativeLinks = BooleanValueAttribute.NullableValueFromDS((object)serInfo.GetValue("ContainsRelativeLinks", true));
		}
		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
				// Reading Parent when the helper reports a group load resolves the link now, so it
				// is already cached when first used.
				if (LinkToAttribute.LoadedInGroup(loader, null))
				{
					LinkToAttribute.PreloadLink(this.Parent);
				}
		}
		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
				// Every column gets its current and original value; ID, Culture and
				// ContainsRelativeLinks pass through their attribute converters first.
				serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
				serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_org__ID), typeof(System.Guid));
				serInfo.SetValue("Culture", this, IntegerValueAttribute.ValueToDS(_fld__Culture), IntegerValueAttribute.ValueToDS(_org__Culture), typeof(int));
				serInfo.SetValue("Content", this, _fld__ContentValue, _org__ContentValue, typeof(string));
				serInfo.SetValue("ContainsRelativeLinks", this, BooleanValueAttribute.SaveAsBool(this._fld__ContainsRelativeLinks), BooleanValueAttribute.SaveAsBool(this._org__ContainsRelativeLinks), typeof(bool));
		}

		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// Current values become the originals before the object is registered, so a later undo
			// returns to the values it had at creation.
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
		public virtual void Delete()
		{
			// The override hook runs before the helper marks the object deleted.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
		}

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			// The length check matches the StringValue(Length=50) limit on Application; a longer
			// value throws LengthException before the commit goes on.
			nn_verifyData();
		}

		protected virtual void nn_verifyData()
		{
			if (this.Application != null && this.Application.Length > 50)
				{
					throw new LengthException("Application", 50);
				}
				string tmp__ContentValue = this.ContentValue;
		}
		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			// The helper detaches first; then undo restores originals on rollback, or the current
			// values become originals on commit.
			if (undo)
			{
				nn_undo();
			}
			else
			{
				nn_committed();
			}
		}

		protected virtual void nn_undo()
		{
			this._fld__Application = this._org__Application;
				this._fld__ID = this._org__ID;
				this._fld__Culture = this._org__Culture;
				// The key parts may have just changed back, so the cached parent must be looked up
				// again.
				this._fld__Parent.Unresolve();
				this._fld__ContentValue = this._org__ContentValue;
				this._fld__ContainsRelativeLinks = this._org__ContainsRelativeLinks;
		}

		protected virtual void nn_committed()
		{
			this._org__Application = this._fld__Application;
				this._org__ID = this._fld__ID;
				this._org__Culture = this._fld__Culture;
				this._org__ContentValue = this._fld__ContentValue;
				this._org__ContainsRelativeLinks = this._fld__ContainsRelativeLinks;
		}
		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}
		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}

		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// Only index 0, the parent link, is known; any other index returns null.
			switch(index)
			{
			case 0:
				if (_fld__Application == null
				    || _fld__ID == System.Guid.Empty
				    || _fld__Culture == default(int))
				{
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				}

				return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ID, _fld__Culture);
			}
			return null;
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			// The type must be exactly FK__Parent; any other type returns null.
			if (keyType == typeof(FK__Parent))
			{
				if (_fld__Application == null
				    || _fld__ID == System.Guid.Empty
				    || _fld__Culture == default(int))
				{
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				}

				return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ID, _fld__Culture);
			}
			return null;
		}


		#endregion
		#region NOLICSGEN: KeyclassPrimaryKey... DO NOT MODIFY
		/// <summary>
		/// Key holding Application, ID and Culture; the DBNull constructor builds the empty key
		/// used when a part is missing.
		/// </summary>
		public class PrimaryKey: ObKey
		{
			private string f__Application;
			private System.Guid f__ID;
			private int f__Culture;
			public PrimaryKey(Nolics.ORMapper.Base.OdbDataProvider _provider, string p__Application, System.Guid p__ID, int p__Culture): base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID;
				f__Culture = p__Culture;
			}
			public PrimaryKey(ObKey key): base(key)
			{
				// Copies the values by position from another key, so that key must list
				// Application, ID, Culture in this order.
				object[] nn_ks = key.Keys();
				f__Application = (string)(nn_ks[0]);
				f__ID = (System.Guid)(nn_ks[1]);
				f__Culture = (int)(nn_ks[2]);
			}
			public PrimaryKey(OdbDataProvider _provider, System.DBNull _null): base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				// Comparison casts the other key to PrimaryKey, and string comparison is by value.
				return f__Application == ((PrimaryKey)key).f__Application
				       && f__ID == ((PrimaryKey)key).f__ID
				       && f__Culture == ((PrimaryKey)key).f__Culture;
			}
			protected override int KeysHash()
			{
				// Combines the three hashes in the order Application, ID, Culture.
				return AddHash(AddHash(f__Application.GetHashCode(), f__ID.GetHashCode()), f__Culture.GetHashCode());
			}

			public override object[] Keys()
			{
				return new object[]{f__Application, f__ID, f__Culture};
			}
		}

		#endregion
		#region NOLICSGEN: KeyclassFK__Parent... DO NOT MODIFY
		/// <summary>
		/// Same layout as PrimaryKey, but a separate type, so UpdateFK and GetForeignKey(Type) can
		/// tell the parent link's key apart from this object's own key.
		/// </summary>
		public class FK__Parent: ObKey
		{
			private string f__Application;
			private System.Guid f__ID;
			private int f__Culture;
			public FK__Parent(Nolics.ORMapper.Base.OdbDataProvider _provider, string p__Application, System.Guid p__ID, int p__Culture): base(_provider)
			{
				f__Application = p__Application;
				f__ID = p__ID;
				f__Culture = p__Culture;
			}
			public FK__Parent(ObKey key): base(key)
			{
				object[] nn_ks = key.Keys();
				f__Application = (string)(nn_ks[0]);
				f__ID = (System.Guid)(nn_ks[1]);
				f__Culture = (int)(nn_ks[2]);
			}
			public FK__Parent(OdbDataProvider _provider, System.DBNull _null): base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				return f__Application == ((FK__Parent)key).f__Application
				       && f__ID == ((FK__Parent)key).f__ID
				       && f__Culture == ((FK__Parent)key).f__Culture;
			}
			protected override int KeysHash()
			{
				return AddHash(AddHash(f__Application.GetHashCode(), f__ID.GetHashCode()), f__Culture.GetHashCode());
			}

			public override object[] Keys()
			{
				return new object[]{f__Application, f__ID, f__Culture};
			}
		}

		#endregion
	}
}
