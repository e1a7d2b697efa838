/*
 * Maps one row of the sf_Variable table: three strings, with Application and Name as the composite
 * primary key and Value as the payload. Each column keeps a current value (_fld) and an original
 * one (_org). Loading fills both from the serializer, saving passes both out, a commit copies
 * current into original, and an undo copies original back into current. Property setters run an
 * OdbClassHelper check before changing the field and then raise PropertyChanged. BeginCommit
 * enforces the same 50, 50 and 4000 character limits that the StringValue attributes declare.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;

namespace Telerik.Cms.Engine.Data
{
    /// <summary>
    /// A named value kept per application, or for all applications under the application "_".
    /// The key is Application and Name; SetVariable and GetVariable of the provider read and write it.
    /// </summary>
    [DataSource()]
    [NObject(TableName="sf_Variable")]
    public class Variable :
        IOdbClass , IOdbView, INotifyPropertyChanged
        {
        #region Primary Key Class Implementation

        /// <summary>
        /// Equality, hash and Keys() all take Application first and Name second, and the ObKey
        /// constructor reads keys[0] and keys[1] in that same order.
        /// </summary>
        public class PrimaryKey : ObKey 
        {
            private System.String f__Application;
			private System.String f__Name;
            public PrimaryKey(OdbDataProvider _provider
                , System.String p__Application
				, System.String p__Name
                ) : base ( _provider )
            {
                f__Application = p__Application;
				f__Name = p__Name;

            }

            /// <summary>
            /// The casts assume the source key lists exactly two strings, Application then Name;
            /// any other shape throws InvalidCastException or IndexOutOfRangeException.
            /// </summary>
            public PrimaryKey(ObKey key) : base ( key ) 
            {
                object[] keys = key.Keys();
                f__Application = (System.String) keys[0];
				f__Name = (System.String) keys[1];

            }
    
            /// <summary>
            /// This key leaves both parts null; GetPrimaryKey returns it when either property is
            /// unset.
            /// </summary>
            public PrimaryKey(OdbDataProvider _provider, System.DBNull _null) 
                : base ( _provider, _null )
            {
            }
    
            /// <summary>
            /// The string == operator compares ordinally and case-sensitively, so "App" and "app"
            /// give different keys.
            /// </summary>
            protected override bool KeysEqual(ObKey key)
            {
                return (   
                    f__Application == ((PrimaryKey) key).f__Application    && 
					f__Name == ((PrimaryKey) key).f__Name  
					) ;
            }
    
            /// <summary>
            /// Keys that are equal under KeysEqual have equal string hashes, so they also hash
            /// alike here.
            /// </summary>
            protected override int KeysHash()
            {
                return ObKey.AddHash (f__Application.GetHashCode() 
				, f__Name.GetHashCode()  
				) ;
            }
            public override object[] Keys()
            {
                return new object[] {   
                f__Application
				,f__Name
				};
            }
        }

        #endregion Primary Key Class Implementation

        #region fields

        /// <summary>
        /// _fld holds the current value and _org the value as last loaded or committed; nn_undo and
        /// nn_committed copy between the two.
        /// </summary>
        private System.String _fld__Application;
        private System.String _org__Application;
        private System.String _fld__Name;
        private System.String _org__Name;
        private System.String _fld__Value;
        private System.String _org__Value;

        #endregion fields

        #region methods

		public Variable()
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
    
    
        /// <summary>
        /// Within this class these four fields are assigned only through ref arguments to
        /// OdbClassHelper methods (load, create, attach, join, leave, delete, undelete).
        /// </summary>
        private OdbDataProvider       nn_provider;
        private ObDataCache           nn_cache;
        private Transaction           nn_transaction;
        private OdbObjectStates       nn_state;
    
    
        OdbObjectStates IOdbClass.CurrentState
        {
          get { return nn_state; }
        }
    
        Transaction IOdbClass.CurrentTransaction
        {
          get { return nn_transaction; }
        }

        [NControlProperty(NControlPropertyTypes.PrimaryKey)]
        [StringValue(Length = 50)]
        public virtual System.String Application
        {
            get { return _fld__Application; }
            set
            {
                // The check runs before the field and the event change, so if it throws, the old
                // value stays and no PropertyChanged is raised.
                OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
                _fld__Application = value;
                FirePropertyChanged("Application");
            }
        }

        /// <summary>
        /// Ordinal = 1 places Name second in the key, matching the order that PrimaryKey uses.
        /// </summary>
        [NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
        [StringValue(Length = 50)]
        public virtual System.String Name
        {
            get { return _fld__Name; }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "Name", _fld__Name, value);
                _fld__Name = value;
                FirePropertyChanged("Name");
            }
        }

        [StringValue(Length = 4000)]
        public virtual System.String Value
        {
            get { return _fld__Value; }
            set
            {
                OdbClassHelper.CheckAssign(this, "Value", _fld__Value, value);
                _fld__Value = value;
                FirePropertyChanged("Value");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void FirePropertyChanged(string propertyName)
        {
            OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
        }
    
        /// <summary>
        /// If either key part is null, the result is a DBNull key rather than a key with one null
        /// part; for example, Application "_" with Name null yields the DBNull key.
        /// </summary>
        ObKey IOdbClass.GetPrimaryKey()
        {
			if ( _fld__Application == null  || _fld__Name == null
				 )
				return new Variable.PrimaryKey(nn_provider, System.DBNull.Value);

			return new Variable.PrimaryKey(nn_provider
				, _fld__Application					, _fld__Name					);
        }

        /// <summary>
        /// BeginLoadClass runs before the fields are filled, and the result is whatever
        /// EndLoadClass returns after it has been given the four state fields by ref.
        /// </summary>
        IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
        {
            OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
            return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state
                , ref nn_transaction, ref nn_provider, ref nn_cache);;
        }

        /// <summary>
        /// The false read fills the current field and the true read fills the original, so a
        /// freshly loaded object starts with both sets exactly as the serializer supplies them.
        /// </summary>
        protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
        {
			_fld__Application = (System.String) serInfo.GetValue("Application", false);
			_org__Application = (System.String) serInfo.GetValue("Application", true);
			
			_fld__Name = (System.String) serInfo.GetValue("Name", false);
			_org__Name = (System.String) serInfo.GetValue("Name", true);
			
			_fld__Value = (System.String) serInfo.GetValue("Value", false);
			_org__Value = (System.String) serInfo.GetValue("Value", true);
			
        }

        void IOdbView.LoadedDSData(GroupLoader loader)
        {
			nn_LoadedDSData(loader);
        }

        protected virtual void nn_LoadedDSData(GroupLoader loader)
        {
        }

        void IOdbView.SaveDSData(OdbSerializationSave serInfo)
        {
            OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
        }

        /// <summary>
        /// Each column is written with both its current and its original value.
        /// </summary>
        protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
        {
			serInfo.SetValue("Application"
				, this, _fld__Application, _org__Application, typeof(System.String));
			
			serInfo.SetValue("Name"
				, this, _fld__Name, _org__Name, typeof(System.String));
			
			serInfo.SetValue("Value"
				, this, _fld__Value, _org__Value, typeof(System.String));
			
        }

        /// <summary>
        /// nn_committed runs first, so a later undo returns to the values the object had at Create.
        /// For example: set Value to "3", Create, set Value to "4", then Leave with undo, and Value
        /// is "3" again.
        /// </summary>
        public virtual void Create(Transaction tran
                            , OdbDataProvider provider
                            , ObDataCache cache)
        {
			nn_committed ();
            OdbClassHelper.CreateClass(this, tran, provider, cache
                , ref nn_state, ref nn_provider, ref nn_cache);
        }

        void IOdbClass.Undelete()
        {
            OdbClassHelper.UndeleteClass(this, ref nn_state);
        }

        void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
        {
            OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider
                , ref nn_cache);
        }

        /// <summary>
        /// The derived hook runs before DeleteClass changes the state.
        /// </summary>
        public virtual void Delete()
        {
			nn_DeleteObject();
            OdbClassHelper.DeleteClass(this, ref nn_state);
        }

		/// <summary>
		/// Method that allows derived classes to add logic to the
		/// Delete function
		/// </summary>

		protected virtual void nn_DeleteObject()
		{
		}
		

        /// <summary>
        /// The helper's verification runs before the class's own length checks.
        /// </summary>
        void IOdbClass.BeginCommit()
        {
            OdbClassHelper.VerifyClass(this);
			nn_verifyData();
        }

		/// <summary>
		/// The checks run in the order Application, Name, Value, and the first failure throws. A
		/// 50-character Name passes, 51 characters throws LengthException("Name", 50), and null is
		/// skipped.
		/// </summary>
		protected virtual void nn_verifyData()
        {
			if ( Application != null && Application.Length > 50 )
					throw new LengthException("Application", 50);		
			if ( Name != null && Name.Length > 50 )
					throw new LengthException("Name", 50);		
			if ( Value != null && Value.Length > 4000 )
					throw new LengthException("Value", 4000);		
        }

        void IOdbClass.Join(Transaction tran)
        {
            OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
        }

        /// <summary>
        /// LeaveTransaction runs first; then either the originals are restored or the current
        /// values become the new originals.
        /// </summary>
        void IOdbClass.Leave(Transaction tran, bool undo)
        {
            OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
            if (undo)
                nn_undo();
            else
                nn_committed();
        }

        /// <summary>
        /// The key parts are restored too, so undoing a change to Name brings back the old key.
        /// </summary>
        protected virtual void nn_undo()
        {
			_fld__Application = _org__Application;
			_fld__Name = _org__Name;
			_fld__Value = _org__Value;
		}

        protected virtual void nn_committed()
        {
			_org__Application = _fld__Application;
			_org__Name = _fld__Name;
			_org__Value = _fld__Value;
        }

        ObKey IOdbClass.GetForeignKey(int index)
        {
            return nn_GetForeignKey(index);
        }

		ObKey IOdbClass.GetForeignKey(System.Type keyType)
        {
            return nn_GetForeignKey(keyType);
        }

		/// <summary>
		/// Variable has no foreign keys; both overloads return null for any argument.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
        {
			
            return null;
        }
		protected virtual ObKey nn_GetForeignKey(System.Type keyType)
        {
			
            return null;
        }

        #endregion methods

    }
}
