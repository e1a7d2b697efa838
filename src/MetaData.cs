/*
 * Represents one typed metadata value attached to a content item in one language, stored as a row
 * whose primary key is content ID, language ID and key. Reads and writes go through Value, which
 * uses ValueType to pick the single backing column (short text, long text, date, integer, float,
 * Boolean, Guid or binary). The Info lookup runs lazily against the provider's registered meta
 * keys and sets isValid, and the display flags depend on it. Every column keeps a current value
 * and a last-committed value: loading fills both, Create and committing transactions copy current
 * to original, and undo copies original back. Two links, Parent (ContentVersion) and contentBase
 * (CmsContentBase), are resolved from the Application, ContentID and LangID columns, so changing
 * those columns unresolves the links.
 */
using Nolics.ORMapper.Base;
using System;
using System.ComponentModel;
using System.Data;

using Telerik.DataAccess.CustomTypes;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Data;


namespace Telerik.Cms.Engine.Data
{
  /// <summary>
  /// Mapped to table sf_GCMetaData; a row is identified by the ContentID, LangID and Key triple, so
  /// one content item can hold many keys per language.
  /// </summary>
  [DataSource()]
  [NObject(TableName = "sf_GCMetaData")]
  public class MetaData : IOdbClass, IOdbView, IMetaData, IMetaInfo, System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// Cached meta definition for this Key, filled on the first successful lookup in Info and not
    /// refreshed afterwards.
    /// </summary>
    private IMetaInfo info;
    /// <summary>
    /// Three states: null means the lookup has not run yet, true means the key was found among the
    /// provider's meta keys, false means it was not.
    /// </summary>
    private bool? isValid;

    #region Custom Code

    /// <summary>
    /// Prefers the content base reached through the resolved Parent version; only when Parent
    /// resolves to null does it fall back to the direct contentBase link, which needs only
    /// Application and ContentID.
    /// </summary>
    internal CmsContentBase ContentBase
    {
      get
      {
        if (this.Parent != null)
        {
          return this.Parent.ContentBase;
        }
        return contentBase;
      }
    }

    #region IMetaInfo Members

    /// <summary>
    /// With no meta definition the field is treated as visible, sortable and searchable, so
    /// unregistered keys still show up in listings.
    /// </summary>
    public bool Visible
    {
      get { return this.Info == null || this.Info.Visible; }
    }

    public bool Sortable
    {
      get { return this.Info == null || this.Info.Sortable; }
    }

    public bool Searchable
    {
      get { return this.Info == null || this.Info.Searchable; }
    }

    /// <summary>
    /// The opposite default to the flags above: without a meta definition a field is neither
    /// mandatory nor localizable.
    /// </summary>
    public bool Mandatory
    {
      get { return this.Info != null && this.Info.Mandatory; }
    }

    public bool Localizable
    {
      get { return this.Info != null && this.Info.Localizable; }
    }

    /// <summary>
    /// Null when no definition exists; otherwise whatever the registered definition supplies.
    /// </summary>
    public object DefaultValue
    {
      get { return this.Info == null ? null : this.Info.DefaultValue; }
    }

    /// <summary>
    /// Gets the caption value by replacing the '_' character with ' ' character.
    /// </summary>
    /// <value>The caption value of metadata field.</value>
    public string Caption
    {
      // For example, a Key of "Publication_Date" gives the caption "Publication Date"; only
      // underscores change.
      get { return this.Key.Replace('_', ' '); }
    }

    #endregion

    /// <summary>
    /// Gets a value indicating whether metadata info and content structure info are valid..
    /// </summary>
    /// <value><c>True</c> if metadata info and the content structure info related for this metadata entry are valid; otherwise, <c>false</c>.</value>
    public bool IsValid
    {
      get
      {
        if (isValid == null)
        { // Just request for the value of info to initialize the IsValid as it is done in it as well
          IMetaInfo mi = this.Info;
        }
        return isValid.Value;
      }
    }

