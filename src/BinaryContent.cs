/*
 * Maps rows of the sf_CmsBinaryContent table to objects that hold a byte array and a three-part
 * key (Application, ID, Culture); the same key also links to a parent ContentVersion. Each
 * persisted field has a current value (_fld__) and a baseline (_org__). Loading fills both from
 * the serialization info, and saving hands both back. Create and commit copy current values into
 * the baseline, while undo copies the baseline back. Changing a key field drops the cached Parent
 * and refreshes the FK__Parent key, so the link is looked up again on the next read. The file also
 * declares CategoriesQuery, an empty Query over Category.
 */
using System;
using System.Data;
using System.ComponentModel;
using Nolics.ORMapper.Base;

namespace Telerik.Cms.Engine.Data
{
	[NObjectAttribute(TableName="sf_CmsBinaryContent")]
	[DataSourceAttribute]
	public class BinaryContent: IContentType, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		/// <summary>
		/// Untyped view of ContentValue. The setter casts, so assigning null or a byte array works,
		/// but any other type throws InvalidCastException.
		/// </summary>
		public object Content{
			get{
				return ContentValue;
			}
			set{
				ContentValue = (byte[])value;
			}
		}
		public BinaryContent()
		{
			OdbClassHelper.ContructClass(this);
		}
		
		#region Private members and methods

		
		/// <summary>
		/// Provider, cache, transaction and state are exposed only through the explicit interface
		/// members. OdbClassHelper writes them through ref parameters in Create, Attach, the load
		/// path, Join and Leave.
		/// </summary>
		private OdbDataProvider nn_provider;
		OdbDataProvider IOdbView.Provider
		{
			get
			{
				return nn_provider;
			}
		}
		private ObDataCache nn_cache;
		ObDataCache IOdbView.Cache
		{
			get
			{
				return nn_cache;
			}
		}
		OdbObjectStates IOdbClass.CurrentState
		{
			get
			{
				return nn_state;
			}
		}
		Transaction IOdbClass.CurrentTransaction
		{
			get
			{
				return nn_transaction;
			}
		}
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;
		
		#endregion
		
		#region Attribute: Application
		
