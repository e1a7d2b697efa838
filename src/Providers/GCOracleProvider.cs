/*
 * Builds Oracle SQL for content queries whose filters are rows of meta keys, joining one aliased
 * copy of the MetaData table per distinct key. GCOracleProvider hands out a GCOracleBuilder, and
 * its EmitQuery picks a query path by the interfaces the query class implements. The two dynamic
 * paths read the numbered $cond_type, $cond_or and $cond_property columns from the query row. They
 * then call SetSorting, emit SELECT and joins through EmitGCSelect, and emit the WHERE clause, an
 * optional sort-key filter, a ROWNUM limit and ORDER BY. The alias number keyCount, the two alias
 * flags read by EmitTableName and the sort fields are builder state shared by these calls, so
 * SetSorting must run before EmitGCSelect, and EmitGCSelect before the WHERE loop.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;

using Nolics.ORMapper.DataProviders;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.OdbClassManager;

namespace Telerik.Cms.Engine.Data.Providers
{
    /// <summary>
    /// ISite whose DesignMode always returns true, while every other member throws
    /// NotImplementedException, so a consumer may read only DesignMode.
    /// </summary>
    internal class TransactionSite : ISite
    {

        #region ISite Members

        public IComponent Component
        {
            get { throw new NotImplementedException(); }
        }

        public IContainer Container
        {
            get { throw new NotImplementedException(); }
        }

        public bool DesignMode
        {
            get { return true; }
        }

        public string Name
        {
            get
            { throw new NotImplementedException(); }
            set
            { throw new NotImplementedException(); }
        }

        #endregion

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Provider whose builder handles the three query kinds marked by the interfaces it implements;
    /// the Fields map it carries is read by the IN-list path to choose which condition fields may
    /// take an IN list.
    /// </summary>
    [Obsolete("This class is obsolete. Please use Telerik.DataAccess.GCOracleProvider, Telerik.DataAccess.OracleProvider instead.")]
    public class GCOracleProvider : OracleProvider, IDynamicINFields, IDynamicFields, IReverseConditionPriority
    {
        Dictionary<string, Type> fields;

        public GCOracleProvider(string connectionName)
            : base(connectionName)
        { }

        /// <summary>
        /// Each call creates a new GCOracleBuilder on a connection from GetConnection, so alias
        /// numbers and sort state belong to that builder.
        /// </summary>
        public override SQLBlockBuilder GetSQLBuilder()
        {
            return new GCOracleBuilder(this, this.GetConnection());
        }

        #region IDynamicINFields Members

        /// <summary>
        /// Null is allowed: the IN-list path then treats no condition field as an IN candidate.
        /// </summary>
        public Dictionary<string, Type> Fields
        {
            get { return fields; }
            set { fields = value; }
        }

        #endregion
    }

    public class GCOracleBuilder : OracleStmtBuilder
    {
        /// <summary>
        /// Number of the MetaData alias (T1, T2, ...) that EmitTableName writes; it is reset to 1
        /// before the select and again before the WHERE loop, so both passes count joins alike.
        /// </summary>
        int keyCount = 1;
        /// <summary>
        /// True when the sort key is one of the Key conditions or there are no Key conditions, so
        /// EmitGCSelect adds no extra join for sorting.
        /// </summary>
        bool isFilterSort;
        /// <summary>
        /// Alias number of the MetaData copy holding the sort key; it stays -1 until SetSorting or
        /// EmitGCSelect sets it.
        /// </summary>
        int sortIndex = -1;
        /// <summary>
        /// Marker interfaces that EmitQuery tests against the query class.
        /// </summary>
        Type dynFldType = typeof(IDynamicFields);
        Type dynINFldType = typeof(IDynamicINFields);
        Type revPriorityType = typeof(IReverseConditionPriority);
        /// <summary>
        /// When set, EmitTableName writes only the alias T{keyCount} for MetaData instead of its
        /// table name.
        /// </summary>
        bool emitAsAlias;
        /// <summary>
        /// When set, EmitTableName follows the MetaData table name with its alias once and then
        /// switches to alias-only mode.
        /// </summary>
        bool emitWithAlias;
        /// <summary>
        /// Count of Key conditions seen by SetSorting, up to and including the one that matches the
        /// sort key.
        /// </summary>
        int keyFields;
        /// <summary>
        /// MetaData value column chosen from the sort key's value type; when empty, ORDER BY falls
        /// back to the raw $orderBy text.
        /// </summary>
        string sortCol;
        string sortField;
        string sortDir;
        /// <summary>
        /// Query row kept for EmitGCSelect, which reads key values by position to skip the same
        /// repeated keys as the WHERE loop.
        /// </summary>
        DataRow _tempQueryData;
        GCOracleProvider provider;

        public GCOracleBuilder(GCOracleProvider provider, Connection con)
            : base(provider, con)
        {
            this.provider = provider;
        }

        /// <summary>
        /// The tests run in order, so a query class implementing more than one marker takes the
        /// IN-list path first, then the CntPrntID path, then reverse priority; any other class uses
        /// the base builder.
        /// </summary>
        protected override IDataReader EmitQuery(StmtContext context, DataRow queryData, int maxRows, string groupName)
        {
            if (dynINFldType.IsAssignableFrom(context.QueryInfo.QueryClass))
                return EmitGCSqlINStatementQuery(context, queryData, maxRows, groupName);
            if (dynFldType.IsAssignableFrom(context.QueryInfo.QueryClass))
                return EmitGCQuery(context, queryData, maxRows, groupName);
            if (revPriorityType.IsAssignableFrom(context.QueryInfo.QueryClass))
                return EmitReversePriorityQuery(context, queryData, maxRows, groupName);
            return base.EmitQuery(context, queryData, maxRows, groupName);
        }

        /// <summary>
        /// Same flow as EmitGCQuery, but any condition field listed in the provider's Fields map,
        /// not only CntPrntID, may become an IN list.
        /// </summary>
        IDataReader EmitGCSqlINStatementQuery(StmtContext context, DataRow queryData, int maxRows, string groupName)
        {
            int lastSet = -1;
            List<QueryConditionInfo> conditions = new List<QueryConditionInfo>();
            // Conditions come from the columns $cond_type1, $cond_type2, ..., and the loop stops
            // at the first missing number.
            for (int i = 1; queryData.Table.Columns.Contains(string.Format("$cond_type{0}", i)); ++i)
            {
                QueryConditionInfo qci = new QueryConditionInfo();
                conditions.Add(qci);

                qci.Condition = new QueryConditionAttribute((QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData[string.Format("$cond_type{0}", i)], true));
                // Each true $cond_or flag starts a new OR set, while conditions before the first
                // one keep set -1 and are ANDed; for example, flags false, true, false, true give
                // sets -1, 0, 0, 1.
                if (i > 0 && (bool)queryData[string.Format("$cond_or{0}", i)])
                    lastSet++;
                qci.Condition.ConditionSet = lastSet;
                qci.Condition.ConditionField = (string)queryData[string.Format("$cond_property{0}", i)];
            }
            SetSorting(conditions, queryData);
            // SetSorting has already run, so EmitGCSelect can read sortField and isFilterSort to
            // decide on the extra sort join.
            NewStatement();
            _tempQueryData = queryData;
            // Aliases are numbered from T1 for each query, also on a reused builder.
            keyCount = 1;
            EmitGCSelect(context, conditions, maxRows, groupName);

            // Reset so the WHERE pass numbers aliases in step with the joins just emitted.
            keyCount = 1;
            bool firstKey = true, where = false;
            // Conditions are written against the aliases, not the table names.
            emitAsAlias = true;
            bool whereWithoutEnding = true;
            string lastKey = string.Empty;
            for (int i = 0; i < conditions.Count; ++i)
            {
                QueryConditionInfo qci = conditions[i], prevQci, nextQci;
                if (i > 0)
                    prevQci = conditions[i - 1];
                else
                    prevQci = null;
                if (i + 1 < conditions.Count)
                    nextQci = conditions[i + 1];
                else
                    nextQci = null;
                if (qci.Condition.ConditionField == "Key")
                {
                    // A Key that repeats the previous key value inside an OR run is skipped,
                    // exactly as in EmitGCSelect, which emitted no join for it, so keyCount stays
                    // on the shared alias; column i*4+3 of the row is read as that key's value.
                    if (lastKey == (string)queryData[i * 4 + 3] && prevQci != null && prevQci.Condition.ConditionSet >= 0 &&
                        nextQci != null && nextQci.Condition.ConditionSet >= 0)
                        continue;
                    lastKey = (string)queryData[i * 4 + 3];
                    // The first Key uses T1 from the FROM clause, and each later distinct Key
                    // moves to the next joined alias.
                    if (firstKey)
                        firstKey = false;
                    else
                        keyCount++;
                }
                // A false whereWithoutEnding records one extra open parenthesis, which the sort
                // and cleanup steps close; for example, sets -1, -1 give ' WHERE ( (' c1 ' AND '
                // c2 ' ) ) '.
                if (qci.Condition.ConditionSet == -1)
                {
                    if (where)
                    {
                        if (prevQci != null && prevQci.Condition.ConditionSet == 0 &&
                            nextQci != null && nextQci.Condition.ConditionSet == -1)
                        {
                            EmitText(") AND ");
                            whereWithoutEnding = true;
                        }
                        else
                        {
                            EmitText(" AND ");
                        }
                    }
                    else
                    {
                        // When the next condition opens OR set 0, a third parenthesis is opened so
                        // that the group can later be closed on its own.
                        if (nextQci != null && nextQci.Condition.ConditionSet == 0)
                        {
                            EmitText(" WHERE ( ( (");
                            whereWithoutEnding = false;
                        }
                        else
                        {
                            EmitText(" WHERE ( (");
                        }
                        where = true;
                    }
                }
                else if (qci.Condition.ConditionSet >= 0)
                {
                    // Entering an OR run after ANDed conditions opens a group, and later
                    // conditions in the run join with OR whatever their set.
                    if (where && lastSet == -1)
                    {
                        EmitText(" AND (");
                        whereWithoutEnding = false;
                    }
                    else if (where)
                        EmitText(" OR ");
                    else
                        EmitText(" AND ");
                }
                string fieldName = qci.Condition.ConditionField;

                Dictionary<string, Type> fields = ((IDynamicINFields)provider).Fields;
                // Only fields listed in the provider's map are IN candidates, and a dotted name
                // keeps its last segment, so 'A.B' gives column B.
                if (fields != null && fields.ContainsKey(fieldName))
                {
                    if (fieldName.IndexOf('.') > -1)
                    {
                        string[] temp = fieldName.Split('.');
                        fieldName = temp[temp.Length - 1];
                    }
                    object value;
                    // The value comes from the field's effective name when a field is known, and
                    // otherwise from the positional parameter column p1, p2, ...
                    if (qci.Field != null)
                        value = queryData[qci.Field.EffectiveFieldName];
                    else
                        value = queryData["p" + (i + 1)];
                    if (value is Guid)  // if guid id query - EmitCondition
                    {
                        EmitCondition(qci.Condition, qci.Field, context.QueryInfo, queryData, i + 1);
                    }
                    // Only an Equal condition holds an IN list; any other compares its value as it is.
                    else if (value is String && value.ToString().Trim('\'').IndexOf('\'') < 0 || qci.Condition.Condition != QueryCondition.Equal)
                    {
                        // A single quoted string such as 'a' trims to a, has no inner quote and
                        // stays a plain condition, while 'a','b' trims to a','b and becomes an IN
                        // list.
                        EmitCondition(qci.Condition, qci.Field, context.QueryInfo, queryData, i + 1);
                    }
                    else
                    {
                        // The column is qualified by its declaring table (the alias, for MetaData)
                        // and upper-cased; AddInParameters gets the current command and the ':'
                        // prefix, and its result fills the IN ( ... ) list.
                        OdbClassInfo dbci = qci.Condition.TargetClass(context.QueryInfo.ClassInfo);
                        FieldValueAttribute fieldAttrib = qci.Condition.ConditionFieldInfo(context.QueryInfo.ClassInfo);
                        EmitTableName(dbci.DeclaringClass(fieldAttrib));
                        EmitText(".\"" + fieldName.ToUpper() + "\" IN (" + NolicsProvidersHelper.AddInParameters(CurrentCommand, value, ":") + ") ");
                    }

                }
                else
                {
                    EmitCondition(qci.Condition, qci.Field, context.QueryInfo, queryData, i + 1);
                }
                // Records the set of this emitted condition for the next AND/OR choice; skipped
                // Keys leave it unchanged.
                lastSet = qci.Condition.ConditionSet;
            }

            #region SORTING
            // Skipped when the sort key matched a Key condition after the first; otherwise the
            // KEYVALUE test pins alias T{sortIndex} to the sort key, which is either the extra
            // join or T1.
            if (!string.IsNullOrEmpty(sortField))
                if (!isFilterSort || keyFields <= 1)
                {
                    // An open OR group is closed first, so the sort key holds for every row.
                    if (!whereWithoutEnding)
                    {
                        EmitText(" )");
                        whereWithoutEnding = true;
                    }
                    // With no condition before it, the sort key opens the WHERE clause.
                    EmitText(where ? " AND T" : " WHERE ( ( T");
                    where = true;
                    EmitText(sortIndex.ToString());
                    EmitText(".\"KEYVALUE\"" + " = '");
                    EmitText(sortField);
                    EmitText("'");
                }
            #endregion
            #region Clean up where
            // Closes the two or three parentheses opened together with WHERE.
            if (where)
            {
                if (whereWithoutEnding)
                    EmitText(" ) ) ");
                else
                    EmitText(" ) ) ) ");
            }
            #endregion
            fNames = null;
            // The ROWNUM limit follows the closed WHERE group, so maxRows 10 adds ' AND ROWNUM <=
            // 10' after conditions or ' WHERE ROWNUM <= 10' without them.
            if (maxRows > 0)
            {
                string and = where ? "AND" : "WHERE";
                EmitText(String.Format(" {0} ROWNUM <= {1}", and, maxRows.ToString()));
            }
            #region ORDER BY
            // A typed sort column orders by that MetaData alias, for example T3."DateTimeValue"
            // DESC; otherwise the $orderBy text is emitted unchanged.
            if (!string.IsNullOrEmpty(sortCol))
            {
                EmitText("ORDER BY T");
                EmitText(sortIndex.ToString());
                EmitText(".\"");
                EmitText(sortCol);
                EmitText("\" ");
                if (!string.IsNullOrEmpty(sortDir))
                    EmitText(sortDir);
            }
            else
            {
                string orderby = (string)queryData["$orderBy"];
                if (!string.IsNullOrEmpty(orderby))
                {
                    EmitText(" ORDER BY ");
                    EmitText(orderby);
                }
            }
            #endregion
            // EndStatement finishes the statement and returns the reader, with the event args
            // marking it as a data command.
            SQLCommandEventArgs eventArgs = null;
            if (queryData != null)
            {
                eventArgs = new SQLCommandEventArgs(SQLCommandTypes.Data, CurrentCommand, context.QueryInfo);
            }
            return EndStatement(eventArgs, queryData);
        }

        /// <summary>
        /// Same flow as the IN-list path, except that only a CntPrntID condition can become an IN
        /// list, whatever its condition type.
        /// </summary>
        IDataReader EmitGCQuery(StmtContext context, DataRow queryData, int maxRows, string groupName)
        {
            int lastSet = -1;
            List<QueryConditionInfo> conditions = new List<QueryConditionInfo>();
            for (int i = 1; queryData.Table.Columns.Contains(string.Format("$cond_type{0}", i)); ++i)
            {
                QueryConditionInfo qci = new QueryConditionInfo();
                conditions.Add(qci);

                qci.Condition = new QueryConditionAttribute((QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData[string.Format("$cond_type{0}", i)], true));
                if (i > 0 && (bool)queryData[string.Format("$cond_or{0}", i)])
                    lastSet++;
                qci.Condition.ConditionSet = lastSet;
                qci.Condition.ConditionField = (string)queryData[string.Format("$cond_property{0}", i)];
            }
            SetSorting(conditions, queryData);
            NewStatement();
            _tempQueryData = queryData;
            // Aliases are numbered from T1 for each query, also on a reused builder.
            keyCount = 1;
            EmitGCSelect(context, conditions, maxRows, groupName);

            keyCount = 1;
            bool firstKey = true, where = false;
            emitAsAlias = true;
            bool whereWithoutEnding = true;
            string lastKey = string.Empty;
            for (int i = 0; i < conditions.Count; ++i)
            {
                QueryConditionInfo qci = conditions[i], prevQci, nextQci;
                if (i > 0)
                    prevQci = conditions[i - 1];
                else
                    prevQci = null;
                if (i + 1 < conditions.Count)
                    nextQci = conditions[i + 1];
                else
                    nextQci = null;
                if (qci.Condition.ConditionField == "Key")
                {
                    if (lastKey == (string)queryData[i * 4 + 3] && prevQci != null && prevQci.Condition.ConditionSet >= 0 &&
                        nextQci != null && nextQci.Condition.ConditionSet >= 0)
                        continue;
                    lastKey = (string)queryData[i * 4 + 3];
                    if (firstKey)
                        firstKey = false;
                    else
                        keyCount++;
                }
                if (qci.Condition.ConditionSet == -1)
                {
                    if (where)
                    {
                        if (prevQci != null && prevQci.Condition.ConditionSet == 0 &&
                            nextQci != null && nextQci.Condition.ConditionSet == -1)
                        {
                            EmitText(") AND ");
                            whereWithoutEnding = true;
                        }
                        else
                        {
                            EmitText(" AND ");
                        }
                    }
                    else
                    {
                        if (nextQci != null && nextQci.Condition.ConditionSet == 0)
                        {
                            EmitText(" WHERE ( ( (");
                            whereWithoutEnding = false;
                        }
                        else
                        {
                            EmitText(" WHERE ( (");
                        }
                        where = true;
                    }
                }
                else if (qci.Condition.ConditionSet >= 0)
                {
                    if (where && lastSet == -1)
                    {
                        EmitText(" AND (");
                        whereWithoutEnding = false;
                    }
                    else if (where)
                        EmitText(" OR ");
                    else
                        EmitText(" AND ");
                }
                // A Guid value goes through EmitCondition, and any other value is expanded into
                // parameters inside CNTPRNTID IN ( ... ).
                if (qci.Condition.ConditionField == "CntPrntID")
                {
                    object value;
                    if (qci.Field != null)
                        value = queryData[qci.Field.EffectiveFieldName];
                    else
                        value = queryData["p" + (i + 1)];
                    if (value is Guid)  // if guid id query - EmitCondition
                    {
                        EmitCondition(qci.Condition, qci.Field, context.QueryInfo, queryData, i + 1);
                    }
                    else
                    {
                        OdbClassInfo dbci = qci.Condition.TargetClass(context.QueryInfo.ClassInfo);
                        FieldValueAttribute fieldAttrib = qci.Condition.ConditionFieldInfo(context.QueryInfo.ClassInfo);
                        EmitTableName(dbci.DeclaringClass(fieldAttrib));
                        EmitText(".\"CNTPRNTID\" IN (" + NolicsProvidersHelper.AddInParameters(CurrentCommand, value, ":") + ") ");
                    }

                }
                else
                {
                    EmitCondition(qci.Condition, qci.Field, context.QueryInfo, queryData, i + 1);
                }
                lastSet = qci.Condition.ConditionSet;
            }

            #region SORTING
            if (!string.IsNullOrEmpty(sortField))
                if (!isFilterSort || keyFields <= 1)
                {
                    // With no condition before it, the sort key opens the WHERE clause.
                    EmitText(where ? " AND T" : " WHERE ( ( T");
                    where = true;
                    EmitText(sortIndex.ToString());
                    EmitText(".\"KEYVALUE\"" + " = '");
                    EmitText(sortField);
                    EmitText("'");
                }
            #endregion
            #region Clean up where
            if (where)
            {
                if (whereWithoutEnding)
                    EmitText(" ) ) ");
                else
                    EmitText(" ) ) ) ");
            }
            #endregion
            fNames = null;
            if (maxRows > 0)
            {
                string and = where ? "AND" : "WHERE";
                EmitText(String.Format(" {0} ROWNUM <= {1}", and, maxRows.ToString()));
            }
            #region ORDER BY
            // Here both the column and the direction are upper-cased, for example T2."SHORTTEXT"
            // DESC.
            if (!string.IsNullOrEmpty(sortCol))
            {
                EmitText("ORDER BY T");
                EmitText(sortIndex.ToString());
                EmitText(".");
                EmitText("\"");
                EmitText(sortCol.ToUpper());
                EmitText("\" ");
                if (!string.IsNullOrEmpty(sortDir))
                    EmitText(sortDir.ToUpper());
            }
            else
            {
                #region QueryBuilders OrderBy
                string orderby = (string)queryData["$orderBy"];
                if (!string.IsNullOrEmpty(orderby))
                {
                    EmitText(" ORDER BY ");
                    EmitText(orderby);
                }
                #endregion
            }
            #endregion
            SQLCommandEventArgs eventArgs = null;
            if (queryData != null)
            {
                eventArgs = new SQLCommandEventArgs(SQLCommandTypes.Data, CurrentCommand, context.QueryInfo);
            }
            return EndStatement(eventArgs, queryData);
        }

        /// <summary>
        /// OR binds tighter than AND here: a condition in a new set is ORed with the one before it,
        /// and one in the same set closes a group and ANDs; for example, sets 0, 0, 1 give ' WHERE
        /// ( (' c1 ' ) AND ( ' c2 ' OR ' c3 ' ) ) '.
        /// </summary>
        IDataReader EmitReversePriorityQuery(StmtContext context, DataRow queryData, int maxRows, string groupName)
        {
            NewStatement();

            OdbQueryInfo dbci = context.QueryInfo;
            List<QueryConditionInfo> conditions = new List<QueryConditionInfo>();
            // Procedure queries take their conditions, their row limit (when none is passed) and
            // their ordering from the query info; other queries parse the numbered columns, with
            // sets starting at 0.
            if (dbci.IsProcedureQuery)
            {
                if (maxRows == 0)
                    maxRows = dbci.MaxRows;
                if (dbci.Conditions != null)
                    conditions.AddRange(dbci.Conditions);
            }
            else
            {
                int lastSet = 0;
                for (int i = 1; queryData.Table.Columns.Contains(string.Format("$cond_type{0}", i)); ++i)
                {
                    QueryConditionInfo qci = new QueryConditionInfo();
                    conditions.Add(qci);

                    qci.Condition = new QueryConditionAttribute((QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData[string.Format("$cond_type{0}", i)], true));
                    if (i > 0 && (bool)queryData[string.Format("$cond_or{0}", i)])
                        lastSet++;
                    qci.Condition.ConditionSet = lastSet;
                    qci.Condition.ConditionField = (string)queryData[string.Format("$cond_property{0}", i)];
                }
            }

            EmitBeginQuery(context, queryData, maxRows, groupName);
            {
                EmitSelect(context, conditions, maxRows, groupName);
                // EmitWhereLimit reports whether a WHERE has already been written, so the first
                // condition opens with AND instead.
                bool where = EmitWhereLimit(maxRows);
                int lastSet = -1;
                int prop = 0;
                foreach (QueryConditionInfo qci in conditions)
                {
                    if (lastSet == -1)
                    {
                        if (where)
                            EmitText(" AND ( (");
                        else
                            EmitText(" WHERE ( (");
                    }
                    else if (qci.Condition.ConditionSet != lastSet)
                    {
                        EmitText(" OR ");
                    }
                    else
                    {
                        EmitText(" ) AND ( ");
                    }
                    lastSet = qci.Condition.ConditionSet;
                    // prop numbers the condition parameters from 1 in list order.
                    EmitCondition(qci.Condition, qci.Field, dbci, queryData, ++prop);
                }
                if (lastSet != -1)
                    EmitText(" ) ) ");
                EmitCustomWhere(context, where, queryData);
                #region QueryBuilders OrderBy
                if (dbci.IsProcedureQuery)
                {
                    if (dbci.OrderBy != null)
                    {
                        EmitText(" ORDER BY ");
                        EmitText(dbci.OrderBy);
                    }
                }
                else
                {
                    string orderby = (string)queryData["$orderBy"];
                    if (!string.IsNullOrEmpty(orderby))
                    {
                        EmitText(" ORDER BY ");
                        EmitText(orderby);
                    }
                }
                #endregion
                EmitEndQuery(context, queryData, maxRows, groupName);
                return EndStatement(queryData != null ? new SQLCommandEventArgs(SQLCommandTypes.Data, CurrentCommand, dbci) : null, queryData);
            }
        }
        /// <summary>
        /// Emits SELECT, the columns and FROM with MetaData as T1, then one INNER JOIN per distinct
        /// Key after the first, plus one more for a sort key that no Key condition filters; for
        /// example, two distinct Keys and such a sort give T1, T2 and T3, with sortIndex 3.
        /// </summary>
        void EmitGCSelect(StmtContext context, List<QueryConditionInfo> conditions, int maxRows, string group)
        {
            EmitText("SELECT ");
            if (maxRows > 0)
                EmitSelectMax(context, maxRows);
            // Select columns of MetaData are qualified with T1, while related tables keep their
            // names.
            emitAsAlias = true;
            SelectTableList tables = new SelectTableList();
            EmitSelectTable(context.QueryInfo, context.ClassInfo, context.ClassInfo, tables, null, SelectDirection.Both);
            emitAsAlias = false;
            EmitRelatedTables(context.QueryInfo, context.ClassInfo, tables, group);
            EmitText("\n    FROM ");
            // FROM writes the MetaData table once followed by ' T1', after which EmitTableName
            // switches to alias mode.
            emitWithAlias = true;
            EmitSelectFrom(context, tables);
            emitAsAlias = false;

            bool firstKey = true;
            string lastKey = string.Empty;
            for (int i = 0; i < conditions.Count; ++i)
            {
                QueryConditionInfo qci = conditions[i], prevQci, nextQci;
                if (i > 0)
                    prevQci = conditions[i - 1];
                else
                    prevQci = null;
                if (i + 1 < conditions.Count)
                    nextQci = conditions[i + 1];
                else
                    nextQci = null;
                if (qci.Condition.ConditionField == "Key")
                {
                    if (lastKey == (string)_tempQueryData[i * 4 + 3] && prevQci != null && prevQci.Condition.ConditionSet >= 0 &&
                        nextQci != null && nextQci.Condition.ConditionSet >= 0)
                        continue;
                    lastKey = (string)_tempQueryData[i * 4 + 3];
                }
                if (qci.Condition.ConditionField == "Key")
                {
                    if (!firstKey)
                        EmitJoin(context.ClassInfo);
                    else
                        firstKey = false;
                }
            }
            #region FilterSort
            if (!string.IsNullOrEmpty(sortField) && !isFilterSort)
            {
                EmitJoin(context.ClassInfo);
                sortIndex = keyCount;
            }
            #endregion
        }

        /// <summary>
        /// Joins a new MetaData copy under the next alias, so that each alias row shares T1's
        /// APPLICATION, CONTENTID and LANGID.
        /// </summary>
        void EmitJoin(OdbClassInfo classInfo)
        {
            keyCount++;
            string sKeyCount = keyCount.ToString();
            EmitText(" INNER JOIN ");
            // These flags make EmitTableName write the table name plus ' Tn', after which it
            // leaves alias-only mode on.
            emitAsAlias = false;
            emitWithAlias = true;
            EmitTableName(classInfo);
            EmitText(" ON (T1.\"APPLICATION\" = T" + sKeyCount + ".\"APPLICATION\"" + " AND T1.\"CONTENTID\" = T" + sKeyCount + ".\"CONTENTID\"" + " AND T1.\"LANGID\" = T" + sKeyCount + ".\"LANGID\")");
        }

        /// <summary>
        /// Only the MetaData class is aliased; every other class passes to the base unchanged.
        /// </summary>
        protected override void EmitTableName(OdbClassInfo dbClassInfo)
        {
            if (emitAsAlias && dbClassInfo.ActualClass == typeof(MetaData))
            {
                EmitText("T");
                EmitText(keyCount.ToString());
                return;
            }
            base.EmitTableName(dbClassInfo);
            if (emitWithAlias && dbClassInfo.ActualClass == typeof(MetaData))
            {
                EmitText(" T");
                EmitText(keyCount.ToString());
                emitWithAlias = false;
                emitAsAlias = true;
            }
        }

        /// <summary>
        /// Splits $orderBy at its first space, so 'Title DESC' gives sortField Title and sortDir
        /// DESC; a name that is not among the provider's meta keys in ContentManager clears both,
        /// leaving sortCol empty so that the raw text is used.
        /// </summary>
        void SetSorting(List<QueryConditionInfo> conditions, DataRow queryData)
        {
            // A reused builder starts each query with no sort.
            sortField = sortCol = sortDir = string.Empty;
            isFilterSort = false;
            string orderBy = (string)queryData["$orderBy"];
            if (!string.IsNullOrEmpty(orderBy))
            {
                sortField = orderBy.Trim();
                int idx = sortField.IndexOf(' ');
                if (idx > -1)
                {
                    sortDir = sortField.Substring(idx + 1);
                    sortField = sortField.Substring(0, idx);
                }
                if (!ContentManager.Providers[provider.Name].MetaKeys.ContainsKey(sortField))
                {
                    sortField = string.Empty;
                    sortDir = string.Empty;
                    return;
                }
                IMetaInfo info = null;
                keyFields = 0;
                // Counts Key conditions until one whose parameter p{i+1} names the sort key; its
                // ordinal is then its alias number, so no extra join is needed.
                for (int i = 0; i < conditions.Count; ++i)
                {
                    QueryConditionInfo qci = conditions[i];
                    if (qci.Condition.ConditionField == "Key")
                    {
                        keyFields++;
                        string fieldName = (string)queryData["p" + (i + 1)];
                        if (sortField == fieldName)
                        {
                            isFilterSort = true;
                            sortIndex = keyFields;
                            info = ContentManager.Providers[provider.Name].MetaKeys[sortField];
                            break;
                        }
                    }

                }
                // With no Key conditions, the sort reads T1 directly.
                if (keyFields == 0)
                {
                    isFilterSort = true;
                    sortIndex = 1;
                }
                if (info == null)
                    info = ContentManager.Providers[provider.Name].MetaKeys[sortField];
                // Maps the key's value type to the MetaData column to order by; any other type
                // leaves sortCol empty.
                switch (info.ValueType)
                {
                    case MetaValueTypes.DateTime:
                        this.sortCol = "DateTimeValue";
                        break;

                    case MetaValueTypes.ShortText:
                        this.sortCol = "ShortText";
                        break;

                    case MetaValueTypes.Text:
                        this.sortCol = "LongText";
                        break;

                    case MetaValueTypes.Number:
                        this.sortCol = "IntegerValue";
                        break;

                    case MetaValueTypes.Float:
                        this.sortCol = "FloatValue";
                        break;
                }
            }
        }
    }
}