    /// <summary>
    /// Gets or sets the value of current instance of <see cref="Telerik.Cms.Engine.Data.MetaData"/>.
    /// The real <see cref="System.Type"/> of the value is determined by <see cref="Telerik.Cms.Engine.Data.MetaData.ValueType"/>.
    /// </summary>
    /// <exception cref="System.InvalidCastException">Thrown when set value has invalid <see cref="System.Type"/>.</exception>
    /// <value>The value of metadata property in boxed form.</value>
    public object Value
    {
      get
      {
        // Reads exactly one backing column, chosen by ValueType; the other columns may still hold
        // old data and are ignored.
        switch (this.ValueType)
        {
          case MetaValueTypes.String:
            return this.ShortText;
          case MetaValueTypes.Text:
            return this.LongText;
          case MetaValueTypes.DateTime:
            // There is a problem with the DateTime range it has, so return null if it is less than DateTime.MicValue
            // instead of exception to be thrown.
            if (this.DateTime.Year < 1753)
            { // if the year is lower than 1753 it is less than DateTime.MinValue, but the conversions problem is around
              // the years lower than MS SQL's Min date which is aprox DateTime(1753, 1, 1)
              return null;
            }
            // The setter stores DateTime.MinValue (year 1) for null, and year 1 fails the 1753
            // check above, so a date cleared with null reads back as null.
            return this.DateTime;
          case MetaValueTypes.Integer:
            return this.IntegerValue;
          case MetaValueTypes.Float:
            return this.FloatValue;
          case MetaValueTypes.Boolean:
            return this.Boolean;
          case MetaValueTypes.Guid:
            return this.GuidValue;
          case MetaValueTypes.Binary:
            return this.Binary;
          // An unrecognized ValueType yields null rather than an exception.
          default:
            return null;
        }
      }
      set
      {
        // Writes one column chosen by the current ValueType, so ValueType must be set before
        // Value; switching ValueType later does not move the stored data.
        switch (this.ValueType)
        {
          case MetaValueTypes.String:
            // Null is stored as an empty string, so reading back gives "" rather than null.
            if (value == null)
            {
              this.ShortText = String.Empty;
            }
            else if (!(value is String))
            {
              this.ThrowCastException(value, "string", "string");
            }
            else
            {
              this.ShortText = (string)value;
            }
            break;
          case MetaValueTypes.Text:
            if (value == null)
            {
              this.LongText = String.Empty;
            }
            else if (!(value is String))
            {
              this.ThrowCastException(value, "string", "string");
            }
            else
            {
              this.LongText = (string)value;
            }
            break;
          case MetaValueTypes.DateTime:
            if (value != null && !(value is DateTime))
            {
              this.ThrowCastException(value, "DateTime", "DateTime");
            }
            // Null becomes DateTime.MinValue, which the getter then reports as null.
            this.DateTime = value == null ? DateTime.MinValue : (DateTime)value;
            break;
          case MetaValueTypes.Integer:
            // Only the four signed integer types pass; unsigned types, decimal and floating-point
            // values go to ThrowCastException.
            if (value != null && !(value is Byte || value is Int16 || value is Int32 || value is Int64))
            {
              this.ThrowCastException(value, "long", "byte, short, int, long");
            }
            // Widens any accepted integer to long, e.g. a boxed (short)7 becomes 7L; null stores
            // 0.
            long tempInt = value == null ? 0 : (long)Convert.ChangeType(value, typeof(long));
            this.IntegerValue = value == null ? 0 : tempInt;
            break;
          case MetaValueTypes.Float:
            // Accepts float or double only; a boxed 1.5f is widened to 1.5 and null stores 0.
            if (value != null && !(value is Single || value is Double))
            {
              this.ThrowCastException(value, "double", "Single, double");
            }
            double tempFloat = value == null ? 0 : (double)Convert.ChangeType(value, typeof(double));
            this.FloatValue = value == null ? 0 : tempFloat;
            break;
          case MetaValueTypes.Boolean:
            if (value != null && !(value is bool))
            {
              this.ThrowCastException(value, "bool", "bool");
            }
            // Null stores false and Guid null below stores Guid.Empty, so a cleared value can't be
            // told from those defaults.
            this.Boolean = value == null ? false : (bool)value;
            break;
          case MetaValueTypes.Guid:
            if (value != null && !(value is Guid))
            {
              this.ThrowCastException(value, "Guid", "Guid");
            }
            this.GuidValue = value == null ? Guid.Empty : (Guid)value;
            break;
          case MetaValueTypes.Binary:
            // Unlike the other cases, null is not accepted here, because a null reference does not
            // pass the byte[] type test.
            if (!(value is byte[]))
            {
              this.ThrowCastException(value, "byte[]", "byte[]");
            }
            this.Binary = (byte[])value;
            break;
        }
      }
    }

    /// <summary>
    /// Looks the Key up in the meta-key table of the content provider whose name matches this
    /// object's provider, and records the outcome in isValid.
    /// </summary>
    private IMetaInfo Info
    {
      get
      {
        // The isValid check makes the lookup run at most once per object after a provider is
        // attached: a missing key sets isValid to false and later calls skip the lookup. Without a
        // provider neither field changes, so the lookup is retried on the next call.
        if (this.info == null && isValid == null)
        {
          IOdbClass odbView = this;
          if (odbView.Provider != null)
          {
            // TryGetValue writes straight into the info field, leaving it null when the key is not
            // registered.
            if (ContentManager.Providers[odbView.Provider.Name].MetaKeys.TryGetValue(this.Key, out this.info))
            {
              isValid = true;
            }
            else
            {
              isValid = false;
            }
          }
        }
        return this.info;
      }
    }

    /// <summary>
    /// Builds the error message from the resource template with four arguments: the actual type
    /// name (or "null"), the required type, this field's Key and the list of accepted types.
    /// </summary>
    private void ThrowCastException(object value, string requiredType, string acceptedTypes)
    {
      string newType = value == null ? "null" : value.GetType().FullName;
      throw new InvalidCastException(String.Format(Telerik.Cms.Engine.Data.Resources.Messages.MetadataFieldInvalidCast, newType, requiredType,
                                        this.Key, acceptedTypes));
    }

    #endregion

    #region Internal provider / cache / state members

    /// <summary>
    /// Persistence context set only through the ref parameters of the helper calls in LoadDSData,
    /// Create and Attach, and read back through the explicit interface members below.
    /// </summary>
    private OdbDataProvider nn_provider;
    private ObDataCache nn_cache;
    private Transaction nn_transaction;
    private OdbObjectStates nn_state;

    public MetaData()
    {
      OdbClassHelper.ContructClass(this);
    }

