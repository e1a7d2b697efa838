/*
 * Maps one row of the sf_ChunkData table to an object that holds a block of bytes, identified by a
 * four-part key made of application, content ID, culture and ordinal. Each stored value is kept
 * twice: a current field that the setters change, and an original field that holds the last loaded
 * or committed value. The mapper's helper drives the object's life through the interface methods.
 * LoadDSData fills both copies, SaveDSData writes both copies back, and Leave either restores the
 * originals on undo or copies the current values into them on commit. Setters notify
 * PropertyChanged listeners after the helper has checked the assignment.
 */
using System;

using Telerik.Cms.Engine;

using Nolics.ORMapper.Base;

namespace Telerik.Cms.Engine.Data {
[NObject(TableName="sf_ChunkData"),
 DataSource]
public class ChunkData : Telerik.Cms.Engine.IChunkData, Nolics.ORMapper.Base.IOdbClass, Nolics.ORMapper.Base.IOdbView, System.ComponentModel.INotifyPropertyChanged {

/// <summary>
/// Backing delegate for the PropertyChanged event; FirePropertyChanged hands it to the helper,
/// which raises it.
/// </summary>
private System.ComponentModel.PropertyChangedEventHandler PropertyChanged_Event;

/// <summary>
/// Composite key whose value order is always Application, ContentID, Culture, Ordinal. This matches
/// the Ordinal values 0 to 3 on the key properties, and Keys(), the copy constructor and the hash
/// all rely on that order.
/// </summary>
public class PrimaryKey : Nolics.ORMapper.Base.ObKey {
    private string f__Application;
    private System.Guid f__ContentID;
    private int f__Culture;
    private int f__Ordinal;

    public PrimaryKey(Nolics.ORMapper.Base.OdbDataProvider _provider, string p__Application, System.Guid p__ContentID, int p__Culture, int p__Ordinal) : base(_provider) {
        f__Application = p__Application;
        f__ContentID = p__ContentID;
        f__Culture = p__Culture;
        f__Ordinal = p__Ordinal;
    }

    /// <summary>
    /// Copies a key by position from key.Keys(), so the source must return four values of these
    /// types in this order, or a cast throws.
    /// </summary>
    public PrimaryKey(Nolics.ORMapper.Base.ObKey key) : base(key) {
        object [] _ks = key.Keys();
        f__Application = (string)_ks[0];
        f__ContentID = (System.Guid)_ks[1];
        f__Culture = (int)_ks[2];
        f__Ordinal = (int)_ks[3];
    }

    /// <summary>
    /// Builds the empty key that GetPrimaryKey returns when the identifying fields are unset.
    /// </summary>
    public PrimaryKey(Nolics.ORMapper.Base.OdbDataProvider _provider, System.DBNull _null) : base(_provider, _null) {
    }

    /// <summary>
    /// Casts the argument to PrimaryKey and compares all four parts; string == compares text, not
    /// references.
    /// </summary>
    protected override bool KeysEqual(Nolics.ORMapper.Base.ObKey key) {
        return
            f__Application == ((PrimaryKey)key).f__Application
             && f__ContentID == ((PrimaryKey)key).f__ContentID
             && f__Culture == ((PrimaryKey)key).f__Culture
             && f__Ordinal == ((PrimaryKey)key).f__Ordinal;
    }

    /// <summary>
    /// Folds the four hashes together in key order. The same fields that KeysEqual compares feed
    /// the hash, so equal keys produce equal hashes.
    /// </summary>
    protected override int KeysHash() {
        return 
            Nolics.ORMapper.Base.ObKey.AddHash(
            Nolics.ORMapper.Base.ObKey.AddHash(
            Nolics.ORMapper.Base.ObKey.AddHash(f__Application.GetHashCode(), f__ContentID.GetHashCode()), f__Culture.GetHashCode()), f__Ordinal.GetHashCode());
    }
    

    public override object [] Keys() {
        return new object[] {f__Application,f__ContentID,f__Culture,f__Ordinal};
    }
}




#region Instance Variables
private Nolics.ORMapper.Base.OdbDataProvider nn_provider;
private Nolics.ORMapper.Base.ObDataCache nn_cache;
private Nolics.ORMapper.Base.Transaction nn_transaction;
private Nolics.ORMapper.Base.OdbObjectStates nn_state;

/// <summary>
/// Each column has a _fld current value and an _org value. The _org value is the last loaded or
/// committed state, which nn_undo restores and nn_committed overwrites.
/// </summary>
private string _fld__Application;
private string _org__Application;
private System.Guid _fld__ContentID;
private System.Guid _org__ContentID;
private int _fld__Culture;
private int _org__Culture;
private int _fld__Ordinal;
private int _org__Ordinal;
private byte[] _fld__Data;
private byte[] _org__Data;
private long _fld__BytesUsed;
private long _org__BytesUsed;
#endregion

#region Constructors
/// <summary>
/// The helper performs the mapper's construction setup; no fields are set here.
/// </summary>
public ChunkData () {
	OdbClassHelper.ContructClass(this);
}
#endregion Constructors

    
    #region IOdbView & IOdbClass Members
    Nolics.ORMapper.Base.OdbDataProvider IOdbView.Provider {
        get { return nn_provider; }
    }

