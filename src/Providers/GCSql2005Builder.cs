/*
 * Builds SQL Server SELECT statements for content queries, choosing a custom builder by which
 * marker interfaces the query class implements and otherwise falling back to the base builder. The
 * two meta-data builders decode the conditions packed into the query DataRow and emit a SELECT
 * whose FROM clause self-joins the MetaData table once per distinct Key condition under aliases
 * T1, T2 and so on. They then walk the conditions again to emit a nested WHERE clause and an ORDER
 * BY. Both walks must skip the same conditions, so that keyCount gives the same alias number in
 * the joins and in the conditions that refer to them. SetSorting resolves a meta-key sort first,
 * and EmitGCSelect may then add one more join; instance fields carry this alias and sort state
 * between the methods and are reset at the start of each query. The reverse-priority builder emits
 * a plain WHERE in which conditions of one set become separate AND groups and a change of set
 * emits OR.
 */
using System;
using Nolics.ORMapper.DataProviders;
using System.Data;
using Nolics.ORMapper.Base;
using System.Data.Common;
using Telerik.Cms.Engine.Caching;
using Nolics.ORMapper.Base.OdbClassManager;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Telerik.Cms.Engine.Data.Providers
{
    /// <summary>
    /// The GCSql2005Builder is used on the GCSql2005 data provider when creating SQL queries.
    /// </summary>
    public class GCSql2005Builder : SqlServer2005StmtBuilder
    {
        /// <summary>
        /// Number of the MetaData alias in use; EmitTableName writes T plus this value, and
        /// EmitJoin increments it before declaring each new alias, so the first table is T1.
        /// </summary>
        private int keyCount = 1;
        /// <summary>
        /// True when the sort key needs no join of its own: either a Key condition names it, or the
        /// query has no Key condition and T1 is sorted directly. When false, EmitGCSelect adds a
        /// join for the sort key.
        /// </summary>
        private bool isFilterSort;
        /// <summary>
        /// When set, EmitTableName writes the alias T&lt;keyCount&gt; in place of the MetaData
        /// table name.
        /// </summary>
        private bool emitAsAlias;
        /// <summary>
        /// When set, the next MetaData table name is followed by AS T&lt;keyCount&gt;;
        /// EmitTableName then clears it and switches to alias mode, so the alias is declared once.
        /// </summary>
        private bool emitWithAlias;
        /// <summary>
        /// Counts Key conditions in SetSorting up to and including the one matching the sort key; a
        /// value of 0 or 1 lets the WHERE clause add the KeyValue test for the sort alias.
        /// </summary>
        private int keyFields;
        /// <summary>
        /// Alias number the ORDER BY uses; SetSorting sets it for a filter sort, and EmitGCSelect
        /// sets it to the extra join otherwise.
        /// </summary>
        private int sortIndex = -1;
        /// <summary>
        /// Value column chosen from the meta key's value type, e.g. DateTimeValue for DateTime;
        /// when empty, the raw $orderBy text is emitted instead.
        /// </summary>
        private string sortCol;
        /// <summary>
        /// Meta key to sort on, taken from $orderBy before the first space and kept only if the
        /// provider lists it among its meta keys.
        /// </summary>
        private string sortField;
        /// <summary>
        /// Text after the first space of $orderBy, emitted as is after the ORDER BY column.
        /// </summary>
        private string sortDir;
        /// <summary>
        /// Query row kept so that EmitGCSelect, which takes no row parameter, can read the Key
        /// values when deciding which joins to emit.
        /// </summary>
        private DataRow _tempQueryData;

        /// <summary>
        /// Its Name selects the provider's meta keys in SetSorting, and the IN path casts it to
        /// IDynamicINFields to get the field map.
        /// </summary>
        private GCSql2005Provider provider;
        /// <summary>
        /// Marker interfaces tested against the query class in EmitQuery.
        /// </summary>
        private readonly Type dynFldType = typeof(IDynamicFields);
        private readonly Type dynINFldType = typeof(IDynamicINFields);
        private readonly Type revPriorityType = typeof(IReverseConditionPriority);

        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="con"></param>
        public GCSql2005Builder(GCSql2005Provider provider, Connection con) : base(provider, con) 
        {
            this.provider = provider;
        }

		/// <summary>
		/// GC classes can use priority for query conditions, meaning that you can "pinpoint" what condition has priority at every next condition in the query.
        /// In the databse, the WHERE conditions are built in a hierarchical way, with the last condition in the query geting the highest priority and 
        /// each previous condition having less priority and so on. This class allows you to change this "priority" or have the conditions being built
        /// the "normal" way, with the first condition in the query getting the highest priority and each next condition having less priority and so on.
		/// </summary>
        protected override IDataReader EmitQuery(StmtContext context, DataRow queryData, int maxRows, string groupName)
        {
            // Tested first, so a class implementing both dynamic interfaces, as MetaDataQuery
            // does, takes the IN-list path.
            if (dynINFldType.IsAssignableFrom(context.QueryInfo.QueryClass))
            {
                return EmitGCSqlINStatementQuery(context, queryData, maxRows, groupName);
            }
            else if (dynFldType.IsAssignableFrom(context.QueryInfo.QueryClass))
            {
                return EmitGCQuery(context, queryData, maxRows, groupName);
            }
            else if (revPriorityType.IsAssignableFrom(context.QueryInfo.QueryClass))
            {
                return EmitReversePriorityQuery(context, queryData, maxRows, groupName);
            }
            else
            {
                // Any other query class gets the standard statement.
                return base.EmitQuery(context, queryData, maxRows, groupName);
            }
        }


        /// <summary>
        /// Builds a meta-data query in which an Equal condition on a field listed in the provider's
        /// IDynamicINFields map can expand to an SQL IN list; otherwise it emits the same joins,
        /// WHERE nesting and sort handling as EmitGCQuery.
        /// </summary>
        private IDataReader EmitGCSqlINStatementQuery(StmtContext context, DataRow queryData, int maxRows, string groupName)
        {
            int lastConditionSet = -1;
            int i;

            var conditions = new List<QueryConditionInfo>();

            // Conditions are packed into the row as $cond_type1, $cond_or1, $cond_property1 and so
            // on; the loop stops at the first missing index, so the numbering must have no gaps.
            for (i = 1; queryData.Table.Columns.Contains(string.Format("$cond_type{0}", i)); i++)
            {
                var condInfo = new QueryConditionInfo();
                conditions.Add(condInfo);

                // Enum.Parse ignores case here; an unknown condition name throws
                // ArgumentException.
                condInfo.Condition = new QueryConditionAttribute((QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData[string.Format("$cond_type{0}", i)], true));
                // ConditionSet starts at -1 and each condition flagged as OR raises it by one.
                // Conditions before the first OR therefore get -1 (plain AND), and later ones get
                // 0, 1 and so on: flags false, true, false, true give -1, 0, 0, 1.
                if (i > 0 && (bool)queryData[string.Format("$cond_or{0}", i)])
                {
                    lastConditionSet++;
                }
                condInfo.Condition.ConditionSet = lastConditionSet;
                condInfo.Condition.ConditionField = (string)queryData[string.Format("$cond_property{0}", i)];
            }

            // Must run before EmitGCSelect, which reads sortField and isFilterSort to decide on
            // the extra sort join.
            SetSorting(conditions, queryData);

            NewStatement();
            // Set before EmitGCSelect, which reads the Key values from this field.
            _tempQueryData = queryData;

            // Aliases are numbered from T1 for each query, also on a reused builder.
            keyCount = 1;
            EmitGCSelect(context, conditions, maxRows, groupName);

            // EmitGCSelect advanced keyCount through the joins; this reset lets the WHERE walk
            // reassign T1, T2 and so on in the same order the joins declared them.
            keyCount = 1;

            // emittedFirst keeps the first Key on T1, and firstClosed records that WHERE has been
            // emitted. rspClosed is false while an OR group's extra parenthesis is open, and it
            // decides how many parentheses are closed at the end.
            bool emittedFirst = true;
            bool firstClosed = false;
            emitAsAlias = true;
            bool rspClosed = true;

            string lastKey = string.Empty;
            for (int j = 0; j < conditions.Count; j++)
            {
                QueryConditionInfo cnd = conditions[j];
                QueryConditionInfo nextCnd;
                QueryConditionInfo prevCnd;
                if (j > 0)
                {
                    prevCnd = conditions[j - 1];
                }
                else
                {
                    prevCnd = null;
                }

                if (j + 1 < conditions.Count)
                {
                    nextCnd = conditions[j + 1];
                }
                else
                {
                    nextCnd = null;
                }

                if (cnd.Condition.ConditionField == "Key")
                {
                    // A Key condition that repeats the previous Key value while both neighbours
                    // belong to OR sets is skipped entirely, so it gets no alias and no SQL;
                    // EmitGCSelect applies the same test. The value is read by column index j * 4
                    // + 3, e.g. index 3 for the first condition and 7 for the second.
                    if ((lastKey == (string)queryData[(j * 4) + 3])
                        && (prevCnd != null && prevCnd.Condition.ConditionSet >= 0) && (nextCnd != null && nextCnd.Condition.ConditionSet >= 0))
                    {
                        continue;
                    }
                    else
                    {
                        lastKey = (string)queryData[(j * 4) + 3];
                        // Each new Key after the first moves the conditions that follow to the
                        // next alias: Key A, value, Key B, value puts the first pair on T1 and the
                        // second pair on T2.
                        if (emittedFirst)
                        {
                            emittedFirst = false;
                        }
                        else
                        {
                            keyCount++;
                        }
                    }
                }

                // Set -1 conditions are joined with AND. The first of them opens WHERE with two
                // parentheses, or with three when an OR-set condition follows it directly.
                if (cnd.Condition.ConditionSet == -1)
                {
                    if (firstClosed)
                    {
                        if (prevCnd != null && prevCnd.Condition.ConditionSet == 0 && nextCnd != null && nextCnd.Condition.ConditionSet == -1)
                        {
                            this.EmitText(") AND ");
                            rspClosed = true;
                        }
                        else
                        {
                            this.EmitText(" AND ");
                        }
                    }
                    else
                    {
                        if (nextCnd != null && nextCnd.Condition.ConditionSet == 0)
                        {
                            this.EmitText(" WHERE ( ( (");
                            rspClosed = false;
                        }
                        else
                        {
                            this.EmitText(" WHERE ( (");
                        }
                        firstClosed = true;
                    }
                }
                else if (cnd.Condition.ConditionSet >= 0)
                {
                    // lastConditionSet holds the previous condition's set here, written at the end
                    // of each pass. The first OR-set condition after an AND condition opens a
                    // group with AND (; later OR-set conditions join with OR whichever set they
                    // belong to.
                    if (firstClosed && lastConditionSet == -1)
                    {
                        this.EmitText(" AND (");
                        rspClosed = false;
                    }
                    else if (firstClosed)
                    {
                        this.EmitText(" OR ");
                    }
                    else
                    {
                        this.EmitText(" AND ");
                    }
                }

                string key = cnd.Condition.ConditionField;
                // The provider must implement IDynamicINFields or the cast throws; a null map
                // sends every condition to EmitCondition.
                Dictionary<string, Type> fields = ((IDynamicINFields)provider).Fields;
                if (fields != null && fields.ContainsKey(key))
                {
                    // always remove class part from property
                    if (key.IndexOf('.') > -1)
                    {
                        // Class.Prop becomes Prop, because the column is written after the table
                        // alias.
                        var propertyParts = key.Split(new char[] { '.' });
                        key = propertyParts[propertyParts.Length - 1];
                    }

                    object fieldValue;
                    // The value comes from the field's own column when the condition is bound to a
                    // field, else from the positional parameter p1, p2 and so on that matches the
                    // condition's index.
                    if (cnd.Field != null)
                    {
                        fieldValue = queryData[cnd.Field.EffectiveFieldName];
                    }
                    else
                    {
                        fieldValue = queryData["p" + (j + 1)];
                    }
                    // A single Guid is compared as an ordinary condition. In the next test &&
                    // binds tighter than ||, so a string with no inner quote after its surrounding
                    // quotes are stripped stays one value: 'abc' becomes abc, while 'a','b'
                    // becomes a','b and reaches the IN branch.
                    if (fieldValue is Guid)
                    {
                        EmitCondition(cnd.Condition, cnd.Field, context.QueryInfo, queryData, (j + 1));
                    }
                    // Only an Equal condition holds an IN list; any other compares its value as it is.
                    else if (fieldValue is String && fieldValue.ToString().Trim('\'').IndexOf('\'') < 0 || cnd.Condition.Condition != QueryCondition.Equal)
                    {
                        EmitCondition(cnd.Condition, cnd.Field, context.QueryInfo, queryData, (j + 1));
                    }
                    else
                    {
                        // DeclaringClass picks the table that owns the field; for MetaData in
                        // alias mode, EmitTableName writes the current T alias.
                        var parentClass = cnd.Condition.TargetClass(context.QueryInfo.ClassInfo);
                        // searching for a field in the query's class
                        FieldValueAttribute conditionField = cnd.Condition.ConditionFieldInfo(context.QueryInfo.ClassInfo);
                        EmitTableName(parentClass.DeclaringClass(conditionField));
                        // AddInParameters adds the list to CurrentCommand using the @ prefix, and
                        // its returned text forms the IN list.
                        EmitText(".[" + key + "] IN (" + NolicsProvidersHelper.AddInParameters(CurrentCommand, fieldValue, "@") + ") ");
                    }
                }
                else
                {
                    EmitCondition(cnd.Condition, cnd.Field, context.QueryInfo, queryData, (j + 1));
                }
                // Records this condition's set so the next condition can choose its connector.
                lastConditionSet = cnd.Condition.ConditionSet;
            }

            // Adds the sort key's KeyValue test unless a second or later Key filter already fixes
            // the sort alias; without a filter sort, sortIndex is the extra join, and with no Key
            // conditions it is T1.
            if (!string.IsNullOrEmpty(sortField))
            {
                if (!isFilterSort || keyFields <= 1)
                {
                    // An open OR group is closed first, so the sort key holds for every row.
                    if (!rspClosed)
                    {
                        this.EmitText(" )");
                        rspClosed = true;
                    }
                    // With no condition before it, the sort key opens the WHERE clause.
                    this.EmitText(firstClosed ? " AND T" : " WHERE ( ( T");
                    firstClosed = true;
                    this.EmitText(sortIndex.ToString());
                    this.EmitText(".[KeyValue] = '");
                    this.EmitText(sortField);
                    this.EmitText("'");
                }
            }

            // Closes the WHERE's two parentheses, plus a third when an OR group is still open.
            if (firstClosed)
            {
                if (rspClosed)
                {
                    this.EmitText(" ) ) ");
                }
                else
                {
                    this.EmitText(" ) ) ) ");
                }
            }

            // A resolved meta-key sort orders by the typed value column of its alias, e.g. Title
            // DESC on a ShortText key with one Key filter gives ORDER BY T2.[ShortText] DESC;
            // otherwise the raw $orderBy text is emitted.
            if (!string.IsNullOrEmpty(sortCol))
            {
                this.EmitText("ORDER BY T");
                this.EmitText(sortIndex.ToString());
                this.EmitText(".[");
                this.EmitText(sortCol);
                this.EmitText("] ");
                if (!string.IsNullOrEmpty(sortDir))
                {
                    this.EmitText(sortDir);
                }
            }
            else
            {
                string orderBy = (string)queryData["$orderBy"];
                if (!string.IsNullOrEmpty(orderBy))
                {
                    this.EmitText(" ORDER BY ");
                    this.EmitText(orderBy);
                }
            }
            this.EmitEndQuery(context, queryData, maxRows, groupName);

            // The event args carry the command and query info to EndStatement, whose reader is
            // returned.
            SQLCommandEventArgs e = null;
            if (queryData != null)
            {
                e = new SQLCommandEventArgs(SQLCommandTypes.SelectQuery, base.CurrentCommand, context.QueryInfo);
            }
            return base.EndStatement(e, queryData);

        }

        /// <summary>
        /// Builds a meta-data query like EmitGCSqlINStatementQuery, except that the IN-list case
        /// applies only to CntPrntID, whose non-Guid value is rewritten as a list of quoted Guids.
        /// </summary>
        private IDataReader EmitGCQuery(StmtContext context, DataRow queryData, int maxRows, string groupName)
        {
            int lastConditionSet = -1;
            int i;

            var conditions = new List<QueryConditionInfo>();

            // Decodes the conditions and numbers their sets exactly as the IN path does.
            for (i = 1; queryData.Table.Columns.Contains(string.Format("$cond_type{0}", i)); i++)
            {
                var condInfo = new QueryConditionInfo();
                conditions.Add(condInfo);

                condInfo.Condition = new QueryConditionAttribute((QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData[string.Format("$cond_type{0}", i)], true));
                if (i > 0 && (bool)queryData[string.Format("$cond_or{0}", i)])
                {
                    lastConditionSet++;
                }
                condInfo.Condition.ConditionSet = lastConditionSet;
                condInfo.Condition.ConditionField = (string)queryData[string.Format("$cond_property{0}", i)];
            }

            SetSorting(conditions, queryData);

            NewStatement();
            _tempQueryData = queryData;

            // Aliases are numbered from T1 for each query, also on a reused builder.
            keyCount = 1;
            EmitGCSelect(context, conditions, maxRows, groupName);

            // Reset so the WHERE walk numbers aliases from T1 again, matching the joins
            // EmitGCSelect declared.
            keyCount = 1;

            bool emittedFirst = true;
            bool firstClosed = false;
            emitAsAlias = true;
            bool rspClosed = true;

            string lastKey = string.Empty;
            for (int j = 0; j < conditions.Count; j++)
            {
                QueryConditionInfo cnd = conditions[j];
                QueryConditionInfo nextCnd;
                QueryConditionInfo prevCnd;
                if (j > 0)
                {
                    prevCnd = conditions[j - 1];
                }
                else
                {
                    prevCnd = null;
                }

                if (j + 1 < conditions.Count)
                {
                    nextCnd = conditions[j + 1];
                }
                else
                {
                    nextCnd = null;
                }

                if (cnd.Condition.ConditionField == "Key")
                {
                    // This skip test must stay identical to the one in EmitGCSelect, or later
                    // conditions would refer to the wrong alias.
                    if ((lastKey == (string)queryData[(j * 4) + 3])
                        && (prevCnd != null && prevCnd.Condition.ConditionSet >= 0) && (nextCnd != null && nextCnd.Condition.ConditionSet >= 0))
                    {
                        continue;
                    }
                    else
                    {
                        lastKey = (string)queryData[(j * 4) + 3];
                        if (emittedFirst)
                        {
                            emittedFirst = false;
                        }
                        else
                        {
                            keyCount++;
                        }
                    }
                }


                if (cnd.Condition.ConditionSet == -1)
                {
                    if (firstClosed)
                    {
                        if (prevCnd != null && prevCnd.Condition.ConditionSet == 0 && nextCnd != null && nextCnd.Condition.ConditionSet == -1)
                        {
                            this.EmitText(") AND ");
                            rspClosed = true;
                        }
                        else
                        {
                            this.EmitText(" AND ");
                        }
                    }
                    else
                    {
                        if (nextCnd != null && nextCnd.Condition.ConditionSet == 0)
                        {
                            this.EmitText(" WHERE ( ( (");
                            rspClosed = false;
                        }
                        else
                        {
                            this.EmitText(" WHERE ( (");
                        }
                        firstClosed = true;
                    }
                }
                else if (cnd.Condition.ConditionSet >= 0)
                {
                    if (firstClosed && lastConditionSet == -1)
                    {
                        this.EmitText(" AND (");
                        rspClosed = false;
                    }
                    else if (firstClosed)
                    {
                        this.EmitText(" OR ");
                    }
                    else
                    {
                        this.EmitText(" AND ");
                    }
                }
                // A CntPrntID value that is not a single Guid is treated as a comma-separated list
                // and written inline as an IN list.
                if (cnd.Condition.ConditionField == "CntPrntID")
                {
                    object parentIdVal;
                    if (cnd.Field != null)
                    {
                        parentIdVal = queryData[cnd.Field.EffectiveFieldName];
                    }
                    else
                    {
                        parentIdVal = queryData["p" + (j + 1)];
                    }
                    if (parentIdVal is Guid)
                    {
                        EmitCondition(cnd.Condition, cnd.Field, context.QueryInfo, queryData, (j + 1));
                    }
                    else
                    {
                        var parentClass = cnd.Condition.TargetClass(context.QueryInfo.ClassInfo);
                        // searching for a field in the query's class
                        FieldValueAttribute conditionField = cnd.Condition.ConditionFieldInfo(context.QueryInfo.ClassInfo);
                        EmitTableName(parentClass.DeclaringClass(conditionField));
                        // FormatGuidList reparses every item as a Guid, so only canonical Guid
                        // text is written into the statement.
                        EmitText(".[CntPrntID] IN (" + FormatGuidList(parentIdVal) + ") ");
                    }
                }
                else
                {
                    EmitCondition(cnd.Condition, cnd.Field, context.QueryInfo, queryData, (j + 1));
                }
                lastConditionSet = cnd.Condition.ConditionSet;
            }

            if (!string.IsNullOrEmpty(sortField))
            {
                // Same sort-key test as in the IN path: it is skipped only when a second or later
                // Key filter names the sort key.
                if (!isFilterSort || keyFields <= 1)
                {
                    // With no condition before it, the sort key opens the WHERE clause.
                    this.EmitText(firstClosed ? " AND T" : " WHERE ( ( T");
                    firstClosed = true;
                    this.EmitText(sortIndex.ToString());
                    this.EmitText(".[KeyValue] = '");
                    this.EmitText(sortField);
                    this.EmitText("'");
                }
            }

            // Closes the WHERE's two parentheses, plus a third while an OR group is open.
            if (firstClosed)
            {
                if (rspClosed)
                {
                    this.EmitText(" ) ) ");
                }
                else
                {
                    this.EmitText(" ) ) ) ");
                }
            }

            // Typed-column ordering for a resolved meta key, otherwise the raw $orderBy text.
            if (!string.IsNullOrEmpty(sortCol))
            {
                this.EmitText("ORDER BY T");
                this.EmitText(sortIndex.ToString());
                this.EmitText(".[");
                this.EmitText(sortCol);
                this.EmitText("] ");
                if (!string.IsNullOrEmpty(sortDir))
                {
                    this.EmitText(sortDir);
                }
            }
            else
            {
                string orderBy = (string)queryData["$orderBy"];
                if (!string.IsNullOrEmpty(orderBy))
                {
                    this.EmitText(" ORDER BY ");
                    this.EmitText(orderBy);
                }
            }
            this.EmitEndQuery(context, queryData, maxRows, groupName);

            SQLCommandEventArgs e = null;
            if (queryData != null)
            {
                e = new SQLCommandEventArgs(SQLCommandTypes.SelectQuery, base.CurrentCommand, context.QueryInfo);
 
            }
            return base.EndStatement(e, queryData);
        }

        /// <summary>
        /// Emits conditions so that OR binds only where the set changes: A and B in set 0 and C and
        /// D in set 1 give WHERE ( ( A ) AND ( B OR C ) AND ( D ) ).
        /// </summary>
        private IDataReader EmitReversePriorityQuery(StmtContext context, DataRow queryData, int maxRows, string groupName)
        {
            this.NewStatement();
            int lastConditionSet;
            int i;
            var queryInfo = context.QueryInfo;

            var conditions = new List<QueryConditionInfo>();

            // Procedure queries take their conditions from the query info, and also their row
            // limit when maxRows is 0, rather than from the row.
            if (queryInfo.IsProcedureQuery)
            {
                if (maxRows == 0)
                {
                    maxRows = queryInfo.MaxRows;
                }
                if (queryInfo.Conditions != null)
                {
                    conditions.AddRange(queryInfo.Conditions);
                }
            }
            else
            {
                // Sets start at 0 here instead of -1, because this form groups every condition.
                lastConditionSet = 0;
                for (i = 1; queryData.Table.Columns.Contains(string.Format("$cond_type{0}", i)); i++)
                {
                    var condInfo = new QueryConditionInfo();
                    conditions.Add(condInfo);

                    condInfo.Condition = new QueryConditionAttribute((QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData[string.Format("$cond_type{0}", i)], true));
                    if (i > 0 && (bool)queryData[string.Format("$cond_or{0}", i)])
                    {
                        lastConditionSet++;
                    }
                    condInfo.Condition.ConditionSet = lastConditionSet;
                    condInfo.Condition.ConditionField = (string)queryData[string.Format("$cond_property{0}", i)];
                }
            }

            this.EmitBeginQuery(context, queryData, maxRows, groupName);
            this.EmitSelect(context, conditions, maxRows, groupName);

            // EmitWhereLimit reports whether a WHERE already exists, so that conditions attach
            // with AND rather than opening a new WHERE.
            bool hasTopLevel = this.EmitWhereLimit(maxRows);
            lastConditionSet = -1;
            int current = 0;
            foreach (QueryConditionInfo cnd in conditions)
            {
                // lastConditionSet is -1 only before the first condition.
                if (lastConditionSet == -1)
                {
                    if (hasTopLevel)
                    {
                        this.EmitText(" AND ( (");
                    }
                    else
                    {
                        this.EmitText(" WHERE ( (");
                    }
                }
                else if (cnd.Condition.ConditionSet != lastConditionSet)
                {
                    // A change of set joins the two conditions with OR inside one group.
                    this.EmitText(" OR ");
                }
                else
                {
                    // Within one set, each further condition closes the current group and opens a
                    // new AND group.
                    this.EmitText(" ) AND ( ");
                }
                lastConditionSet = cnd.Condition.ConditionSet;
                // ++current numbers the parameters 1, 2 and so on in condition order.
                EmitCondition(cnd.Condition, cnd.Field, queryInfo, queryData, ++current);
            }
            // Closes only when at least one condition opened the group.
            if (lastConditionSet != -1)
            {
                this.EmitText(" ) ) ");
            }
            this.EmitCustomWhere(context, hasTopLevel, queryData);

            // Procedure queries use the query info's ORDER BY; other queries use $orderBy from the
            // row.
            if (queryInfo.IsProcedureQuery)
            {
                if (queryInfo.OrderBy != null)
                {
                    this.EmitText(" ORDER BY ");
                    this.EmitText(queryInfo.OrderBy);
                }
            }
            else
            {
                string orderBy = (string)queryData["$orderBy"];
                if (!string.IsNullOrEmpty(orderBy))
                {
                    this.EmitText(" ORDER BY ");
                    this.EmitText(orderBy);
                }
            }
            this.EmitEndQuery(context, queryData, maxRows, groupName);
            return base.EndStatement((queryData != null) ? new SQLCommandEventArgs(SQLCommandTypes.SelectQuery, base.CurrentCommand, queryInfo) : null, queryData);
        }
        
        /// <summary>
        /// Emits SELECT, the column list with MetaData columns under T1, and the FROM clause
        /// declaring T1. It then adds one INNER JOIN per distinct Key condition after the first,
        /// plus one for a sort key that no Key filter names, so keyCount ends at the last alias
        /// declared.
        /// </summary>
        private void EmitGCSelect(StmtContext context, List<QueryConditionInfo> conditions, int maxRows, string group)
        {
            this.EmitText("SELECT ");
            // EmitSelectMax writes the row limit only when maxRows is positive.
            if (maxRows > 0)
            {
                this.EmitSelectMax(context, maxRows);
            }

            // Columns of the main table are written as T1 references; related tables keep their
            // own names.
            emitAsAlias = true;
            SelectTableList tables = new SelectTableList();
            this.EmitSelectTable(context.QueryInfo, context.ClassInfo, context.ClassInfo, tables, null, SelectDirection.None);
            emitAsAlias = false;
            this.EmitRelatedTables(context.QueryInfo, context.ClassInfo, tables, group);

            this.EmitText("\n    FROM ");
            // The first MetaData name in FROM gets AS T1, after which EmitTableName switches to
            // alias mode.
            emitWithAlias = true;
            this.EmitSelectFrom(context, tables);
            emitAsAlias = false;

            bool firstKey = true;
            string lastKey = string.Empty;
            for (int j = 0; j < conditions.Count; j++)
            {
                QueryConditionInfo cnd = conditions[j];
                QueryConditionInfo nextCnd;
                QueryConditionInfo prevCnd;
                if (j > 0)
                {
                    prevCnd = conditions[j - 1];
                }
                else
                {
                    prevCnd = null;
                }

                if (j + 1 < conditions.Count)
                {
                    nextCnd = conditions[j + 1];
                }
                else
                {
                    nextCnd = null;
                }

                if (cnd.Condition.ConditionField == "Key")
                {
                    // Reads the Key values from _tempQueryData, so the caller must set it first;
                    // the skip rule mirrors the one in the WHERE walk.
                    if ((lastKey == (string)_tempQueryData[(j * 4) + 3])
                        && (prevCnd != null && prevCnd.Condition.ConditionSet >= 0) && (nextCnd != null && nextCnd.Condition.ConditionSet >= 0))
                    {
                        continue;
                    }
                    else
                    {
                        lastKey = (string)_tempQueryData[(j * 4) + 3];
                    }
                }

                // The first Key uses T1 from the FROM clause; each later Key adds a join.
                if (cnd.Condition.ConditionField == "Key")
                {
                    if (!firstKey)
                    {
                        EmitJoin(context.ClassInfo);
                    }
                    else
                    {
                        firstKey = false;
                    }
                }
            }

            // A sort key that no Key filter names needs its own MetaData row; it is joined last,
            // so sortIndex is the highest alias.
            if (!string.IsNullOrEmpty(sortField) && !isFilterSort)
            {
                EmitJoin(context.ClassInfo);
                sortIndex = keyCount;
            }
        }
        /// <summary>
        /// Turns a comma-separated list into quoted canonical Guids: each item is trimmed of spaces
        /// and quotes and parsed, so two items give 'x','y' in lowercase hyphenated form. An item
        /// that is not a Guid makes the Guid constructor throw FormatException.
        /// </summary>
        private static string FormatGuidList(object value)
        {
            var items = value.ToString().Split(',');
            var result = new List<string>(items.Length);
            foreach (var item in items)
            {
                var guid = new Guid(item.Trim().Trim('\'').Trim());
                result.Add("'" + guid.ToString() + "'");
            }
            return string.Join(",", result.ToArray());
        }

        /// <summary>
        /// Joins another MetaData row for the same item, requiring equal Application, ContentID and
        /// LangID with T1. With keyCount 1 it emits INNER JOIN &lt;table&gt; AS T2 ON
        /// (T1.[Application] = T2.[Application] AND ...).
        /// </summary>
        private void EmitJoin(OdbClassInfo classInfo)
        {
            keyCount++;
            string keyCountString = keyCount.ToString();
            this.EmitText(" INNER JOIN ");
            // Name mode with alias declaration, so that for MetaData EmitTableName writes the
            // table name followed by AS T<keyCount>.
            emitAsAlias = false;
            emitWithAlias = true;
            EmitTableName(classInfo);

            this.EmitText(" ON (T1.[Application] = T");
            this.EmitText(keyCountString);
            this.EmitText(".[Application] AND T1.[ContentID] = T");
            this.EmitText(keyCountString);
            this.EmitText(".[ContentID] AND T1.[LangID] = T");
            this.EmitText(keyCountString);
            this.EmitText(".[LangID])");
        }

        protected override void EmitTableName(OdbClassInfo dbClassInfo)
        {
            // Only the MetaData class is aliased; every other table goes through the base name
            // handling.
            if (emitAsAlias && dbClassInfo.ActualClass == typeof(MetaData))
            {
                this.EmitText("T");
                this.EmitText(keyCount.ToString());
            }
            else
            {
                base.EmitTableName(dbClassInfo);
                // Once the alias is declared, later MetaData references use T<keyCount>.
                if (emitWithAlias && dbClassInfo.ActualClass == typeof(MetaData))
                {
                    this.EmitText(" AS T");
                    this.EmitText(keyCount.ToString());
                    emitWithAlias = false;
                    emitAsAlias = true;
                }
            }
        }


        /// <summary>
        /// Resolves $orderBy against the provider's meta keys and fills sortField, sortDir,
        /// sortCol, isFilterSort, sortIndex and keyFields. An order that names no meta key leaves
        /// sortCol empty, so the raw $orderBy is used instead.
        /// </summary>
        private void SetSorting(List<QueryConditionInfo> conditions, DataRow queryData)
        {
            // A reused builder starts each query with no sort.
            sortField = sortCol = sortDir = string.Empty;
            isFilterSort = false;
            string orderBy = (string)queryData["$orderBy"];
            if (!string.IsNullOrEmpty(orderBy))
            {
                sortField = orderBy.Trim();
                // Title DESC splits into the field Title and the direction DESC; without a space
                // the direction stays empty.
                var sortSpaceIndex = sortField.IndexOf(' ');
                if (sortSpaceIndex > -1)
                {
                    sortDir = sortField.Substring(sortSpaceIndex + 1);
                    sortField = sortField.Substring(0, sortSpaceIndex);
                }
                // An unknown key clears the sort, so the query falls back to the raw $orderBy
                // text.
                if (!ContentManager.Providers[provider.Name].MetaKeys.ContainsKey(sortField))
                {
                    sortField = string.Empty;
                    sortDir = string.Empty;
                    return;
                }
                IMetaInfo metaInfo = null;

                keyFields = 0;

                for (int j = 0; j < conditions.Count; j++)
                {
                    QueryConditionInfo cnd = conditions[j];

                    // keyFields counts Key conditions in order; the one whose value p<j+1> equals
                    // the sort key becomes the sort alias, so the second Key condition gives
                    // sortIndex 2.
                    if (cnd.Condition.ConditionField == "Key")
                    {
                        keyFields++;

                        string strKey = (string)queryData["p" + (j + 1)];

                        if (sortField == strKey)
                        {
                            isFilterSort = true;
                            sortIndex = keyFields;

                            metaInfo = (IMetaInfo)ContentManager.Providers[provider.Name].MetaKeys[sortField];
                            break;

                        }
                    }

                }
                // With no Key condition at all, the sort uses T1 directly and needs no extra join.
                if (keyFields == 0)
                {
                    isFilterSort = true;
                    sortIndex = 1;
                }
                // Loads the key's meta info when no Key condition matched it.
                if (metaInfo == null)
                {
                    metaInfo = (IMetaInfo)ContentManager.Providers[provider.Name].MetaKeys[sortField];
                }

                // A value type outside these five leaves sortCol empty, so the ORDER BY falls back
                // to the raw $orderBy text.
                switch (metaInfo.ValueType)
                {
                    case MetaValueTypes.DateTime:
                        sortCol = "DateTimeValue";
                        break;
                    case MetaValueTypes.ShortText:
                        sortCol = "ShortText";
                        break;
                    case MetaValueTypes.LongText:
                        sortCol = "LongText";
                        break;
                    case MetaValueTypes.Integer:
                        sortCol = "IntegerValue";
                        break;
                    case MetaValueTypes.Float:
                        sortCol = "FloatValue";
                        break;

                }

            }
        }

	}
}