    /// <summary>
    /// Explicit implementations keep the ORM plumbing off the public surface; callers reach it by
    /// casting to IOdbView or IOdbClass, as Info does.
    /// </summary>
    OdbDataProvider IOdbView.Provider { get { return nn_provider; } }
    ObDataCache IOdbView.Cache { get { return nn_cache; } }
    OdbObjectStates IOdbClass.CurrentState { get { return nn_state; } }
    Transaction IOdbClass.CurrentTransaction { get { return nn_transaction; } }

    #endregion

    #region ContentID Property

    /// <summary>
    /// Each column has a current value and a last-committed value; LoadDSData sets both,
    /// nn_committed copies current into original, nn_undo restores current from original, and
    /// SaveDSData passes both pairs to the serializer.
    /// </summary>
    private Guid _fld__ContentID;
    private Guid _org__ContentID;

    /// <summary>
    /// First part of the primary key; LangID and Key follow as ordinals 1 and 2, matching the order
    /// PrimaryKey.Keys returns.
    /// </summary>
    [NControlProperty(NControlPropertyTypes.PrimaryKey)]
    [GuidValue()]
    public virtual Guid ContentID
    {
      get { return _fld__ContentID; }
      set
      {
        OdbClassHelper.CheckCPAssign(this, "ContentID", _fld__ContentID, value);

        _fld__ContentID = value;

        FirePropertyChanged("ContentID");

        // ContentID is a link field of both Parent and contentBase, so both cached targets are
        // dropped and both foreign keys are rebuilt; otherwise the links would keep pointing at
        // the previous content.
        _fld__Parent.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
        _fld__contentBase.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__contentBase));
      }
    }

    #endregion

    #region LangID Property

    private int _fld__LangID;
    private int _org__LangID;

    [NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
    [IntegerValue()]
    public virtual int LangID
    {
      get { return _fld__LangID; }
      set
      {
        OdbClassHelper.CheckCPAssign(this, "LangID", _fld__LangID, value);

        _fld__LangID = value;

        FirePropertyChanged("LangID");

        // LangID belongs only to the Parent link, so contentBase stays resolved.
        _fld__Parent.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
      }
    }

    #endregion

    #region Key Property

    private string _fld__Key;
    private string _org__Key;

    /// <summary>
    /// Stored in the column "KeyValue", the name used in load and save; as the key of the meta
    /// definition lookup it also drives Info and Caption.
    /// </summary>
    [NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 2)]
    [StringValue(FieldName = "KeyValue", Length = 50)]
    public virtual string Key
    {
      get { return _fld__Key; }
      set
      {
        OdbClassHelper.CheckCPAssign(this, "Key", _fld__Key, value);

        // Key is in no link, so no link is unresolved here; the cached Info is not refreshed
        // either.
        _fld__Key = value;

        FirePropertyChanged("Key");
      }
    }

    #endregion

    #region Application Property

    private string _fld__Application;
    private string _org__Application;

    /// <summary>
    /// Not part of the primary key, but a link field of both Parent and contentBase, hence the two
    /// unresolve steps in the setter.
    /// </summary>
    [StringValue(Length = 50)]
    public virtual string Application
    {
      get { return _fld__Application; }
      set
      {
        OdbClassHelper.CheckAssign(this, "Application", _fld__Application, value);

        _fld__Application = value;

        FirePropertyChanged("Application");

        _fld__Parent.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
        _fld__contentBase.Unresolve();
        OdbClassHelper.UpdateFK(this, typeof(FK__contentBase));
      }
    }

    #endregion

    #region ValueType Property

    private MetaValueTypes _fld__ValueType;
    private MetaValueTypes _org__ValueType;

    /// <summary>
    /// Selects which column Value reads and writes.
    /// </summary>
    [EnumValue()]
    public virtual MetaValueTypes ValueType
    {
      get { return _fld__ValueType; }
      set
      {
        OdbClassHelper.CheckAssign(this, "ValueType", _fld__ValueType, value);

        _fld__ValueType = value;

        FirePropertyChanged("ValueType");
      }
    }

    #endregion

    #region ShortText Property

    private string _fld__ShortText;
    private string _org__ShortText;

    /// <summary>
    /// The 250-character limit here is enforced at commit by nn_verifyData.
    /// </summary>
    [StringValue(Length = 250)]
#pragma warning disable 672
    [Index("IX_sf_GCMetaData_ShortText")]
#pragma warning restore 672
    public virtual string ShortText
    {
      get { return _fld__ShortText; }
      set
      {
        OdbClassHelper.CheckAssign(this, "ShortText", _fld__ShortText, value);

        _fld__ShortText = value;

        FirePropertyChanged("ShortText");
      }
    }

    #endregion

    #region LongText Property

    private string _fld__LongText;
    private string _org__LongText;

    /// <summary>
    /// No length is declared and nn_verifyData does not check this column.
    /// </summary>
    [StringValue()]
    public virtual string LongText
    {
      get { return _fld__LongText; }
      set
      {
        OdbClassHelper.CheckAssign(this, "LongText", _fld__LongText, value);

        _fld__LongText = value;

        FirePropertyChanged("LongText");
      }
    }

    #endregion

    #region DateTime Property

    private DateTime _fld__DateTime;
    private DateTime _org__DateTime;

    [UtcDateTimeValue(FieldName = "DateTimeValue")]
#pragma warning disable 672
    [Index("IX_sf_GCMetaData_DateTimeValue")]
