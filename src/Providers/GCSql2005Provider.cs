/*
 * A SQL Server 2005 data provider that implements all three marker interfaces, returns a
 * GCSql2005Builder for its statements, and holds a dictionary of dynamic field names and types.
 */
using System;
using System.Collections.Generic;

using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

namespace Telerik.Cms.Engine.Data.Providers
{
    public class GCSql2005Provider : SqlServer2005Provider, IDynamicINFields, IDynamicFields,IReverseConditionPriority
    {
        /// <summary>
        /// Stays null until a value is assigned; nothing here fills it.
        /// </summary>
        private Dictionary<string, Type> fields;

        public GCSql2005Provider(string connectionName) : base(connectionName) { }

        public override SQLBlockBuilder GetSQLBuilder()
        {
            return new GCSql2005Builder(this, this.GetConnection());
        }

        #region IDynamicFields Members

        public Dictionary<string, Type> Fields
        {
            get
            {
                return fields;
            }
            set
            {
                fields = value;
            }
        }

        #endregion
    }
}
