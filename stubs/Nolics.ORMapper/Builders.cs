// Replacement of the object mapper (a stand-in): the SQL statement builders. SQLBlockBuilder writes a
// query's SELECT (or the CALL of a procedure query) from the query-data row, with every table reference
// going through the virtual EmitTableName so that subclasses can alias tables. The SQL Server builders write
// what MariaDB runs in sql_mode=MSSQL: [bracketed] names, and LIMIT at the end where SQL Server says TOP.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.OdbClassManager;

namespace Nolics.ORMapper.DataProviders
{
    public enum SQLCommandTypes { Select, SelectQuery, Data }
    public enum SelectDirection { None, Both }

    /// <summary>The tables of a SELECT: the queried class and the links joined to it.</summary>
    public class SelectTableList
    {
        internal OdbClassInfo Root;
        internal readonly List<LinkInfo> Joins = new List<LinkInfo>();
    }

    public class SQLCommandEventArgs : EventArgs
    {
        public SQLCommandEventArgs(SQLCommandTypes type, IDbCommand command, OdbQueryInfo queryInfo) { }
    }

    public abstract class SQLBlockBuilder
    {
        public class StmtContext
        {
            internal StmtContext(OdbQueryInfo queryInfo, OdbClassInfo classInfo) { QueryInfo = queryInfo; ClassInfo = classInfo; }
            public OdbQueryInfo QueryInfo { get; private set; }
            public OdbClassInfo ClassInfo { get; private set; }
        }

        readonly SQLDataProvider provider;
        readonly Connection connection;
        readonly StringBuilder text = new StringBuilder();
        IDbCommand command;

        protected SQLBlockBuilder(SQLDataProvider provider, Connection con) { this.provider = provider; connection = con; }

        internal IDataReader Run(StmtContext context, DataRow queryData, int maxRows, string groupName) { return EmitQuery(context, queryData, maxRows, groupName); }
        internal void Release() { provider.ReleaseConnection(connection); }

        protected IDbCommand CurrentCommand { get { return command; } }
        protected void NewStatement() { text.Length = 0; command = connection.CreateCommand(); }
        protected void EmitText(string s) { text.Append(s); }
        protected IDataReader EndStatement(SQLCommandEventArgs args, DataRow queryData)
        {
            command.CommandText = text.ToString();
            return command.ExecuteReader();
        }

        string Parameter(int index, object value)
        {
            IDbDataParameter p = command.CreateParameter();
            p.ParameterName = "p" + index;
            p.Value = value;
            command.Parameters.Add(p);
            return ParameterMarker(p.ParameterName);
        }

        /// <summary>A name and a parameter as the dialect writes them in SQL text.</summary>
        protected virtual string Quote(string name) { return OdbClassInfo.Quote(name); }
        protected virtual string ParameterMarker(string name) { return "@" + name; }

        /// <summary>A plain query: SELECT ... WHERE (ANDed conditions) OR (...) for each OR group, ORDER BY, limit.
        /// A procedure query with a procedure name is a CALL with its parameters in declaration order.</summary>
        protected virtual IDataReader EmitQuery(StmtContext context, DataRow queryData, int maxRows, string groupName)
        {
            OdbQueryInfo qi = context.QueryInfo;
            NewStatement();
            if (qi.ProcedureName != null)
            {
                EmitText("CALL " + qi.ProcedureName + "(");
                EmitText(string.Join(", ", qi.Conditions.Select((c, i) => Parameter(i + 1, queryData[c.Field.EffectiveFieldName]))));
                EmitText(")");
                return EndStatement(new SQLCommandEventArgs(SQLCommandTypes.Select, command, qi), queryData);
            }
            // An ad-hoc query's conditions come from the query data: each OR opens a new set (-1 before the first OR).
            List<QueryConditionInfo> conditions = new List<QueryConditionInfo>();
            for (int i = 1, set = -1; queryData.Table.Columns.Contains("$cond_type" + i); i++)
            {
                if ((bool)queryData["$cond_or" + i]) set++;
                QueryConditionAttribute a = new QueryConditionAttribute((QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData["$cond_type" + i], true));
                a.ConditionSet = set;
                a.ConditionField = (string)queryData["$cond_property" + i];
                conditions.Add(new QueryConditionInfo { Condition = a });
            }
            EmitBeginQuery(context, queryData, maxRows, groupName);
            EmitSelect(context, conditions, maxRows, groupName);
            bool where = EmitWhereLimit(maxRows);
            for (int k = 0; k < conditions.Count; k++)
            {
                QueryConditionAttribute a = conditions[k].Condition;
                EmitText(k == 0 ? (where ? " AND ((" : " WHERE ((") : a.ConditionSet == conditions[k - 1].Condition.ConditionSet ? " AND " : ") OR (");
                EmitCondition(a, conditions[k].Field, qi, queryData, k + 1);
            }
            if (conditions.Count > 0) EmitText("))");
            EmitCustomWhere(context, where || conditions.Count > 0, queryData);
            string orderBy = (string)queryData["$orderBy"];
            if (!string.IsNullOrEmpty(orderBy)) EmitText(" ORDER BY " + orderBy);
            EmitEndQuery(context, queryData, maxRows, groupName);
            return EndStatement(new SQLCommandEventArgs(SQLCommandTypes.Select, command, qi), queryData);
        }