#pragma warning restore 672
    private DateTime DateTime
    {
      get { return _fld__DateTime; }
      set
      {
        OdbClassHelper.CheckAssign(this, "DateTime", _fld__DateTime, value);

        _fld__DateTime = value;

        FirePropertyChanged("DateTime");
      }
    }

    #endregion

    #region IntegerValue Property

    private long _fld__IntegerValue;
    private long _org__IntegerValue;

    [LongValue()]
#pragma warning disable 672
    [Index("IX_sf_GCMetaData_Integer")]
#pragma warning restore 672
    public virtual long IntegerValue
    {
      get { return _fld__IntegerValue; }
      set
      {
        OdbClassHelper.CheckAssign(this, "IntegerValue", _fld__IntegerValue, value);

        _fld__IntegerValue = value;

        FirePropertyChanged("IntegerValue");
      }
    }

    #endregion

    #region FloatValue Property

    private double _fld__FloatValue;
    private double _org__FloatValue;

    [DoubleValue()]
#pragma warning disable 672
    [Index("IX_sf_GCMetaData_Float")]
#pragma warning restore 672
    public virtual double FloatValue
    {
      get { return _fld__FloatValue; }
      set
      {
        OdbClassHelper.CheckAssign(this, "FloatValue", _fld__FloatValue, value);

        _fld__FloatValue = value;

        FirePropertyChanged("FloatValue");
      }
    }

    #endregion

    #region GuidValue Property

    private Guid _fld__GuidValue;
    private Guid _org__GuidValue;

    [GuidValue()]
#pragma warning disable 672
    [Index("IX_sf_GCMetaData_GuidValue")]
#pragma warning restore 672
    public virtual Guid GuidValue
    {
      get { return _fld__GuidValue; }
      set
      {
        OdbClassHelper.CheckAssign(this, "GuidValue", _fld__GuidValue, value);

        _fld__GuidValue = value;

        FirePropertyChanged("GuidValue");
      }
    }

    #endregion

    #region Boolean Property

    private bool _fld__Boolean;
    private bool _org__Boolean;

    [BooleanValue()]
    public virtual bool Boolean
    {
      get { return _fld__Boolean; }
      set
      {
        OdbClassHelper.CheckAssign(this, "Boolean", _fld__Boolean, value);

        _fld__Boolean = value;

        FirePropertyChanged("Boolean");
      }
    }

    #endregion

    #region Binary Property

    private byte[] _fld__Binary;
    private byte[] _org__Binary;

    [BinaryValue()]
    public virtual byte[] Binary
    {
      get { return _fld__Binary; }
      set
      {
        OdbClassHelper.CheckAssign(this, "Binary", _fld__Binary, value);

        _fld__Binary = value;

        FirePropertyChanged("Binary");
      }
    }

    #endregion

    #region Status Property

    private ContentStatus _fld__Status;
    private ContentStatus _org__Status;

#pragma warning disable 672
    [Index("IX_sf_GCMetaData_Status")]
#pragma warning restore 672
    [EnumValue()]
    public virtual ContentStatus Status
    {
      get { return _fld__Status; }
      set
      {
        OdbClassHelper.CheckAssign(this, "Status", _fld__Status, value);

        _fld__Status = value;

        FirePropertyChanged("Status");
      }
    }

    #endregion

    #region CntPrntID Property

    private Guid _fld__CntPrntID;
    private Guid _org__CntPrntID;

    [GuidValue()]
#pragma warning disable 672
    [Index("IX_sf_GCMetaData_CntPrntID")]