    Nolics.ORMapper.Base.ObDataCache IOdbView.Cache {
        get { return nn_cache; }
    }

    OdbObjectStates IOdbClass.CurrentState {
        get { return nn_state; }
    }

    Nolics.ORMapper.Base.Transaction IOdbClass.CurrentTransaction {
        get { return nn_transaction; }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Part one of the primary key. Its length of 50 is enforced at commit by nn_verifyData, not by
    /// the setter.
    /// </summary>
    [ NControlProperty(NControlPropertyTypes.PrimaryKey),StringValue(Length=50)
    ]
    public virtual string Application {
        get {
            return _fld__Application;
        }
        set {
        // Key properties are checked with CheckCPAssign, while Data and BytesUsed use CheckAssign.
        // The check runs before the field changes, so if it throws, the old value stays and no
        // event fires.
        OdbClassHelper.CheckCPAssign(this, "Application",_fld__Application,value);
        _fld__Application = value;
        FirePropertyChanged("Application");
        }
    }
    [ NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=1),GuidValue
    ]
    public virtual System.Guid ContentID {
        get {
            return _fld__ContentID;
        }
        set {
        OdbClassHelper.CheckCPAssign(this, "ContentID",_fld__ContentID,value);
        _fld__ContentID = value;
        FirePropertyChanged("ContentID");
        }
    }
    [ NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=2),IntegerValue
    ]
    public virtual int Culture {
        get {
            return _fld__Culture;
        }
        set {
        OdbClassHelper.CheckCPAssign(this, "Culture",_fld__Culture,value);
        _fld__Culture = value;
        FirePropertyChanged("Culture");
        }
    }
    [ NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=3),IntegerValue
    ]
    public virtual int Ordinal {
        get {
            return _fld__Ordinal;
        }
        set {
        OdbClassHelper.CheckCPAssign(this, "Ordinal",_fld__Ordinal,value);
        _fld__Ordinal = value;
        FirePropertyChanged("Ordinal");
        }
    }
    [ BinaryValue
    ]
    public virtual byte[] Data {
        get {
            return _fld__Data;
        }
        set {
        OdbClassHelper.CheckAssign(this, "Data",_fld__Data,value);
        _fld__Data = value;
        FirePropertyChanged("Data");
        }
    }
    [ LongValue
    ]
    public virtual long BytesUsed {
        get {
            return _fld__BytesUsed;
        }
        set {
        OdbClassHelper.CheckAssign(this, "BytesUsed",_fld__BytesUsed,value);
        _fld__BytesUsed = value;
        FirePropertyChanged("BytesUsed");
        }
    }
    #endregion Properties

#region Public Event Handlers
public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
	// Synchronized add and remove lock on the instance, so concurrent subscriptions cannot lose a
	// handler while the delegate is combined.
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	add { PropertyChanged_Event += value; }
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	remove { PropertyChanged_Event -= value; }
}
#endregion PublicEvents

#region Public 
public virtual void FirePropertyChanged(string propertyName) {
	OdbClassHelper.PropertyChanged(this.PropertyChanged_Event, this, propertyName);
}

Nolics.ORMapper.Base.ObKey IOdbClass.GetPrimaryKey() {
	// An unset key is one with a null Application, an empty ContentID or a zero Culture; Ordinal
	// is not tested. For example, ("a", g, 0, 5) yields the empty key, while ("a", g, 1, 0) yields
	// a full key with ordinal 0.
	if(_fld__Application == null || _fld__ContentID == Guid.Empty || _fld__Culture == 0)
		return new PrimaryKey(nn_provider, System.DBNull.Value);

	return new PrimaryKey(nn_provider, _fld__Application,_fld__ContentID,_fld__Culture,_fld__Ordinal);
}

/// <summary>
/// Order matters: BeginLoadClass runs first, then the field copy, then EndLoadClass, which sets
/// state, transaction, provider and cache through the ref arguments.
/// </summary>
Nolics.ORMapper.Base.IOdbView IOdbView.LoadDSData(Nolics.ORMapper.Base.OdbSerializationLoad serInfo) {
	OdbClassHelper.BeginLoadClass(this, serInfo);
	nn_LoadDSData(serInfo);
	return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
}

protected virtual void nn_LoadDSData(Nolics.ORMapper.Base.OdbSerializationLoad serInfo) {
	// GetValue with false reads the current value and with true the original, so each column fills
	// its _fld and _org pair.
	_fld__Application = (string)serInfo.GetValue("Application",false);
	_org__Application = (string)serInfo.GetValue("Application",true);
	_fld__ContentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ContentID",false));
	_org__ContentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ContentID",true));
	_fld__Culture = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Culture",false));
	_org__Culture = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Culture",true));
	_fld__Ordinal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal",false));
	_org__Ordinal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal",true));
	_fld__Data = (byte[])serInfo.GetValue("Data",false);
	_org__Data = (byte[])serInfo.GetValue("Data",true);
	_fld__BytesUsed = LongValueAttribute.ValueFromDS(serInfo.GetValue("BytesUsed",false));
	_org__BytesUsed = LongValueAttribute.ValueFromDS(serInfo.GetValue("BytesUsed",true));
	
}