        protected virtual void EmitTableName(OdbClassInfo dbClassInfo) { EmitText(Quote(dbClassInfo.TableName)); }

        void EmitColumn(OdbClassInfo ci, ColumnInfo c, bool qualified)
        {
            if (qualified) { EmitTableName(ci.DeclaringClass(c.Value)); EmitText("."); }
            EmitText(Quote(c.Field));
        }

        /// <summary>Writes one condition on the value p{paramIndex} of the query data.
        /// A path through links ("Parent.LangID") becomes "(link columns) IN (SELECT key columns FROM linked table WHERE ...)",
        /// so it needs no join in FROM.</summary>
        protected void EmitCondition(QueryConditionAttribute condition, FieldValueAttribute field, OdbQueryInfo queryInfo, DataRow queryData, int paramIndex)
        {
            object value = queryData["p" + paramIndex];
            string[] path = condition.ConditionField.Split('.');
            OdbClassInfo ci = queryInfo.ClassInfo;
            for (int i = 0; i < path.Length - 1; i++)
            {
                LinkInfo l = QueryConditionAttribute.LinkOf(ci, path[i]);
                EmitText("(");
                for (int j = 0; j < l.Fields.Count; j++) { if (j > 0) EmitText(", "); EmitColumn(ci, l.Fields[j], i == 0); }
                EmitText(") IN (SELECT " + string.Join(", ", l.Target.Keys.Select(c => Quote(c.Field))) + " FROM ");
                EmitTableName(l.Target);
                EmitText(" WHERE ");
                ci = l.Target;
            }
            ColumnInfo col = ci.Column(path[path.Length - 1]);
            if (col == null) throw new ArgumentException(ci.ActualClass.Name + "." + path[path.Length - 1] + " is not a mapped property");
            EmitColumn(ci, col, path.Length == 1);
            QueryCondition op = condition.Condition;
            if (value is DBNull) value = null;
            if (op == QueryCondition.IsNull || value == null && op == QueryCondition.Equal) EmitText(" IS NULL");
            else if (op == QueryCondition.IsNotNull || value == null && op == QueryCondition.NotEqual) EmitText(" IS NOT NULL");
            else
            {
                string sqlOp = op == QueryCondition.NotEqual ? " <> " : op == QueryCondition.GreaterThan ? " > " : op == QueryCondition.GreaterThanOrEqual ? " >= "
                    : op == QueryCondition.LessThan ? " < " : op == QueryCondition.LessThanOrEqual ? " <= " : op == QueryCondition.Like ? " LIKE " : " = ";
                EmitText(sqlOp + Parameter(paramIndex, col.ToDb(value)));
            }
            EmitText(new string(')', path.Length - 1));
        }

        /// <summary>SQL Server writes TOP n here; the MariaDB dialect limits in EmitEndQuery instead.</summary>
        protected virtual void EmitSelectMax(StmtContext context, int maxRows) { }