		/// <summary>
		/// The _fld__ field is the live value. The _org__ field is the value as last loaded,
		/// created or committed, which is what undo restores and what save passes alongside the
		/// live value.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		
		/// <summary>
		/// Attribute Application
		/// </summary>
		[StringValueAttribute(Length=50)]
		[NControlPropertyAttribute(NControlPropertyTypes.AutoControl)]
		public virtual string Application
		{
			get
			{
				return _fld__Application;
			}
			set
			{
				// The check runs before the field changes, so if it throws, the old value is kept.
				// After the assignment, the change is announced, the cached Parent is dropped and
				// FK__Parent is refreshed. ID and Culture follow the same order.
				OdbClassHelper.CheckCPAssign(this,"Application",_fld__Application,value);
				_fld__Application = value;
				FirePropertyChanged("Application");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this,typeof(FK__Parent));
			}
		}
		#endregion
		#region Attribute: ID
		
		private Guid _fld__ID;
		private Guid _org__ID;
		
		/// <summary>
		/// Attribute ID
		/// </summary>
		[GuidValueAttribute]
		[NControlPropertyAttribute(NControlPropertyTypes.AutoControl,Ordinal=1)]
		public virtual Guid ID
		{
			get
			{
				return _fld__ID;
			}
			set
			{
				OdbClassHelper.CheckCPAssign(this,"ID",_fld__ID,value);
				_fld__ID = value;
				FirePropertyChanged("ID");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this,typeof(FK__Parent));
			}
		}
		#endregion
		#region Attribute: Culture
		
		private int _fld__Culture;
		private int _org__Culture;
		
		/// <summary>
		/// Attribute Culture
		/// </summary>
		[IntegerValueAttribute]
		[NControlPropertyAttribute(NControlPropertyTypes.AutoControl,Ordinal=2)]
		public virtual int Culture
		{
			get
			{
				return _fld__Culture;
			}
			set
			{
				OdbClassHelper.CheckCPAssign(this,"Culture",_fld__Culture,value);
				_fld__Culture = value;
				FirePropertyChanged("Culture");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this,typeof(FK__Parent));
			}
		}
		#endregion
		
		#region LinkTo: Parent
		
		/// <summary>
		/// Caches the resolved ContentVersion. Unresolve throws the cached value away so that the
		/// Parent getter resolves it again from the current key fields.
		/// </summary>
		private LinkToValue<ContentVersion> _fld__Parent;
		
		/// <summary>
		/// LinkTo Parent
		/// </summary>
		[LinkToAttribute(LinkFields="Application,ID,Culture",Constraint=ConstraintModes.Cascade,Indexed=false)]
		public virtual ContentVersion Parent
		{
			get
			{
				// If any key part is missing (null Application, Guid.Empty or Culture 0), Parent
				// resolves to null without a lookup. For example, a valid ID with Culture 0 still
				// gives null.
				if (_fld__Application == null || _fld__ID == Guid.Empty || _fld__Culture == 0)
					_fld__Parent.ResolveNull();
				else
					_fld__Parent.Resolve(new ContentVersion.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ID, _fld__Culture),this);
				return _fld__Parent.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this,"Parent",_fld__Parent,value);
				// Each key field is set through its own setter, so clearing or copying a parent
				// fires PropertyChanged and refreshes FK__Parent once per field, three times in
				// all.
				if (value == null)
				{
Application = null; ID = new Guid(); Culture = 0;
				}
				else
				{
// The parent's primary key must list Application, ID and Culture in that order and with those
// types, or the casts throw.
object[] keyFields = ((IOdbClass)value).GetPrimaryKey().Keys();
Application =(string)keyFields[0]; ID =(Guid)keyFields[1]; Culture =(int)keyFields[2];
				}
			}
		}
		#endregion
		
		#region Attribute: ContentValue
		
		private byte[] _fld__ContentValue;
		private byte[] _org__ContentValue;
		
		/// <summary>
		/// Attribute ContentValue
		/// </summary>
		[BinaryValueAttribute()]
		public virtual byte[] ContentValue
		{
			get
			{
				return _fld__ContentValue;
			}
			set
			{
				// ContentValue is not part of the key, so it uses the plain assignment check and
				// leaves the Parent link alone.
				OdbClassHelper.CheckAssign(this,"ContentValue",_fld__ContentValue,value);
				_fld__ContentValue = value;
				FirePropertyChanged("ContentValue");
			}
		}
		#endregion
		
		#region PropertyChanged event stuff
		
		/// <summary> 
		/// Occurs when a public property in one of the ObjectModel classes is changed
		/// using one of the Fast Reflection -enabled property setter methods.
		/// </summary>
		/// <remarks> 
		/// The event is fired only when a property is actually changed to a new value.
		/// This event is useful for more advanced UI and bindings purposes.
		/// </remarks>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// This method may be called to manually fire the PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">PropertyName to be added as a PropertyChangedEventArgs to the event data</param>
		public virtual void FirePropertyChanged(string propertyName)
		{
OdbClassHelper.PropertyChanged(PropertyChanged,this,propertyName);
		}
		
		#endregion
		#region ObKey Management and Serialization Interface functionality
		
		ObKey IOdbClass.GetPrimaryKey()
		{
// Uses the same missing-part rule as Parent: an incomplete key becomes a DBNull key rather than a
// partly filled one.
if (_fld__Application == null || _fld__ID == Guid.Empty || _fld__Culture == 0)
	return new PrimaryKey(nn_provider,DBNull.Value);
			return new PrimaryKey(nn_provider,_fld__Application,_fld__ID,_fld__Culture);
		}
		
		/// <summary>
		/// Loading runs in a fixed order: BeginLoadClass, then the fields, then EndLoadClass.
		/// EndLoadClass sets state, transaction, provider and cache by reference, and its result is
		/// what this method returns.
		/// </summary>
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{		
			OdbClassHelper.BeginLoadClass(this,serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this,serInfo,ref nn_state,ref nn_transaction,ref nn_provider,ref nn_cache);
			
		}
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
// The false argument reads the current column value, and true reads the original, which becomes
// the baseline. The Guid and int columns are converted through their value attributes.
_fld__Application=(String)(serInfo.GetValue("Application",false));
_org__Application=(String)(serInfo.GetValue("Application",true));
_fld__ID=GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID",false));
_org__ID=GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID",true));
_fld__Culture=IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Culture",false));
_org__Culture=IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Culture",true));
			// The key fields have just been replaced, so any Parent cached earlier no longer
			// matches them.
			_fld__Parent.Unresolve();