#pragma warning restore 672
    public virtual Guid CntPrntID
    {
      get { return _fld__CntPrntID; }
      set
      {
        OdbClassHelper.CheckAssign(this, "CntPrntID", _fld__CntPrntID, value);

        _fld__CntPrntID = value;

        FirePropertyChanged("CntPrntID");
      }
    }

    #endregion

    #region Parent Link

    /// <summary>
    /// Holds the cached ContentVersion for Parent; Unresolve drops it so the next getter call
    /// resolves it again from the current columns.
    /// </summary>
    private LinkToValue<ContentVersion> _fld__Parent;

    /// <summary>
    /// Resolved from the Application, ContentID and LangID columns in that order, in the "Meta"
    /// load group, and preloaded when that group loads.
    /// </summary>
    [LinkTo(LinkFields = "Application,ContentID,LangID", Groups = "Meta", Indexed = true, NonLazy = true, Constraint = ConstraintModes.None)]
    public virtual ContentVersion Parent
    {
      get
      {
        // Any unset link field (null Application, empty ContentID or LangID 0) makes the link
        // resolve to null instead of querying for a partial key.
        if ((_fld__Application == null) || (_fld__ContentID == Guid.Empty) || (_fld__LangID == 0))
        {
          _fld__Parent.ResolveNull();
        }
        else
        {
          _fld__Parent.Resolve(new ContentVersion.PrimaryKey(nn_provider, _fld__Application, _fld__ContentID, _fld__LangID), this);
        }
        return _fld__Parent.Value;
      }
      set
      {
        OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);

        // Assigning null clears all three link fields through their setters, which also clears the
        // contentBase link because it shares Application and ContentID.
        if (value == null)
        {
          Application = null;
          ContentID = Guid.Empty;
          LangID = 0;
          return;
        }

        object[] tempkeys;
        // Copies the target's primary key parts in the order Application, ContentID, LangID;
        // because the columns are shared, this also retargets contentBase.
        tempkeys = ((IOdbClass)value).GetPrimaryKey().Keys();
        Application = (string)tempkeys[0];
        ContentID = (Guid)tempkeys[1];
        LangID = (int)tempkeys[2];
      }
    }

    #endregion

    #region contentBase Link

    private LinkToValue<CmsContentBase> _fld__contentBase;

    /// <summary>
    /// Resolved from Application and ContentID only; it is in no named group, so it is preloaded
    /// only when the default group loads.
    /// </summary>
    [LinkTo(LinkFields = "Application,ContentID", Indexed = true, Constraint = ConstraintModes.None)]
    private CmsContentBase contentBase
    {
      get
      {
        // Null Application or empty ContentID resolves to null, the same test the contentBase
        // foreign key uses.
        if (_fld__Application == null || _fld__ContentID == Guid.Empty)
        {
          _fld__contentBase.ResolveNull();
        }
        else
        {
          _fld__contentBase.Resolve(new CmsContentBase.PrimaryKey(nn_provider, _fld__Application, _fld__ContentID), this);
        }
        return _fld__contentBase.Value;
      }
      set
      {
        OdbClassHelper.CheckLinkAssign(this, "contentBase", _fld__contentBase, value);

        // Clearing here resets only Application and ContentID; LangID is left as it was, but
        // Parent still resolves to null because its key is now incomplete.
        if (value == null)
        {
          Application = null;
          ContentID = Guid.Empty;
          return;
        }

        object[] tempkeys;
        tempkeys = ((IOdbClass)value).GetPrimaryKey().Keys();
        Application = (string)tempkeys[0];
        ContentID = (Guid)tempkeys[1];
      }
    }

    #endregion

    #region INotifyPropertyChanged stuff

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
    {
      // Synchronized accessors lock on this instance, so concurrent subscribe and unsubscribe
      // calls do not lose handlers.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add { propertyChangedHandler += value; }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove { propertyChangedHandler -= value; }
    }

#pragma warning disable 169, 672
    private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;