        /// <summary>The column list of classInfo, each column qualified through EmitTableName.</summary>
        protected void EmitSelectTable(OdbQueryInfo queryInfo, OdbClassInfo classInfo, OdbClassInfo rootClassInfo, SelectTableList tables, string prefix, SelectDirection direction)
        {
            tables.Root = classInfo;
            bool first = true;
            foreach (ColumnInfo c in classInfo.Columns.GroupBy(c => c.Field).Select(g => g.First()))
            {
                if (!first) EmitText(", ");
                first = false;
                EmitColumn(classInfo, c, true);
            }
        }

        /// <summary>Joins the links of classInfo that belong to the group, so conditions may name their tables.
        /// Their objects are loaded by the group loader, so no columns are selected from them.</summary>
        protected void EmitRelatedTables(OdbQueryInfo queryInfo, OdbClassInfo classInfo, SelectTableList tables, string group)
        {
            if (group == null) return;
            tables.Joins.AddRange(classInfo.Links.Where(l => l.Target != null && l.Groups != null && l.Groups.Split(',').Any(g => g.Trim() == group)));
        }

        protected void EmitSelectFrom(StmtContext context, SelectTableList tables)
        {
            EmitTableName(tables.Root);
            foreach (LinkInfo l in tables.Joins)
            {
                EmitText(" LEFT JOIN ");
                EmitTableName(l.Target);
                EmitText(" ON ");
                for (int i = 0; i < l.Fields.Count; i++)
                {
                    if (i > 0) EmitText(" AND ");
                    EmitColumn(l.Target, l.Target.Keys[i], true);
                    EmitText(" = ");
                    EmitColumn(tables.Root, l.Fields[i], true);
                }
            }
        }

        protected virtual void EmitBeginQuery(StmtContext context, DataRow queryData, int maxRows, string groupName) { }
        protected virtual void EmitEndQuery(StmtContext context, DataRow queryData, int maxRows, string groupName) { if (maxRows > 0) EmitText(" LIMIT " + maxRows); }

        protected void EmitSelect(StmtContext context, List<QueryConditionInfo> conditions, int maxRows, string groupName)
        {
            EmitText("SELECT ");
            if (maxRows > 0) EmitSelectMax(context, maxRows);
            SelectTableList tables = new SelectTableList();
            EmitSelectTable(context.QueryInfo, context.ClassInfo, context.ClassInfo, tables, null, SelectDirection.None);
            EmitRelatedTables(context.QueryInfo, context.ClassInfo, tables, groupName);
            EmitText(" FROM ");
            EmitSelectFrom(context, tables);
        }

        /// <summary>Writes a WHERE that limits the rows, where a dialect needs one; true when it did (none here).</summary>
        protected virtual bool EmitWhereLimit(int maxRows) { return false; }
        /// <summary>A hook for conditions of a subclass' own; the base has none.</summary>
        protected virtual void EmitCustomWhere(StmtContext context, bool whereEmitted, DataRow queryData) { }
    }

    public class SqlServer2000StmtBuilder : SQLBlockBuilder { public SqlServer2000StmtBuilder(SqlServer2000Provider provider, Connection con) : base(provider, con) { } }
    public class SqlServer2005StmtBuilder : SQLBlockBuilder { public SqlServer2005StmtBuilder(SqlServer2005Provider provider, Connection con) : base(provider, con) { } }

    /// <summary>Oracle's builder: "UPPER-CASE" quoted names, ':' parameters, and the first maxRows rows of the
    /// ordered query kept by ROWNUM around it. (Its connection runs MariaDB's ORACLE sql_mode, see Connection.)</summary>
    public class OracleStmtBuilder : SQLBlockBuilder
    {
        public OracleStmtBuilder(OracleProvider provider, Connection con) : base(provider, con) { }
        protected string[] fNames;
        protected override string Quote(string name) { return "\"" + name.ToUpperInvariant() + "\""; }
        protected override string ParameterMarker(string name) { return ":" + name; }
        protected override void EmitBeginQuery(StmtContext context, DataRow queryData, int maxRows, string groupName) { if (maxRows > 0) EmitText("SELECT * FROM ("); }
        protected override void EmitEndQuery(StmtContext context, DataRow queryData, int maxRows, string groupName) { if (maxRows > 0) EmitText(") WHERE ROWNUM <= " + maxRows); }
    }
}