_fld__ContentValue=(byte[]) (serInfo.GetValue("ContentValue",false));
_org__ContentValue=(byte[]) (serInfo.GetValue("ContentValue",true));
		}
		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
// When the loader reports the link as loaded in the group, the Parent getter is read here so the
// parent is resolved during the load.
if (LinkToAttribute.LoadedInGroup(loader,null))
LinkToAttribute.PreloadLink(Parent);
		}
		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this,serInfo);
			nn_SaveDSData(serInfo);
		}
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
// Each column is written with its current and baseline values and its CLR type. The Guid and int
// values pass through the same attribute converters used when loading.
serInfo.SetValue("Application",this,_fld__Application,_org__Application,typeof(String));
serInfo.SetValue("ID",this,GuidValueAttribute.ValueToDS(_fld__ID),GuidValueAttribute.ValueToDS(_org__ID),typeof(Guid));
serInfo.SetValue("Culture",this,IntegerValueAttribute.ValueToDS(_fld__Culture),IntegerValueAttribute.ValueToDS(_org__Culture),typeof(int));
serInfo.SetValue("ContentValue",this,_fld__ContentValue,_org__ContentValue,typeof(byte[]));
		}
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// The baseline is taken before the helper registers the object, so the values set
			// before Create are what a later undo returns to.
			nn_committed();
			OdbClassHelper.CreateClass(this,tran,provider,cache,ref nn_state,ref nn_provider,ref nn_cache);
		}
		
		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this,ref nn_state);
		}
		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this,provider,cache,ref nn_state,ref nn_provider,ref nn_cache);
		}
		public virtual void Delete()
		{
			// The nn_DeleteObject hook runs before DeleteClass. If an override throws, DeleteClass
			// is not reached and the state is left unchanged.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this,ref nn_state);
		}
		/// <summary>
		/// This method is called when an instance of the class has to be deleted.
		/// If no exception is thrown, the object delete continues.
		/// </summary>
		protected virtual void nn_DeleteObject()
		{}
		
		
		void IOdbClass.BeginCommit()
		{
			// After the helper's verification, an Application longer than 50 characters throws
			// LengthException. This matches the column length given on the property.
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}
		protected virtual void nn_verifyData()
		{
			if (Application != null && Application.Length > 50) throw new LengthException ("Application",50);
		}
		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this,tran,ref nn_transaction,ref nn_state);
		}
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			// Once the helper has left the transaction, an undo restores every field from its
			// baseline. Otherwise the current values become the new baseline.
			OdbClassHelper.LeaveTransaction(this,tran,undo,ref nn_transaction,ref nn_state);
			if (undo)
				nn_undo();
			else
				nn_committed();
		}
		protected virtual void nn_undo()
		{
				// The fields are assigned directly, bypassing the setters, so no PropertyChanged
				// fires and FK__Parent is not refreshed here. Only the cached Parent is dropped.
				_fld__Application = _org__Application;
				_fld__ID = _org__ID;
				_fld__Culture = _org__Culture;
				_fld__Parent.Unresolve();
_fld__ContentValue = _org__ContentValue;
		}
		protected virtual void nn_committed()
		{
_org__Application = _fld__Application;
_org__ID = _fld__ID;
_org__Culture = _fld__Culture;
_org__ContentValue = _fld__ContentValue;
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
			// Index 0 is the only foreign key, and any other index returns null. A missing key
			// part gives a DBNull key, as it does for the primary key.
			switch(index){
			case 0:
				if (_fld__Application == null || _fld__ID == Guid.Empty || _fld__Culture == 0)
					return new FK__Parent(((IOdbView)this).Provider,DBNull.Value);
				return new FK__Parent(((IOdbView)this).Provider,_fld__Application,_fld__ID,_fld__Culture);
			default:
				return null;
			}
		}
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			// Lookup by type: FK__Parent is the only key type recognised, and any other type
			// yields null.
			if (keyType == typeof(FK__Parent))
			{
if (_fld__Application == null || _fld__ID == Guid.Empty || _fld__Culture == 0)
	return new FK__Parent(((IOdbView)this).Provider,DBNull.Value);
				return new FK__Parent(((IOdbView)this).Provider,_fld__Application,_fld__ID,_fld__Culture);
			}
			return null;
		}
		/// <summary>
		/// Holds the three key values in the order Application, ID, Culture. The DBNull constructor
		/// leaves them at their defaults. Equality compares all three parts, and the hash folds
		/// them together with AddHash in that same order.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			public PrimaryKey(OdbDataProvider _provider,string p__Application ,Guid p__ID ,int p__Culture) : base(_provider)
			{
f__Application = p__Application; f__ID = p__ID; f__Culture = p__Culture;
			}
			
			/// <summary>
			/// Copies from any ObKey whose Keys() returns a string, a Guid and an int in that
			/// order. Otherwise a cast throws.
			/// </summary>
			public PrimaryKey(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0]; f__ID = (Guid)keys[1]; f__Culture = (int)keys[2];
			}
			
			public PrimaryKey(OdbDataProvider _provider,DBNull _null) : base(_provider,_null)
			{}
			
			private string f__Application;
			private Guid f__ID;
			private int f__Culture;
			
			protected override bool KeysEqual(ObKey key)
			{
return f__Application == ((PrimaryKey)key).f__Application && f__ID == ((PrimaryKey)key).f__ID && f__Culture == ((PrimaryKey)key).f__Culture;
			}
			protected override int KeysHash()
			{
				return AddHash(AddHash(f__Application.GetHashCode(),f__ID.GetHashCode()),f__Culture.GetHashCode());
			}
			public override object[] Keys()
			{
				return new object[] {f__Application, f__ID, f__Culture};
			}
		}
		/// <summary>
		/// Has the same fields, order and equality as PrimaryKey. It is the key returned by
		/// nn_GetForeignKey and refreshed by the key-field setters through UpdateFK.
		/// </summary>
		public class FK__Parent : ObKey
		{
			public FK__Parent(OdbDataProvider _provider,string p__Application ,Guid p__ID ,int p__Culture) : base(_provider)
			{
f__Application = p__Application; f__ID = p__ID; f__Culture = p__Culture;
			}
			public FK__Parent(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				f__Application = (string)keys[0]; f__ID = (Guid)keys[1]; f__Culture = (int)keys[2];
			}
			public FK__Parent(OdbDataProvider _provider,DBNull _null) : base(_provider, _null)
			{}
			
			private string f__Application;
			private Guid f__ID;
			private int f__Culture;
			
			protected override bool KeysEqual(ObKey key)
			{
return f__Application == ((FK__Parent)key).f__Application && f__ID == ((FK__Parent)key).f__ID && f__Culture == ((FK__Parent)key).f__Culture;
			}
			protected override int KeysHash()
			{
				return AddHash(AddHash(f__Application.GetHashCode(),f__ID.GetHashCode()),f__Culture.GetHashCode());
			}
			public override object[] Keys()
			{
				return new object[] {f__Application, f__ID, f__Culture};
			}
		}
		#endregion
	}
	
	/// <summary>
	/// Adds nothing to Query of Category beyond its own type name and a parameterless constructor.
	/// </summary>
	public class CategoriesQuery : Query<Category>
	{
		public CategoriesQuery()
			: base()
		{
		}
	}
}