void IOdbView.LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader) {
	nn_LoadedDSData(loader);
}

/// <summary>
/// Hook for work after a group load; it does nothing here.
/// </summary>
protected virtual void nn_LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader) {

}

/// <summary>
/// The helper saves its class-level data before this class's column values are written.
/// </summary>
void IOdbView.SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo) {
	OdbClassHelper.SaveClass(this, serInfo);
	nn_SaveDSData(serInfo);
}

protected virtual void nn_SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo) {
	// Each column is passed with both its current and original value plus its type, so both are
	// available to the save.
	serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
	serInfo.SetValue("ContentID", this, GuidValueAttribute.ValueToDS(_fld__ContentID), GuidValueAttribute.ValueToDS(_org__ContentID), typeof(System.Guid));
	serInfo.SetValue("Culture", this, IntegerValueAttribute.ValueToDS(_fld__Culture), IntegerValueAttribute.ValueToDS(_org__Culture), typeof(int));
	serInfo.SetValue("Ordinal", this, IntegerValueAttribute.ValueToDS(_fld__Ordinal), IntegerValueAttribute.ValueToDS(_org__Ordinal), typeof(int));
	serInfo.SetValue("Data", this, _fld__Data, _org__Data, typeof(byte[]));
	serInfo.SetValue("BytesUsed", this, LongValueAttribute.ValueToDS(_fld__BytesUsed), LongValueAttribute.ValueToDS(_org__BytesUsed), typeof(long));
}

/// <summary>
/// Commits the current values into the originals before the helper creates the object, so a later
/// undo returns to the values set before Create.
/// </summary>
public virtual void Create(Nolics.ORMapper.Base.Transaction tran, Nolics.ORMapper.Base.OdbDataProvider provider, Nolics.ORMapper.Base.ObDataCache cache) {
	nn_committed();
	OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
}

void IOdbClass.Undelete() {
	OdbClassHelper.UndeleteClass(this, ref nn_state);
}

void IOdbView.Attach(Nolics.ORMapper.Base.OdbDataProvider provider, Nolics.ORMapper.Base.ObDataCache cache) {
	OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
}

/// <summary>
/// The nn_DeleteObject hook runs before the helper changes the state.
/// </summary>
public virtual void Delete() {
	nn_DeleteObject();
	OdbClassHelper.DeleteClass(this, ref nn_state);
}

protected virtual void nn_DeleteObject() {
}
/// <summary>
/// Helper verification runs first, then this class's own length check; an exception from either
/// propagates out of BeginCommit.
/// </summary>
void IOdbClass.BeginCommit() {
	OdbClassHelper.VerifyClass(this);
	nn_verifyData();
}

protected virtual void nn_verifyData() {
	// A null Application passes, and so does one of exactly 50 characters; 51 characters throws
	// LengthException.
	if(Application != null && Application.Length > 50) {
		throw new LengthException("Application", 50);
	}
}

void IOdbClass.Join(Nolics.ORMapper.Base.Transaction tran) {
	OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
}

void IOdbClass.Leave(Nolics.ORMapper.Base.Transaction tran, bool undo) {
	// The helper updates the transaction and state before the fields are reverted or accepted.
	OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
	if(undo)
		nn_undo();
	else
		nn_committed();
}

/// <summary>
/// Reverts each field to its original. Data is an array, so both fields share the reference, and
/// bytes changed inside that same array are not reverted.
/// </summary>
protected virtual void nn_undo() {
	_fld__Application = this._org__Application;
	_fld__ContentID = this._org__ContentID;
	_fld__Culture = this._org__Culture;
	_fld__Ordinal = this._org__Ordinal;
	_fld__Data = this._org__Data;
	_fld__BytesUsed = this._org__BytesUsed;
}

/// <summary>
/// Accepts the current values as the new baseline for later undos and for the original values
/// passed when saving.
/// </summary>
protected virtual void nn_committed() {
	_org__Application = this._fld__Application;
	_org__ContentID = this._fld__ContentID;
	_org__Culture = this._fld__Culture;
	_org__Ordinal = this._fld__Ordinal;
	_org__Data = this._fld__Data;
	_org__BytesUsed = this._fld__BytesUsed;
}

ObKey IOdbClass.GetForeignKey(int index) {
	return nn_GetForeignKey(index);
}

ObKey IOdbClass.GetForeignKey(Type keyType) {
	return nn_GetForeignKey(keyType);
}

/// <summary>
/// This class has no foreign keys: every index and every key type yields null.
/// </summary>
protected virtual ObKey nn_GetForeignKey(int index) {
	return null;
}

protected virtual ObKey nn_GetForeignKey(Type keyType) {
	return null;
}
#endregion

}
}
