using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

using Nolics.ORMapper.Base;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>	
	/// Implements Nolics ORMapper properties and methods for table <c>sf_ChunkInfo</c>.
	/// </summary>
	public partial class ChunkInfo : IOdbClass, IOdbView, INotifyPropertyChanged
	{
		/// <summary>
		/// Constructs new instance of the <see cref="ChunkInfo" />.
		/// </summary>
		public ChunkInfo()
		{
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

		OdbDataProvider nn_provider;
		ObDataCache nn_cache;
		Transaction nn_transaction;
		OdbObjectStates nn_state;

		#region PROPERTY Application
		/// <summary>
		/// Gets or sets the value of the <c>Application</c> property.
		/// </summary>
		[StringValue(Length=50), NControlProperty(NControlPropertyTypes.PrimaryKey)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set 
			{ 
				// Application, ContentID and Culture make up the composite primary key. Each
				// setter also clears the resolved Parent and recomputes the foreign key, because
				// the link shares these same three columns.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");

				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		private string _fld__Application;
		private string _org__Application;
		#endregion

		#region PROPERTY ContentID
		/// <summary>
		/// Gets or sets the value of the <c>ContentID</c> property.
		/// </summary>
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1), GuidValue]
		public virtual Guid ContentID
		{
			get { return _fld__ContentID; }
			set 
			{ 
				OdbClassHelper.CheckCPAssign(this, "ContentID", _fld__ContentID, value);
				_fld__ContentID = value;
				FirePropertyChanged("ContentID");

				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		private Guid _fld__ContentID;
		private Guid _org__ContentID;
		#endregion

		#region PROPERTY Culture
		/// <summary>
		/// Gets or sets the value of the <c>Culture</c> property.
		/// </summary>
		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 2), IntegerValue]
		public virtual int Culture
		{
			get { return _fld__Culture; }
			set 
			{ 
				OdbClassHelper.CheckCPAssign(this, "Culture", _fld__Culture, value);
				_fld__Culture = value;
				FirePropertyChanged("Culture");

				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		private int _fld__Culture;
		private int _org__Culture;
		#endregion

		#region PROPERTY Parent
		/// <summary>
		/// Gets or sets the value of the <c>Parent</c> link.
		/// </summary>
		[LinkTo(LinkFields = "Application,ContentID,Culture", Constraint = ConstraintModes.Cascade, Indexed = false)]
		public virtual ContentVersion Parent
		{
			get
			{
				// A null Application, an empty ContentID or a Culture of 0 is treated as having no
				// parent. This means Culture 0 can never link to a parent.
				if (_fld__Application == null || _fld__ContentID == Guid.Empty || _fld__Culture == 0)
				{
					_fld__Parent.ResolveNull();
				}
				else
				{
					// The link is resolved from the three key fields on every read, so changing
					// any of them changes the parent that is returned.
					_fld__Parent.Resolve(new ContentVersion.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ContentID, _fld__Culture), this);
				}

				return _fld__Parent.Value; 
			}
			set
			{ 
				// Setting Parent writes the three key columns one at a time. Each write clears the
				// link again and updates the foreign key.
				OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
				
				if (value == null)
				{
					// A null parent resets all three key fields to their "no value" markers, which
					// also makes the primary key null.
					Application = null;
					ContentID = Guid.Empty;
					Culture = 0;
				}
				else
				{
					// The parent key is expected to be ordered as Application, ContentID, Culture.
					// A different key shape throws an invalid cast.
					object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
					Application = (string)keys[0];
					ContentID = (Guid)keys[1];
					Culture = (int)keys[2];
				}
			}
		}
		private LinkToValue<global::Telerik.Cms.Engine.Data.ContentVersion> _fld__Parent;
		#endregion

		#region PROPERTY NumberOfChunks
		/// <summary>
		/// Gets or sets the value of the <c>NumberOfChunks</c> property.
		/// </summary>
		[IntegerValue]
		public virtual int NumberOfChunks
		{
			get { return _fld__NumberOfChunks; }
			set 
			{ 
				OdbClassHelper.CheckAssign(this, "NumberOfChunks", _fld__NumberOfChunks, value);
				_fld__NumberOfChunks = value;
				FirePropertyChanged("NumberOfChunks");
			}
		}
		private int _fld__NumberOfChunks;
		private int _org__NumberOfChunks;
		#endregion

		#region PROPERTY ChunkSize
		/// <summary>
		/// Gets or sets the value of the <c>ChunkSize</c> property.
		/// </summary>
		[LongValue]
		public virtual long ChunkSize
		{
			get { return _fld__ChunkSize; }
			set 
			{ 
				OdbClassHelper.CheckAssign(this, "ChunkSize", _fld__ChunkSize, value);
				_fld__ChunkSize = value;
				FirePropertyChanged("ChunkSize");
			}
		}
		private long _fld__ChunkSize;
		private long _org__ChunkSize;
		#endregion

		#region PROPERTY TotalSize
		/// <summary>
		/// Gets or sets the value of the <c>TotalSize</c> property.
		/// </summary>
		[LongValue]
		public virtual long TotalSize
		{
			get { return _fld__TotalSize; }
			set 
			{ 
				OdbClassHelper.CheckAssign(this, "TotalSize", _fld__TotalSize, value);
				_fld__TotalSize = value;
				FirePropertyChanged("TotalSize");
			}
		}
		private long _fld__TotalSize;
		private long _org__TotalSize;
		#endregion

		#region IEvent INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Invokes <c>PropertyChanged</c> event.
		/// </summary>
		/// <param name="propertyName">Name of the changed property.</param>
		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
		}

		#endregion

		#region IPrimaryKey Members

		/// <summary>
		/// Returns primary key of this class.
		/// </summary>
		ObKey IOdbClass.GetPrimaryKey ()
		{
			// The same three null markers used for Parent turn the whole primary key into DBNull.
			if (_fld__Application == null || _fld__ContentID == Guid.Empty || _fld__Culture == 0)
			{
				return new PrimaryKey(nn_provider, DBNull.Value);
			}
			else
			{
				return (new PrimaryKey(nn_provider, _fld__Application, _fld__ContentID, _fld__Culture));
			}
		}
		
		#endregion
		#region IOdbView Members

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			// EndLoadClass receives the state, transaction, provider and cache fields by
			// reference, so it can set them after loading.
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Override this methode to insert custom loading of database fields into your properties.
		/// </summary>
		/// <param name="serInfo">Serialization loader.</param>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// Application( VarChar(50) )
			_fld__Application = (string)serInfo.GetValue("Application", false);
			// Each column is read twice. The current value goes into _fld__, and the original
			// value goes into _org__, which nn_undo falls back to.
			_org__Application = (string)serInfo.GetValue("Application", true);

			// ContentID( UniqueIdentifier )
			_fld__ContentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ContentID", false));
			_org__ContentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ContentID", true));

			// Culture( Int )
			_fld__Culture = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Culture", false));
			_org__Culture = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Culture", true));

			// Parent( LinkTo )
			_fld__Parent.Unresolve();

			// NumberOfChunks( Int )
			_fld__NumberOfChunks = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("NumberOfChunks", false));
			_org__NumberOfChunks = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("NumberOfChunks", true));

			// ChunkSize( BigInt )
			_fld__ChunkSize = LongValueAttribute.ValueFromDS(serInfo.GetValue("ChunkSize", false));
			_org__ChunkSize = LongValueAttribute.ValueFromDS(serInfo.GetValue("ChunkSize", true));

			// TotalSize( BigInt )
			_fld__TotalSize = LongValueAttribute.ValueFromDS(serInfo.GetValue("TotalSize", false));
			_org__TotalSize = LongValueAttribute.ValueFromDS(serInfo.GetValue("TotalSize", true));

		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		/// <summary>
		/// Override this methode to add custom loading in a transaction.
		/// </summary>
		/// <param name="loader">Data loader.</param>
		/// <remarks>
		/// This methode is called after all loading has been done. It has been designed
		/// to load linked objects so they are loaded in a transaction.
		/// 
		/// Do not call base methode while overriding this methode.
		/// </remarks>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// The parent is preloaded only when this object is loaded as part of a group, so that
			// it is fetched inside the same load.
			if (LinkToAttribute.LoadedInGroup(loader, null))
				LinkToAttribute.PreloadLink(Parent);
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}
        
		/// <summary>
		/// Override this methode to insert custom save of database fields used in your properties.
		/// </summary>
		/// <param name="serInfo">Serialization save.</param>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Application( VarChar(50) )
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));

			// ContentID( UniqueIdentifier )
			serInfo.SetValue("ContentID", this, GuidValueAttribute.ValueToDS(_fld__ContentID), GuidValueAttribute.ValueToDS(_org__ContentID), typeof(Guid));

			// Culture( Int )
			serInfo.SetValue("Culture", this, IntegerValueAttribute.ValueToDS(_fld__Culture), IntegerValueAttribute.ValueToDS(_org__Culture), typeof(int));

			// NumberOfChunks( Int )
			serInfo.SetValue("NumberOfChunks", this, IntegerValueAttribute.ValueToDS(_fld__NumberOfChunks), IntegerValueAttribute.ValueToDS(_org__NumberOfChunks), typeof(int));

			// ChunkSize( BigInt )
			serInfo.SetValue("ChunkSize", this, LongValueAttribute.ValueToDS(_fld__ChunkSize), LongValueAttribute.ValueToDS(_org__ChunkSize), typeof(long));

			// TotalSize( BigInt )
			serInfo.SetValue("TotalSize", this, LongValueAttribute.ValueToDS(_fld__TotalSize), LongValueAttribute.ValueToDS(_org__TotalSize), typeof(long));

		}

		/// <summary>
		/// Creates new <c>ChunkInfo</c> object in database.
		/// </summary>
		/// <param name="tran">Initial transaction.</param>
		/// <param name="provider">Database provider.</param>
		/// <param name="cache">Data cache.</param>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// The current values are snapshotted as originals before creation, so that an undo
			// after creation returns to them.
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}
		#endregion
		#region Object attaching, loading and deleting
		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Deletes current object from database.
		/// </summary>
		/// <remarks>
		/// This operation is final. There is no undo for delete. Once deleted,
		/// instance can not be saved again to database.
		/// </remarks>
		public virtual void Delete ()
		{
			// nn_DeleteObject is called before the state changes, so that overrides can still
			// reach the object's data.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		/// <summary>
		/// Override this methode to insert additional database operations before current object is deleted.
		/// </summary>
		protected virtual void nn_DeleteObject()
		{
		}

		#endregion

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			// Application is limited to 50 characters, matching its VarChar(50) column. A longer
			// value throws LengthException when the commit begins.
			nn_verifyData();
		}

		/// <summary>
		/// Override this methode to implement custom method
		/// of checking data validity before save.
		/// </summary>
		/// <remarks>
		/// Override this methode to implment fault-tolerant
		/// data transfer from application to database.
		/// </remarks>
		protected virtual void nn_verifyData()
		{
			// Check state of 'Application'
			if (Application != null && Application.Length > 50) { throw new LengthException("Application", 50); }
		}

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			
			// After leaving a transaction, an undo restores the values from the original snapshot,
			// while a commit makes the current values the new originals.
			if (undo)
				nn_undo();
			else
				nn_committed();
		}

		/// <summary>
		/// Resets properties to their previous values.
		/// </summary>
		/// <remarks>
		/// Override this methode to insert reset of any derived data members.
		/// </remarks>
		protected virtual void nn_undo()
		{
			_fld__Application = _org__Application;
			_fld__ContentID = _org__ContentID;
			_fld__Culture = _org__Culture;
			// After an undo, the cached Parent is cleared so that the next read resolves it from
			// the restored key fields.
			_fld__Parent.Unresolve();
			_fld__NumberOfChunks = _org__NumberOfChunks;
			_fld__ChunkSize = _org__ChunkSize;
			_fld__TotalSize = _org__TotalSize;
		}

		/// <summary>
		/// Method is called after all changes are successfully commited.
		/// </summary>
		/// <remarks>
		/// Override this methode to insert orderly savs of your members changes
		/// after object has been saved to database.
		/// </remarks>
		protected virtual void nn_committed()
		{
			_org__Application = _fld__Application;
			_org__ContentID = _fld__ContentID;
			_org__Culture = _fld__Culture;
			_org__NumberOfChunks = _fld__NumberOfChunks;
			_org__ChunkSize = _fld__ChunkSize;
			_org__TotalSize = _fld__TotalSize;
		}

		#region IOdbClass Members

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// This methode is used to implement logic for accessing
		/// a foreign key by index.
		/// </summary>
		/// <param name="index">Index of the key.</param>
		/// 
		/// <returns>Foreign key.</returns>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// Index 0 is the only foreign key, FK__Parent. Any other index returns null.
			switch (index)
			{
				case 0:
					if (_fld__Application == null || _fld__ContentID == Guid.Empty || _fld__Culture == 0)
					{
						return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
					}
					else
					{
						return (new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ContentID, _fld__Culture));
					}
				default: break;
			}
			return null;
		}

		/// <summary>
		/// This methode is used to implement logic for accessing
		/// a foreign key by type.
		/// </summary>
		/// <param name="keyType">Foreign key type.</param>
		/// <returns>Foreign key.</returns>
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(FK__Parent))
			{
				if (_fld__Application == null || _fld__ContentID == Guid.Empty || _fld__Culture == 0)
				{
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				}
				else
				{
					return (new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ContentID, _fld__Culture));
				}
			}
			return null;
		}

		#endregion

		#region IO Key Definitions
		/// <summary>
		/// Primary key definition for class <see cref="ChunkInfo" />.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			string f__Application;
			Guid f__ContentID;
			int f__Culture;

			/// <summary>
			/// Creates instance of <see cref="PrimaryKey" />.
			/// </summary>
			/// 
			/// <param name="_provider">Database provider.</param>
			/// <param name="p__Application">The value.</param>
			/// <param name="p__ContentID">The value.</param>
			/// <param name="p__Culture">The value.</param>
			public PrimaryKey (OdbDataProvider _provider, string p__Application, Guid p__ContentID, int p__Culture) :
				base(_provider)
			{
				f__Application = p__Application;
				f__ContentID = p__ContentID;
				f__Culture = p__Culture;
			}

			/// <summary>
			/// Creates instance of <see cref="PrimaryKey" />.
			/// </summary>
			/// 
			/// <param name="key">Source key.</param>
			public PrimaryKey (ObKey key) : base(key)
			{
				object[] _ks = key.Keys();
				f__Application = (string)_ks[0];
				f__ContentID = (Guid)_ks[1];
				f__Culture = (int)_ks[2];
			}
			
			/// <summary>
			/// Creates instance of <see cref="PrimaryKey" />.
			/// </summary>
			/// 
			/// <param name="_provider">Database provider.</param>
			/// <param name="_null">Direct DBNull value.</param>
			public PrimaryKey (OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}
			
			protected override bool KeysEqual(ObKey key)
			{
				// The casts assume that the other key is of the same class. KeysHash calls
				// GetHashCode on Application, so hashing a key with a null Application throws.
				return (
					(f__Application == ((PrimaryKey)key).f__Application) &&
					(f__ContentID == ((PrimaryKey)key).f__ContentID) &&
					(f__Culture == ((PrimaryKey)key).f__Culture)
				);
			}

			protected override int KeysHash()
			{
				return ObKey.AddHash(ObKey.AddHash(f__Application.GetHashCode(), f__ContentID.GetHashCode()), f__Culture.GetHashCode());
			}
			
			public override object[] Keys ()
			{
				return new object[] { f__Application, f__ContentID, f__Culture };
			}
		}
		
		/// <summary>
		/// <c>FK__Parent</c> key definition for class <see cref="ChunkInfo" />.
		/// </summary>
		public class FK__Parent : ObKey
		{
			string f__Application;
			Guid f__ContentID;
			int f__Culture;

			/// <summary>
			/// Creates instance of <see cref="FK__Parent" />.
			/// </summary>
			/// 
			/// <param name="_provider">Database provider.</param>
			/// <param name="p__Application">The value.</param>
			/// <param name="p__ContentID">The value.</param>
			/// <param name="p__Culture">The value.</param>
			public FK__Parent (OdbDataProvider _provider, string p__Application, Guid p__ContentID, int p__Culture) :
				base(_provider)
			{
				f__Application = p__Application;
				f__ContentID = p__ContentID;
				f__Culture = p__Culture;
			}

			/// <summary>
			/// Creates instance of <see cref="FK__Parent" />.
			/// </summary>
			/// 
			/// <param name="key">Source key.</param>
			public FK__Parent (ObKey key) : base(key)
			{
				object[] _ks = key.Keys();
				f__Application = (string)_ks[0];
				f__ContentID = (Guid)_ks[1];
				f__Culture = (int)_ks[2];
			}
			
			/// <summary>
			/// Creates instance of <see cref="FK__Parent" />.
			/// </summary>
			/// 
			/// <param name="_provider">Database provider.</param>
			/// <param name="_null">Direct DBNull value.</param>
			public FK__Parent (OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}
			
			protected override bool KeysEqual(ObKey key)
			{
				// The comparison has the same shape as PrimaryKey, because the link uses the same
				// three columns in the same order.
				return (
					(f__Application == ((FK__Parent)key).f__Application) &&
					(f__ContentID == ((FK__Parent)key).f__ContentID) &&
					(f__Culture == ((FK__Parent)key).f__Culture)
				);
			}

			protected override int KeysHash()
			{
				return ObKey.AddHash(ObKey.AddHash(f__Application.GetHashCode(), f__ContentID.GetHashCode()), f__Culture.GetHashCode());
			}
			
			public override object[] Keys ()
			{
				return new object[] { f__Application, f__ContentID, f__Culture };
			}
		}

		#endregion

	}
}