#pragma warning restore 169, 672

    /// <summary>
    /// Passes the raw delegate, which is null when nobody has subscribed, to the helper, which
    /// raises the event for this object.
    /// </summary>
    public virtual void FirePropertyChanged(string propertyName)
    {
      OdbClassHelper.PropertyChanged(this.propertyChangedHandler, this, propertyName);
    }

    #endregion

    /// <summary>
    /// If any key part is unset (empty ContentID, LangID 0 or null Key) a DBNull key is returned
    /// instead of a partial one; e.g. a new object with only Key set gets the DBNull key.
    /// </summary>
    ObKey IOdbClass.GetPrimaryKey()
    {
      if ((_fld__ContentID == Guid.Empty) || (_fld__LangID == 0) || (_fld__Key == null))
      {
        return new MetaData.PrimaryKey(nn_provider, DBNull.Value);
      }
      return new MetaData.PrimaryKey(nn_provider, _fld__ContentID, _fld__LangID, _fld__Key);
    }

    /// <summary>
    /// The helper calls bracket the field copy; EndLoadClass fills the provider, cache, state and
    /// transaction fields and supplies the returned view.
    /// </summary>
    IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
    {
      OdbClassHelper.BeginLoadClass(this, serInfo);

      this.nn_LoadDSData(serInfo);

      return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
    }

    protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
    {
      // The false argument reads the current value and true the original one, so a loaded object
      // can carry pending changes that undo still reverts.
      _fld__ContentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ContentID", false));
      _org__ContentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ContentID", true));

      _fld__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", false));
      _org__LangID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("LangID", true));

      // Key and date use the column names "KeyValue" and "DateTimeValue" set in their attributes,
      // not the property names.
      _fld__Key = (string)serInfo.GetValue("KeyValue", false);
      _org__Key = (string)serInfo.GetValue("KeyValue", true);

      _fld__Application = (string)serInfo.GetValue("Application", false);
      _org__Application = (string)serInfo.GetValue("Application", true);

      _fld__ValueType = (MetaValueTypes)EnumValueAttribute.ValueFromDS(serInfo.GetValue("ValueType", false));
      _org__ValueType = (MetaValueTypes)EnumValueAttribute.ValueFromDS(serInfo.GetValue("ValueType", true));

      _fld__ShortText = (string)serInfo.GetValue("ShortText", false);
      _org__ShortText = (string)serInfo.GetValue("ShortText", true);

      _fld__LongText = (string)serInfo.GetValue("LongText", false);
      _org__LongText = (string)serInfo.GetValue("LongText", true);

      _fld__DateTime = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateTimeValue", false));
      _org__DateTime = UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("DateTimeValue", true));

      _fld__IntegerValue = LongValueAttribute.ValueFromDS(serInfo.GetValue("IntegerValue", false));
      _org__IntegerValue = LongValueAttribute.ValueFromDS(serInfo.GetValue("IntegerValue", true));

      _fld__FloatValue = DoubleValueAttribute.ValueFromDS(serInfo.GetValue("FloatValue", false));
      _org__FloatValue = DoubleValueAttribute.ValueFromDS(serInfo.GetValue("FloatValue", true));

      _fld__GuidValue = GuidValueAttribute.ValueFromDS(serInfo.GetValue("GuidValue", false));
      _org__GuidValue = GuidValueAttribute.ValueFromDS(serInfo.GetValue("GuidValue", true));

      _fld__Boolean = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Boolean", false));
      _org__Boolean = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("Boolean", true));

      _fld__Binary = (byte[])serInfo.GetValue("Binary", false);
      _org__Binary = (byte[])serInfo.GetValue("Binary", true);

      _fld__Status = (ContentStatus)EnumValueAttribute.ValueFromDS(serInfo.GetValue("Status", false));
      _org__Status = (ContentStatus)EnumValueAttribute.ValueFromDS(serInfo.GetValue("Status", true));

      _fld__CntPrntID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("CntPrntID", false));
      _org__CntPrntID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("CntPrntID", true));

      // Links cached before the reload could point at the old row's targets, so both are dropped
      // and resolved again on next access.
      _fld__Parent.Unresolve();
      _fld__contentBase.Unresolve();
    }

    void IOdbView.LoadedDSData(GroupLoader loader)
    {
      this.nn_LoadedDSData(loader);
    }

    /// <summary>
    /// Preloads only the links in the group just loaded: Parent for "Meta", contentBase for the
    /// default group.
    /// </summary>
    protected virtual void nn_LoadedDSData(GroupLoader loader)
    {
      if (LinkToAttribute.LoadedInGroup(loader, "Meta"))
        LinkToAttribute.PreloadLink(Parent);
      if (LinkToAttribute.LoadedInGroup(loader, null))
        LinkToAttribute.PreloadLink(contentBase);
    }

    /// <summary>
    /// SaveClass runs before the field values are handed over.
    /// </summary>
    void IOdbView.SaveDSData(OdbSerializationSave serInfo)
    {
      OdbClassHelper.SaveClass(this, serInfo);

      this.nn_SaveDSData(serInfo);
    }

    /// <summary>
    /// Each call hands the serializer the column name, current and original value and the column
    /// type; Guid, integer, date, long, double and Boolean values go through their attribute
    /// converters first.
    /// </summary>
    protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
    {
      serInfo.SetValue("ContentID", this, GuidValueAttribute.ValueToDS(_fld__ContentID), GuidValueAttribute.ValueToDS(_org__ContentID), typeof(Guid));
      serInfo.SetValue("LangID", this, IntegerValueAttribute.ValueToDS(_fld__LangID), IntegerValueAttribute.ValueToDS(_org__LangID), typeof(int));
      serInfo.SetValue("KeyValue", this, _fld__Key, _org__Key, typeof(string));
      serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
      serInfo.SetValue("ValueType", this, (int)_fld__ValueType, (int)_org__ValueType, typeof(int));
      serInfo.SetValue("ValueType", this, _fld__ValueType, _org__ValueType, typeof(int));
      serInfo.SetValue("ShortText", this, _fld__ShortText, _org__ShortText, typeof(string));
      serInfo.SetValue("LongText", this, _fld__LongText, _org__LongText, typeof(string));
      serInfo.SetValue("DateTimeValue", this, UtcDateTimeValueAttribute.ValueToDS(_fld__DateTime), UtcDateTimeValueAttribute.ValueToDS(_org__DateTime), typeof(DateTime));
      serInfo.SetValue("IntegerValue", this, LongValueAttribute.ValueToDS(_fld__IntegerValue), LongValueAttribute.ValueToDS(_org__IntegerValue), typeof(long));
      serInfo.SetValue("FloatValue", this, DoubleValueAttribute.ValueToDS(_fld__FloatValue), DoubleValueAttribute.ValueToDS(_org__FloatValue), typeof(double));
      serInfo.SetValue("GuidValue", this, GuidValueAttribute.ValueToDS(_fld__GuidValue), GuidValueAttribute.ValueToDS(_org__GuidValue), typeof(Guid));
      serInfo.SetValue("Boolean", this, BooleanValueAttribute.SaveAsBool(_fld__Boolean), BooleanValueAttribute.SaveAsBool(_org__Boolean), typeof(bool));
      serInfo.SetValue("Binary", this, _fld__Binary, _org__Binary, typeof(byte[]));
      serInfo.SetValue("Status", this, (int)_fld__Status, (int)_org__Status, typeof(int));
      serInfo.SetValue("Status", this, _fld__Status, _org__Status, typeof(int));
      serInfo.SetValue("CntPrntID", this, GuidValueAttribute.ValueToDS(_fld__CntPrntID), GuidValueAttribute.ValueToDS(_org__CntPrntID), typeof(Guid));
    }

    /// <summary>
    /// The originals are snapshotted from the current values before the object is registered, so a
    /// later undo returns to the values it was created with.
    /// </summary>
    public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
    {
      this.nn_committed();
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
    /// nn_DeleteObject is an empty hook that derived classes can override to run before the helper
    /// marks the object deleted.
    /// </summary>
    public virtual void Delete()
    {
      this.nn_DeleteObject();
      OdbClassHelper.DeleteClass(this, ref nn_state);
    }

    protected virtual void nn_DeleteObject()
    {
    }

    /// <summary>
    /// The helper's verification runs before the length checks; any exception thrown here comes out
    /// of the commit.
    /// </summary>
    void IOdbClass.BeginCommit()
    {
      OdbClassHelper.VerifyClass(this);
      this.nn_verifyData();
    }

    protected virtual void nn_verifyData()
    {
      // Limits match the declared column lengths: 50 for Key and Application, 250 for ShortText;
      // e.g. a 251-character ShortText throws LengthException("ShortText", 250). Null values pass.
      if (Key != null && Key.Length > 50)
      {
        throw new LengthException("Key", 50);
      }
      if (Application != null && Application.Length > 50)
      {
        throw new LengthException("Application", 50);
      }
      if (ShortText != null && ShortText.Length > 250)
      {
        throw new LengthException("ShortText", 250);
      }
    }

    void IOdbClass.Join(Transaction tran)
    {
      OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
    }

    /// <summary>
    /// The helper updates the transaction and state first; then undo restores the original values,
    /// and otherwise the current values become the new originals.
    /// </summary>
    void IOdbClass.Leave(Transaction tran, bool undo)
    {
      OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
      if (undo)
      {
        nn_undo();
      }
      else
      {
        nn_committed();
      }
    }

    /// <summary>
    /// Also unresolves both links, since restored Application, ContentID or LangID values may point
    /// at different targets.
    /// </summary>
    protected virtual void nn_undo()
    {
      _fld__ContentID = _org__ContentID;
      _fld__LangID = _org__LangID;
      _fld__Key = _org__Key;
      _fld__Application = _org__Application;
      _fld__ValueType = _org__ValueType;
      _fld__ShortText = _org__ShortText;
      _fld__LongText = _org__LongText;
      _fld__DateTime = _org__DateTime;
      _fld__IntegerValue = _org__IntegerValue;
      _fld__FloatValue = _org__FloatValue;
      _fld__GuidValue = _org__GuidValue;
      _fld__Boolean = _org__Boolean;
      _fld__Binary = _org__Binary;
      _fld__Status = _org__Status;
      _fld__CntPrntID = _org__CntPrntID;

      _fld__Parent.Unresolve();
      _fld__contentBase.Unresolve();
    }

    /// <summary>
    /// Links are not touched here because the current values, and so the link targets, do not
    /// change.
    /// </summary>
    protected virtual void nn_committed()
    {
      _org__ContentID = _fld__ContentID;
      _org__LangID = _fld__LangID;
      _org__Key = _fld__Key;
      _org__Application = _fld__Application;
      _org__ValueType = _fld__ValueType;
      _org__ShortText = _fld__ShortText;
      _org__LongText = _fld__LongText;
      _org__DateTime = _fld__DateTime;
      _org__IntegerValue = _fld__IntegerValue;
      _org__FloatValue = _fld__FloatValue;
      _org__GuidValue = _fld__GuidValue;
      _org__Boolean = _fld__Boolean;
      _org__Binary = _fld__Binary;
      _org__Status = _fld__Status;
      _org__CntPrntID = _fld__CntPrntID;
    }

    ObKey IOdbClass.GetForeignKey(int index)
    {
      return this.nn_GetForeignKey(index);
    }

    ObKey IOdbClass.GetForeignKey(System.Type keyType)
    {
      return this.nn_GetForeignKey(keyType);
    }

    /// <summary>
    /// Index 0 is the Parent key and 1 the contentBase key; any other index returns null.
    /// Incomplete link fields give a DBNull key, as in the link getters.
    /// </summary>
    protected virtual ObKey nn_GetForeignKey(int index)
    {
      if (index == 0)
      {
        if ((_fld__Application == null) || (_fld__ContentID == Guid.Empty) || (_fld__LangID == 0))
        {
          return new MetaData.FK__Parent(nn_provider, DBNull.Value);
        }
        return new MetaData.FK__Parent(nn_provider, _fld__Application, _fld__ContentID, _fld__LangID);
      }
      if (index == 1)
      {
        if (_fld__Application == null || _fld__ContentID == Guid.Empty)
        {
          return new MetaData.FK__contentBase(nn_provider, DBNull.Value);
        }
        return new MetaData.FK__contentBase(nn_provider, _fld__Application, _fld__ContentID);
      }
      return null;
    }

    /// <summary>
    /// Same keys as the index overload, selected by key class; unknown types return null.
    /// </summary>
    protected virtual ObKey nn_GetForeignKey(System.Type keyType)
    {
      if (keyType == typeof(MetaData.FK__Parent))
      {
        if ((_fld__Application == null) || (_fld__ContentID == Guid.Empty) || (_fld__LangID == 0))
        {
          return new MetaData.FK__Parent(nn_provider, DBNull.Value);
        }
        return new MetaData.FK__Parent(nn_provider, _fld__Application, _fld__ContentID, _fld__LangID);
      }
      if (keyType == typeof(MetaData.FK__contentBase))
      {
        if (_fld__Application == null || _fld__ContentID == Guid.Empty)
        {
          return new MetaData.FK__contentBase(nn_provider, DBNull.Value);
        }
        return new MetaData.FK__contentBase(nn_provider, _fld__Application, _fld__ContentID);
      }
      return null;
    }

    #region Primary Key

    /// <summary>
    /// Primary key made of ContentID, LangID and Key; equality and hashing cover all three parts.
    /// </summary>
    public class PrimaryKey : ObKey
    {
      private Guid f__ContentID;
      private int f__LangID;
      private string f__Key;

      public PrimaryKey(OdbDataProvider _provider, Guid p__ContentID, int p__LangID, string p__Key) : 
          base(_provider)
      {
        this.f__ContentID = p__ContentID;
        this.f__LangID = p__LangID;
        this.f__Key = p__Key;
      }

      /// <summary>
      /// Rebuilds a key from another key's Keys() array, which must list ContentID, LangID and Key
      /// in that order with matching types.
      /// </summary>
      public PrimaryKey(ObKey key) : 
          base(key)
      {
        object[] tempKeys = key.Keys();
        this.f__ContentID = (Guid)tempKeys[0];
        this.f__LangID = (int)tempKeys[1];
        this.f__Key = (string)tempKeys[2];
      }

      /// <summary>
      /// Creates the null key used when the primary key is incomplete.
      /// </summary>
      public PrimaryKey(OdbDataProvider _provider, System.DBNull _null) : 
          base(_provider, _null)
      {
      }

      /// <summary>
      /// Casts the other key to MetaData.PrimaryKey, so it assumes both keys are of this class; the
      /// Key strings are compared by value.
      /// </summary>
      protected override bool KeysEqual(ObKey key)
      {
        return true
            && this.f__ContentID == ((MetaData.PrimaryKey)key).f__ContentID
            && this.f__LangID == ((MetaData.PrimaryKey)key).f__LangID
            && this.f__Key == ((MetaData.PrimaryKey)key).f__Key;
      }

      /// <summary>
      /// Nests AddHash so the three part hashes are combined in key order.
      /// </summary>
      protected override int KeysHash()
      {
        return AddHash(AddHash(this.f__ContentID.GetHashCode(), this.f__LangID.GetHashCode()), this.f__Key.GetHashCode());
      }

      /// <summary>
      /// The order here is the contract used by the copying constructor and by code that rebuilds
      /// keys from this array.
      /// </summary>
      public override object[] Keys()
      {
        object[] tempkeys = { this.f__ContentID, this.f__LangID, this.f__Key };
        return tempkeys;
      }
    }

    #endregion

    #region FK__Parent

    /// <summary>
    /// Foreign key to ContentVersion built from Application, ContentID and LangID, the same order
    /// as the Parent LinkFields.
    /// </summary>
    public class FK__Parent : ObKey
    {
      private string f__Application;
      private Guid f__ContentID;
      private int f__LangID;

      public FK__Parent(OdbDataProvider _provider, string p__Application, Guid p__ContentID, int p__LangID) : 
          base(_provider)
      {
        this.f__Application = p__Application;
        this.f__ContentID = p__ContentID;
        this.f__LangID = p__LangID;
      }

      /// <summary>
      /// Expects a key whose Keys() array holds Application, ContentID and LangID in that order.
      /// </summary>
      public FK__Parent(ObKey key) : 
          base(key)
      {
        object[] tempKeys = key.Keys();
        this.f__Application = (string)tempKeys[0];
        this.f__ContentID = (Guid)tempKeys[1];
        this.f__LangID = (int)tempKeys[2];
      }

      public FK__Parent(OdbDataProvider _provider, System.DBNull _null) : 
          base(_provider, _null)
      {
      }

      /// <summary>
      /// All three parts must match; the other key must be an FK__Parent.
      /// </summary>
      protected override bool KeysEqual(ObKey key)
      {
        return true
            && this.f__Application == ((MetaData.FK__Parent)key).f__Application
            && this.f__ContentID == ((MetaData.FK__Parent)key).f__ContentID
            && this.f__LangID == ((MetaData.FK__Parent)key).f__LangID;
      }

      protected override int KeysHash()
      {
        return AddHash(AddHash(this.f__Application.GetHashCode(), this.f__ContentID.GetHashCode()), this.f__LangID.GetHashCode());
      }

      public override object[] Keys()
      {
        object[] tempkeys = { this.f__Application, this.f__ContentID, this.f__LangID  };
        return tempkeys;
      }
    }

    #endregion

    #region FK__contentBase

    /// <summary>
    /// Foreign key to CmsContentBase built from Application and ContentID only, matching the
    /// contentBase LinkFields.
    /// </summary>
    public class FK__contentBase : ObKey
    {
      private string f__Application;
      private Guid f__ContentID;

      public FK__contentBase(OdbDataProvider _provider, string p__Application, Guid p__ContentID) : 
          base(_provider)
      {
        this.f__Application = p__Application;
        this.f__ContentID = p__ContentID;
      }

      /// <summary>
      /// Expects a key whose Keys() array holds Application then ContentID.
      /// </summary>
      public FK__contentBase(ObKey key) : 
          base(key)
      {
        object[] tempKeys = key.Keys();
        this.f__Application = (string)tempKeys[0];
        this.f__ContentID = (Guid)tempKeys[1];
      }

      public FK__contentBase(OdbDataProvider _provider, System.DBNull _null) : 
          base(_provider, _null)
      {
      }

      /// <summary>
      /// Both parts must match; the other key must be an FK__contentBase.
      /// </summary>
      protected override bool KeysEqual(ObKey key)
      {
        return true
            && this.f__Application == ((MetaData.FK__contentBase)key).f__Application
            && this.f__ContentID == ((MetaData.FK__contentBase)key).f__ContentID;
      }

      protected override int KeysHash()
      {
        return AddHash(this.f__Application.GetHashCode(), this.f__ContentID.GetHashCode());
      }

      /// <summary>
      /// Returns Application then ContentID, the order the copying constructor reads.
      /// </summary>
      public override object[] Keys()
      {
        object[] tempkeys = { this.f__Application, this.f__ContentID  };
        return tempkeys;
      }
    }

    #endregion
  }
}
