/*
 * Plugs the same marker interfaces into a SQL Server 2000 provider, whose queries are built by a
 * GCSql2000Builder.
 */
using System;
using System.Collections.Generic;
using Nolics.ORMapper.DataProviders;
using Nolics.ORMapper.Base.OdbClassManager;
using Nolics.ORMapper.Base;

namespace Telerik.Cms.Engine.Data.Providers
{
    public class GCSql2000Provider : SqlServer2000Provider, IDynamicINFields, IDynamicFields, IReverseConditionPriority
    {
        Dictionary<string, Type> fields;

        public GCSql2000Provider(string connectionName)
            : base(connectionName)
        { }

        /// <summary>
        /// Each call creates a new GCSql2000Builder on a connection from GetConnection.
        /// </summary>
        public override SQLBlockBuilder GetSQLBuilder()
        {
            return new GCSql2000Builder(this, this.GetConnection());
        }

        #region IDynamicINFields Members

        public Dictionary<string, Type> Fields
        {
            get { return fields; }
            set { fields = value; }
        }

        #endregion
    }
}
