/*
 * Builds SQL Server SELECT statements for query classes that implement one of three marker
 * interfaces, and hands every other query to the base builder. Two of the paths read numbered
 * condition columns from the query row. They emit a select in which the main MetaData table is
 * aliased T1 and is joined again as T2, T3 and so on for each further Key condition. They then
 * write a WHERE clause that refers to those same aliases, so the select pass and the WHERE pass
 * must skip and count Key conditions the same way. SetSorting runs first and stores the sort in
 * fields that both passes read. The third path groups conditions so that OR binds tighter than
 * AND.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;
using OdbClassManager = Nolics.ORMapper.Base.OdbClassManager;

namespace Telerik.Cms.Engine.Data.Providers
{
    /// <summary>
    /// The counter and flag fields below are shared by the select pass and the WHERE pass of one
    /// query, so one instance can't build two queries at the same time.
    /// </summary>
    public class GCSql2000Builder: SqlServer2000StmtBuilder
    {
        /// <summary>
        /// Also read as IDynamicINFields for its field dictionary, and by name to look up the
        /// provider's metadata keys in ContentManager.
        /// </summary>
        GCSql2000Provider provider;
        /// <summary>
        /// Number of the MetaData alias that EmitTableName prints next: T1 is the main table, and
        /// EmitJoin raises this by one for each joined copy.
        /// </summary>
        int keyCount = 1;
        /// <summary>
        /// True when the sort key is one of the Key filters, or when there are no Key filters; in
        /// both cases no extra join is added for sorting.
        /// </summary>
        bool isFilterSort;
        /// <summary>
        /// In alias mode EmitTableName prints T{keyCount} instead of the MetaData table name.
        /// </summary>
        bool emitAsAlias;
        /// <summary>
        /// In with-alias mode EmitTableName appends AS T{keyCount} once and then switches to alias
        /// mode.
        /// </summary>
        bool emitWithAlias;
        /// <summary>
        /// Count of Key conditions seen by SetSorting, up to and including the one that matches the
        /// sort key.
        /// </summary>
        int keyFields;
        /// <summary>
        /// Alias number used for the sort's KeyValue test and for its ORDER BY column.
        /// </summary>
        int sortIndex = -1;
        /// <summary>
        /// Value column of the sort key's metadata row, chosen by the key's value type; empty when
        /// no typed sort applies.
        /// </summary>
        string sortCol;
        /// <summary>
        /// Metadata key name taken from $orderBy, kept only when the provider's MetaKeys contains
        /// it.
        /// </summary>
        string sortField;
        /// <summary>
        /// ASC, DESC or empty.
        /// </summary>
        string sortDir;
        /// <summary>
        /// Row of the query being built, kept so EmitGCSelect reads key values at the same column
        /// offsets as the WHERE pass.
        /// </summary>
        DataRow _tempQueryData;
        /// <summary>
        /// Marker types that EmitQuery tests against the query class to choose a path.
        /// </summary>
        Type dynFldType = typeof(IDynamicFields);
        Type dynINFldType = typeof(IDynamicINFields);
        Type revPriorityType = typeof(IReverseConditionPriority);

        public GCSql2000Builder(
            GCSql2000Provider provider,
            Connection con)
            : base((Nolics.ORMapper.DataProviders.SqlServer2000Provider)provider, con)
        {
            this.provider = provider;
        }
        /// <summary>
        /// The order of the tests decides the path when a query class implements several markers:
        /// IDynamicINFields is tested before IDynamicFields, which is tested before
        /// IReverseConditionPriority.
        /// </summary>
        protected override IDataReader EmitQuery(
            SQLBlockBuilder.StmtContext context,
            DataRow queryData,
            int maxRows,
            string groupName)
        {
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

            return base.EmitQuery(context, queryData, maxRows, groupName);
        }
        /// <summary>
        /// Emits a query in which an Equal condition on a field in the provider's dynamic field
        /// dictionary can become an IN clause. Conditions are rebuilt from the row's $cond_type,
        /// $cond_or and $cond_property columns, numbered from 1 up to the first number that has no
        /// $cond_type column.
        /// </summary>
        IDataReader EmitGCSqlINStatementQuery(
            SQLBlockBuilder.StmtContext context,
            DataRow queryData,
            int maxRows,
            string groupName)
        {
            // Conditions before the first set OR flag stay in set -1 and are ANDed, and each set
            // $cond_or flag starts the next set. For example, flags false, true, true, false give
            // sets -1, 0, 1, 1.
            int currConditionSet = -1;
            List<OdbClassManager.QueryConditionInfo> conditions = new List<OdbClassManager.QueryConditionInfo>();
            int i = 1;
            while (queryData.Table.Columns.Contains(string.Format("$cond_type{0}", i)))
            {
                OdbClassManager.QueryConditionInfo info = new OdbClassManager.QueryConditionInfo();
                conditions.Add(info);
                // Enum.Parse ignores case here and throws on a name that isn't a QueryCondition
                // member.
                info.Condition = new QueryConditionAttribute(
                    (QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData[string.Format("$cond_type{0}", i)], true));
                if (i > 0 && (bool)queryData[string.Format("$cond_or{0}", i)])
                {
                    currConditionSet++;
                }
                info.Condition.ConditionSet = currConditionSet;
                info.Condition.ConditionField = (string)queryData[string.Format("$cond_property{0}", i)];
                i++;
            }
            // Must run before EmitGCSelect, which reads sortField and isFilterSort to decide
            // whether to add a join for the sort.
            SetSorting(conditions, queryData);


            NewStatement();
            // EmitGCSelect reads key values from this field rather than from a parameter.
            _tempQueryData = queryData;
            // Aliases are numbered from T1 for each query, also on a reused builder.
            keyCount = 1;
            EmitGCSelect(context, conditions, maxRows, groupName);
            // Reset again after EmitGCSelect raised it for each join, so the WHERE pass walks the
            // same aliases T1, T2 and so on in the same order.
            keyCount = 1;
            bool firstKey = true;
            bool hasWhere = false;
            // From here on, EmitTableName prints the MetaData alias instead of the table name
            // inside every condition.
            emitAsAlias = true;
            // False while an OR group opened with an extra parenthesis is still open; the end of
            // the clause then writes three closing parentheses instead of two.
            bool useSimpleClosingBraces = true;
            string lastKeyValue = string.Empty;
            for (int j = 0; j < conditions.Count; j++)
            {
                OdbClassManager.QueryConditionInfo info = conditions[j];
                OdbClassManager.QueryConditionInfo prevInfo;
                if (j > 0)
                    prevInfo = conditions[j - 1];
                else
                    prevInfo = null;
                OdbClassManager.QueryConditionInfo nextInfo;
                if (j + 1 < conditions.Count)
                    nextInfo = conditions[j + 1];
                else
                    nextInfo = null;
                if (info.Condition.ConditionField == "Key")
                {
                    // Compares the row value at column (j * 4) + 3, for example column 7 when j =
                    // 1. A repeated key with OR-set neighbours on both sides is skipped entirely:
                    // it writes no text and leaves currConditionSet unchanged. EmitGCSelect
                    // applies the same test, so it adds no join for such a key.
                    if (lastKeyValue == (string)queryData[(j * 4) + 3]
                        && prevInfo != null
                        && prevInfo.Condition.ConditionSet >= 0
                        && nextInfo != null
                        && nextInfo.Condition.ConditionSet >= 0)
                        continue;
                    lastKeyValue = (string)queryData[(j * 4) + 3];
                    // The first Key condition uses T1, and each later one moves to the next alias,
                    // matching the join EmitGCSelect added for it.
                    if (firstKey)
                        firstKey = false;
                    else
                    {
                        keyCount++;
                    }
                }
                // Set -1 conditions are joined with AND. The text chosen depends on the
                // neighbouring conditions, so that OR groups get their parentheses.
                if (info.Condition.ConditionSet == -1)
                {
                    if (hasWhere)
                    {
                        // Writes ) AND only for an AND condition that directly follows a set-0
                        // condition and is itself followed by another AND condition. This also
                        // marks the OR group as closed for the final parentheses.
                        if (prevInfo != null
                            && prevInfo.Condition.ConditionSet == 0
                            && nextInfo != null
                            && nextInfo.Condition.ConditionSet == -1)
                        {
                            EmitText(") AND ");
                            useSimpleClosingBraces = true;
                        }
                        else
                        {
                            EmitText(" AND ");
                        }
                    }
                    else
                    {
                        // When the first emitted condition is followed by a set-0 condition, the
                        // WHERE opens one extra parenthesis for the coming OR group.
                        if (nextInfo != null
                            && nextInfo.Condition.ConditionSet == 0)
                        {
                            EmitText(" WHERE ( ( (");
                            useSimpleClosingBraces = false;
                        }
                        else
                        {
                            EmitText(" WHERE ( (");
                        }
                        hasWhere = true;
                    }
                }
                else if (info.Condition.ConditionSet >= 0)
                {
                    // After an AND condition, an OR-set condition opens a group with AND (. After
                    // another OR-set condition it is joined with OR, whether or not the set number
                    // changed.
                    if (hasWhere && currConditionSet == -1)
                    {
                        EmitText(" AND (");
                        useSimpleClosingBraces = false;
                    }
                    else if (hasWhere)
                    {
                        EmitText(" OR ");
                    }
                    else
                    {
                        EmitText(" AND ");
                    }
                }

                

                object valObj;
                string fldName = info.Condition.ConditionField;
                // The cast throws InvalidCastException if the provider doesn't implement
                // IDynamicINFields. A null dictionary sends every field to EmitCondition.
                Dictionary<string, Type> dynFlds = ((IDynamicINFields)provider).Fields;
                if (dynFlds != null && dynFlds.ContainsKey(fldName))
                {
                    // The dictionary is searched with the full name, but the column written into
                    // an IN clause is the part after the last dot; for example, Meta.Author
                    // becomes Author.
                    if (fldName.IndexOf('.') > -1)
                    {
                        string[] fldNameStr = fldName.Split('.');
                        fldName = fldNameStr[fldNameStr.Length - 1];
                    }

                    // The value comes from the field's own column when the condition has a field,
                    // and otherwise from the positional parameter column p1, p2 and so on.
                    if (info.Field != null)
                        valObj = queryData[info.Field.EffectiveFieldName];
                    else
                        valObj = queryData["p" + (j + 1)];

                    if (valObj is Guid)
                    {
                        EmitCondition(info.Condition, info.Field, context.QueryInfo, queryData, j + 1);
                    }
                    // Only an Equal condition holds an IN list; any other compares its value as it is.
                    else if (valObj is string
                        && valObj.ToString().Trim(new char[] { '\'' }).IndexOf('\'') < 0
                        || info.Condition.Condition != QueryCondition.Equal)
                    {
                        EmitCondition(info.Condition, info.Field, context.QueryInfo, queryData, j + 1);
                    }
                    else
                    {
                        // Reached for an Equal condition whose value is a quoted list such as
                        // 'a','b', where a quote is left after trimming the outer ones, or whose
                        // value is neither a Guid nor a string. The column is qualified by its
                        // declaring table, which EmitTableName prints as the current T alias when
                        // that table is MetaData. The list text is whatever AddInParameters
                        // returns for the value with the @ prefix.
                        OdbClassManager.OdbClassInfo targetClass = info.Condition.TargetClass(context.QueryInfo.ClassInfo);
                        FieldValueAttribute fieldInfo = info.Condition.ConditionFieldInfo(context.QueryInfo.ClassInfo);

                        EmitTableName(targetClass.DeclaringClass(fieldInfo));
                        EmitText(".[" + fldName + "] IN (" + NolicsProvidersHelper.AddInParameters(CurrentCommand, valObj, "@") + ") ");
                    }
                }
                else
                {
                    EmitCondition(info.Condition, info.Field, context.QueryInfo, queryData, j + 1);
                }
                // Read by the next condition to tell whether it follows an AND condition or an
                // OR-set one; skipped Key conditions leave it unchanged.
                currConditionSet = info.Condition.ConditionSet;
            };
            if (!string.IsNullOrEmpty(sortField))
            {
                // Added when the sort key has its own join, or when there is at most one Key
                // filter. Otherwise no text is added here, and the sort alias is the one that the
                // matching Key condition filters.
                if (!isFilterSort || keyFields <= 1)
                {
                    // An open OR group is closed first, so the sort key holds for every row.
                    if (!useSimpleClosingBraces)
                    {
                        EmitText(" )");
                        useSimpleClosingBraces = true;
                    }
                    // With no condition before it, the sort key opens the WHERE clause.
                    EmitText(hasWhere ? " AND T" : " WHERE ( ( T");
                    hasWhere = true;
                    EmitText(sortIndex.ToString());
                    // sortField is written inline as a literal; SetSorting keeps it only when the
                    // provider's MetaKeys contains that name.
                    EmitText(".[KeyValue] = '");
                    EmitText(sortField);
                    EmitText("'");
                }
            }
            // Two parentheses close the WHERE opening, and a third closes an OR group that is
            // still open.
            if (hasWhere)
            {
                if (useSimpleClosingBraces)
                    EmitText(" ) ) ");
                else
                    EmitText(" ) ) ) ");
            }
            // A typed sort orders by the chosen value column of alias T{sortIndex}. For example,
            // $orderBy Author desc on a DateTime key whose alias is T2 gives ORDER BY
            // T2.[DateTimeValue] DESC. Without a sort column, the raw $orderBy text is appended as
            // given.
            if (!string.IsNullOrEmpty(sortCol))
            {
                EmitText("ORDER BY T");
                EmitText(sortIndex.ToString());
                EmitText(".[");
                EmitText(sortCol);
                EmitText("] ");
                if (!string.IsNullOrEmpty(sortDir))
                {
                    EmitText(sortDir);
                }
            }
            else
            {
                string sorting = (string)queryData["$orderBy"];
                if (!string.IsNullOrEmpty(sorting))
                {
                    EmitText(" ORDER BY ");
                    EmitText(sorting);
                }
            }
            // Completes the statement text before EndStatement runs the command and returns the
            // reader.
            EmitEndQuery(context, queryData, maxRows, groupName);
            SQLCommandEventArgs args = null;
            if (queryData != null)
            {
                args = new SQLCommandEventArgs(SQLCommandTypes.Select, CurrentCommand, context.QueryInfo);
            };
            return EndStatement(args, queryData);
        }
        /// <summary>
        /// Same flow as the IN-statement path, with two differences. Only a condition on CntPrntID
        /// can become an IN list, built from GUID literals instead of parameters. An OR group that
        /// is still open is not closed before the sort key test is added.
        /// </summary>
        IDataReader EmitGCQuery(
            SQLBlockBuilder.StmtContext context,
            DataRow queryData,
            int maxRows,
            string groupName)
        {
            int currConditionSet = -1;
            List<OdbClassManager.QueryConditionInfo> conditions = new List<OdbClassManager.QueryConditionInfo>();
            int i = 1;
            while (queryData.Table.Columns.Contains(string.Format("$cond_type{0}", i)))
            {
                OdbClassManager.QueryConditionInfo info = new OdbClassManager.QueryConditionInfo();
                conditions.Add(info);
                info.Condition = new QueryConditionAttribute(
                    (QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData[string.Format("$cond_type{0}", i)], true));
                if (i > 0 && (bool)queryData[string.Format("$cond_or{0}", i)])
                {
                    currConditionSet++;
                }
                info.Condition.ConditionSet = currConditionSet;
                info.Condition.ConditionField = (string)queryData[string.Format("$cond_property{0}", i)];
                i++;
            }
            SetSorting(conditions, queryData);


            NewStatement();
            _tempQueryData = queryData;
            // Aliases are numbered from T1 for each query, also on a reused builder.
            keyCount = 1;
            EmitGCSelect(context, conditions, maxRows, groupName);
            // Same alias reset as the IN path, so the WHERE aliases line up with the joins written
            // by EmitGCSelect.
            keyCount = 1;
            bool firstKey = true;
            bool hasWhere = false;
            emitAsAlias = true;
            bool useSimpleClosingBraces = true;
            string lastKeyValue = string.Empty;
            for (int j = 0; j < conditions.Count; j++)
            {
                OdbClassManager.QueryConditionInfo info = conditions[j];
                OdbClassManager.QueryConditionInfo prevInfo;
                if (j > 0)
                    prevInfo = conditions[j - 1];
                else
                    prevInfo = null;
                OdbClassManager.QueryConditionInfo nextInfo;
                if (j + 1 < conditions.Count)
                    nextInfo = conditions[j + 1];
                else
                    nextInfo = null;
                if (info.Condition.ConditionField == "Key")
                {
                    // Uses the same column offset (j * 4) + 3 and the same skip test as
                    // EmitGCSelect. Changing one without the other makes the aliases and the joins
                    // disagree.
                    if (lastKeyValue == (string)queryData[(j * 4) + 3]
                        && prevInfo != null
                        && prevInfo.Condition.ConditionSet >= 0
                        && nextInfo != null
                        && nextInfo.Condition.ConditionSet >= 0)
                        continue;
                    lastKeyValue = (string)queryData[(j * 4) + 3];
                    if (firstKey)
                        firstKey = false;
                    else
                    {
                        keyCount++;
                    }
                }
                if (info.Condition.ConditionSet == -1)
                {
                    if (hasWhere)
                    {
                        if (prevInfo != null
                            && prevInfo.Condition.ConditionSet == 0
                            && nextInfo != null
                            && nextInfo.Condition.ConditionSet == -1)
                        {
                            EmitText(") AND ");
                            useSimpleClosingBraces = true;
                        }
                        else
                        {
                            EmitText(" AND ");
                        }
                    }
                    else
                    {
                        if (nextInfo != null
                            && nextInfo.Condition.ConditionSet == 0)
                        {
                            EmitText(" WHERE ( ( (");
                            useSimpleClosingBraces = false;
                        }
                        else
                        {
                            EmitText(" WHERE ( (");
                        }
                        hasWhere = true;
                    }
                }
                else if (info.Condition.ConditionSet >= 0)
                {
                    if (hasWhere && currConditionSet == -1)
                    {
                        EmitText(" AND (");
                        useSimpleClosingBraces = false;
                    }
                    else if (hasWhere)
                    {
                        EmitText(" OR ");
                    }
                    else
                    {
                        EmitText(" AND ");
                    }
                }

                // A CntPrntID value that isn't a Guid is read as a comma-separated list such as
                // 'id1','id2', and FormatGuidList parses each part as a Guid.
                if (info.Condition.ConditionField == "CntPrntID")
                {
                    object valObj;
                    if (info.Field != null)
                        valObj = queryData[info.Field.EffectiveFieldName];
                    else
                        valObj = queryData["p" + (j + 1)];

                    if (valObj is Guid)
                    {
                        EmitCondition(
                            info.Condition, info.Field, context.QueryInfo, queryData, j + 1);
                    }
                    else
                    {
                        OdbClassManager.OdbClassInfo targetClass = info.Condition.TargetClass(context.QueryInfo.ClassInfo);
                        FieldValueAttribute fieldInfo = info.Condition.ConditionFieldInfo(context.QueryInfo.ClassInfo);

                        EmitTableName(targetClass.DeclaringClass(fieldInfo));
                        EmitText(".[CntPrntID] IN (" + FormatGuidList(valObj) + ") ");
                    }
                }
                else
                {
                    EmitCondition(
                        info.Condition, info.Field, context.QueryInfo, queryData, j + 1);
                }
                currConditionSet = info.Condition.ConditionSet;
            };
            if (!string.IsNullOrEmpty(sortField))
            {
                // The key test is appended after the last condition, inside any OR group that is
                // still open.
                if (!isFilterSort || keyFields <= 1)
                {
                    // With no condition before it, the sort key opens the WHERE clause.
                    EmitText(hasWhere ? " AND T" : " WHERE ( ( T");
                    hasWhere = true;
                    EmitText(sortIndex.ToString());
                    EmitText(".[KeyValue] = '");
                    EmitText(sortField);
                    EmitText("'");
                }
            }
            if (hasWhere)
            {
                if (useSimpleClosingBraces)
                    EmitText(" ) ) ");
                else
                    EmitText(" ) ) ) ");
            }
            // Same ORDER BY choice as the IN path: a typed sort column when there is one, and
            // otherwise the raw $orderBy.
            if (!string.IsNullOrEmpty(sortCol))
            {
                EmitText("ORDER BY T");
                EmitText(sortIndex.ToString());
                EmitText(".[");
                EmitText(sortCol);
                EmitText("] ");
                if (!string.IsNullOrEmpty(sortDir))
                {
                    EmitText(sortDir);
                }
            }
            else
            {
                string sorting = (string)queryData["$orderBy"];
                if (!string.IsNullOrEmpty(sorting))
                {
                    EmitText(" ORDER BY ");
                    EmitText(sorting);
                }
            }
            EmitEndQuery(context, queryData, maxRows, groupName);
            SQLCommandEventArgs args = null;
            if (queryData != null)
            {
                args = new SQLCommandEventArgs(SQLCommandTypes.Select, CurrentCommand, context.QueryInfo);
            };
            return EndStatement(args, queryData);
        }
        /// <summary>
        /// Builds a query in which a condition with its OR flag set is ORed with the one before it,
        /// while a condition without the flag starts a new AND group, so OR binds tighter than AND.
        /// For example, sets 0, 0, 1 give WHERE ( ( a ) AND ( b OR c ) ).
        /// </summary>
        IDataReader EmitReversePriorityQuery(
            SQLBlockBuilder.StmtContext context,
            DataRow queryData,
            int maxRows,
            string groupName)
        {
            NewStatement();

            int currConditionSet;
            OdbClassManager.OdbQueryInfo queryInfo = context.QueryInfo;
            List<OdbClassManager.QueryConditionInfo> conditions = new List<OdbClassManager.QueryConditionInfo>();

            // Procedure queries take their conditions from the query info, and also their row
            // limit when maxRows is 0; the row's condition columns are ignored.
            if (queryInfo.IsProcedureQuery)
            {
                if (maxRows == 0)
                {
                    maxRows = queryInfo.MaxRows;
                }
                if (queryInfo.Conditions != null)
                    conditions.AddRange(queryInfo.Conditions);
            }
            else
            {
                // Sets start at 0 here, so the first OR flag gives set 1. Only a change of set
                // between neighbours matters below.
                currConditionSet = 0;
                int i = 1;
                while (queryData.Table.Columns.Contains(string.Format("$cond_type{0}", i)))
                {
                    OdbClassManager.QueryConditionInfo info = new OdbClassManager.QueryConditionInfo();
                    conditions.Add(info);
                    info.Condition = new QueryConditionAttribute(
                        (QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData[string.Format("$cond_type{0}", i)], true));
                    if (i > 0 && (bool)queryData[string.Format("$cond_or{0}", i)])
                    {
                        currConditionSet++;
                    }
                    info.Condition.ConditionSet = currConditionSet;
                    info.Condition.ConditionField = (string)queryData[string.Format("$cond_property{0}", i)];
                    i++;
                }
            }

            EmitBeginQuery(context, queryData, maxRows, groupName);
            EmitSelect(context, conditions, maxRows, groupName);
            // When this returns true, the code continues an existing WHERE with AND; otherwise it
            // opens a new WHERE.
            bool emptyWhere = EmitWhereLimit(maxRows);
            currConditionSet = -1;
            int prmCounter = 0;
            foreach (OdbClassManager.QueryConditionInfo info in conditions)
            {
                // Parsed conditions never have a negative set, so -1 marks the first condition.
                if (currConditionSet == -1)
                {
                    if (emptyWhere)
                    {
                        EmitText(" AND ( (");
                    }
                    else
                    {
                        EmitText(" WHERE ( (");
                    }
                }
                else if (info.Condition.ConditionSet != currConditionSet)
                {
                    EmitText(" OR ");
                }
                else
                {
                    EmitText(" ) AND ( ");
                }
                currConditionSet = info.Condition.ConditionSet;
                EmitCondition(info.Condition, info.Field, queryInfo, queryData,
                    ++prmCounter);
            };
            // Closes the two parentheses opened with the first condition; with no conditions,
            // nothing was opened.
            if (currConditionSet != -1)
            {
                EmitText(" ) ) ");
            }
            EmitCustomWhere(context,emptyWhere, queryData);
            // Procedure queries sort by the query info's OrderBy, and all others by the row's raw
            // $orderBy text.
            if (queryInfo.IsProcedureQuery)
            {
                if (queryInfo.OrderBy != null)
                {
                    EmitText(" ORDER BY ");
                    EmitText(queryInfo.OrderBy);
                }
            }
            else
            {
                string sorting = (string)queryData["$orderBy"];
                if (!string.IsNullOrEmpty(sorting))
                {
                    EmitText(" ORDER BY ");
                    EmitText(sorting);
                }
            }
            EmitEndQuery(context, queryData, maxRows, groupName);
            SQLCommandEventArgs args = null;
            if (queryData != null)
            {
                args = new SQLCommandEventArgs(SQLCommandTypes.Select, CurrentCommand, queryInfo);
            };
            return EndStatement(args, queryData);
        }

        /// <summary>
        /// Writes the select list and the FROM clause with the main MetaData table as T1. It then
        /// adds one INNER JOIN for each Key condition after the first, and one more for a sort key
        /// that is not among the filters. For example, three distinct Key conditions and a sort on
        /// another key give joins T2, T3 and T4, with sortIndex 4.
        /// </summary>
        void EmitGCSelect(
            SQLBlockBuilder.StmtContext context,
            List<OdbClassManager.QueryConditionInfo> conditions,
            int maxRows,
            string group)
        {
            EmitText("SELECT ");
            if (maxRows > 0)
            {
                EmitSelectMax(context, maxRows);
            }
            // Select-list columns of the main class are qualified with T{keyCount}, which is T1 at
            // this point; related tables keep their real names.
            emitAsAlias = true;
            SelectTableList selectTables = new SelectTableList();
            EmitSelectTable(context.QueryInfo, context.ClassInfo, context.ClassInfo, selectTables, null, SelectDirection.None);
            emitAsAlias = false;
            EmitRelatedTables(context.QueryInfo, context.ClassInfo, selectTables, group);
            EmitText("\n    FROM ");
            // The first MetaData table written in FROM gets AS T1, after which EmitTableName
            // prints the alias.
            emitWithAlias = true;
            EmitSelectFrom(context, selectTables);
            emitAsAlias = false;

            bool firstKeyJoin = true;
            string lastKeyValue = string.Empty;
            for (int i = 0; i < conditions.Count; i++)
            {
                OdbClassManager.QueryConditionInfo info = conditions[i];
                OdbClassManager.QueryConditionInfo prevInfo;
                if (i > 0)
                    prevInfo = conditions[i - 1];
                else
                    prevInfo = null;
                OdbClassManager.QueryConditionInfo nextInfo;
                if (i + 1 < conditions.Count)
                    nextInfo = conditions[i + 1];
                else
                    nextInfo = null;
                // Same repeated-key skip as the WHERE pass, reading the row kept in
                // _tempQueryData.
                if (info.Condition.ConditionField == "Key")
                {
                    if (lastKeyValue == (string)_tempQueryData[(i * 4) + 3]
                        && prevInfo != null
                        && prevInfo.Condition.ConditionSet >= 0
                        && nextInfo != null
                        && nextInfo.Condition.ConditionSet >= 0)
                        continue;
                    lastKeyValue = (string)_tempQueryData[(i * 4) + 3];
                }

                if (info.Condition.ConditionField == "Key")
                {
                    // The first Key condition filters T1 itself, and each later one needs its own
                    // copy of the table.
                    if (!firstKeyJoin)
                        EmitJoin(context.ClassInfo);
                    else
                        firstKeyJoin = false;
                }
            };

            // A sort key that matches no filter needs its own join. sortIndex records that join's
            // alias number for the WHERE and ORDER BY text.
            if (!string.IsNullOrEmpty(sortField) && !isFilterSort)
            {
                EmitJoin(context.ClassInfo);
                sortIndex = keyCount;
            }
        }
        /// <summary>
        /// Turns a comma-separated value into quoted GUID literals for an IN clause. Each part is
        /// trimmed of spaces and single quotes, and empty parts are dropped. Every other part must
        /// parse as a Guid, or the Guid constructor throws FormatException. Output uses
        /// Guid.ToString's lowercase hyphenated form joined by commas, and a null value throws on
        /// ToString.
        /// </summary>
        private static string FormatGuidList(object value)
        {
            List<string> items = new List<string>();
            foreach (string item in value.ToString().Split(','))
            {
                string guidStr = item.Trim().Trim('\'').Trim();
                if (guidStr.Length > 0)
                    items.Add("'" + new Guid(guidStr).ToString() + "'");
            }
            return string.Join(",", items.ToArray());
        }
        /// <summary>
        /// Adds another copy of the MetaData table under the next alias Tn. The copy is tied to T1
        /// by Application, ContentID and LangID, so each alias is another metadata row of the same
        /// content item and language. keyCount is raised first, so EmitTableName prints the new
        /// number.
        /// </summary>
        private void EmitJoin(OdbClassManager.OdbClassInfo classInfo)
        {
            keyCount++;
            string strKeyCount = keyCount.ToString();

            EmitText(" INNER JOIN ");
            emitAsAlias = false;
            emitWithAlias = true;
            EmitTableName(classInfo);
            EmitText(" ON (T1.[Application] = T" + strKeyCount + ".[Application] AND T1.[ContentID] = T" + strKeyCount + ".[ContentID] AND T1.[LangID] = T" + strKeyCount + ".[LangID])");
        }
        /// <summary>
        /// In alias mode, MetaData is printed as its alias T{keyCount}. Otherwise the base name is
        /// printed and, in with-alias mode, followed once by AS T{keyCount}, after which alias mode
        /// is on. Other classes always get the base name.
        /// </summary>
        protected override void EmitTableName(OdbClassManager.OdbClassInfo dbClassInfo)
        {
            if (this.emitAsAlias && dbClassInfo.ActualClass == typeof(MetaData))
            {
                this.EmitText("T");
                this.EmitText(this.keyCount.ToString());
            }
            else
            {
                base.EmitTableName(dbClassInfo);

                if (this.emitWithAlias && dbClassInfo.ActualClass == typeof(MetaData))
                {
                    this.EmitText(" AS T");
                    this.EmitText(this.keyCount.ToString());
                    this.emitWithAlias = false;
                    this.emitAsAlias = true;
                }
            }
        }

        /// <summary>
        /// Parses $orderBy into sortField and sortDir and, when the field is a metadata key of this
        /// provider, picks the value column and alias to sort on. For example, " Author desc "
        /// gives sortField Author and sortDir DESC. Only the first space splits the text, and a
        /// direction other than ASC or DESC is dropped.
        /// </summary>
        private void SetSorting(List<OdbClassManager.QueryConditionInfo> conditions, DataRow queryData)
        {
            // A reused builder starts each query with no sort.
            sortField = sortCol = sortDir = string.Empty;
            isFilterSort = false;
            string sorting = (string)queryData["$orderBy"];
            if (!string.IsNullOrEmpty(sorting))
            {
                sortField = sorting.Trim();
                int i = sortField.IndexOf(' ');
                if (i > -1)
                {
                    sortDir = sortField.Substring(i + 1).Trim();
                    if (string.Equals(sortDir, "ASC", StringComparison.OrdinalIgnoreCase))
                        sortDir = "ASC";
                    else if (string.Equals(sortDir, "DESC", StringComparison.OrdinalIgnoreCase))
                        sortDir = "DESC";
                    else
                        sortDir = string.Empty;
                    sortField = sortField.Substring(0, i);
                }

                // A name that isn't a metadata key clears the sort and leaves sortCol empty, so
                // the callers append $orderBy as given.
                if (!ContentManager.Providers[provider.Name].MetaKeys.ContainsKey(sortField))
                {
                    sortField = string.Empty;
                    sortDir = string.Empty;
                    return;
                }

                IMetaInfo mKey = null;
                keyFields = 0;
                for (int j = 0; j < conditions.Count; j++)
                {
                    OdbClassManager.QueryConditionInfo info = conditions[j];
                    if (info.Condition.ConditionField == "Key")
                    {
                        keyFields++;

                        // A Key condition holds its key name in the positional parameter column
                        // p{j+1}. A match lets the sort reuse that filter's alias.
                        string key = (string)queryData["p" + (j + 1)];
                        if (sortField == key)
                        {
                            isFilterSort = true;
                            // Position of the matching condition among the Key conditions; for
                            // example, the second Key condition gives 2.
                            sortIndex = keyFields;
                            mKey = ContentManager.Providers[provider.Name].MetaKeys[sortField];

                            break;
                        }
                    }
                }

                // With no Key filters, the main table T1 is the sort row, so no join is added.
                if (keyFields == 0)
                {
                    isFilterSort = true;
                    sortIndex = 1;
                }
                if (mKey == null)
                {
                    mKey = ContentManager.Providers[provider.Name].MetaKeys[sortField];
                }
                
                // Other value types leave sortCol empty. The key row is still joined and filtered,
                // but ORDER BY falls back to the raw $orderBy.
                if (mKey.ValueType == MetaValueTypes.DateTime)
                {
                    sortCol = "DateTimeValue";
                }
                else if (mKey.ValueType == MetaValueTypes.ShortText)
                {
                    sortCol = "ShortText";
                }
                else if (mKey.ValueType == MetaValueTypes.LongText)
                {
                    sortCol = "LongText";
                }
                else if (mKey.ValueType == MetaValueTypes.Integer)
                {
                    sortCol = "IntegerValue";
                }
                else if (mKey.ValueType == MetaValueTypes.Float)
                {
                    sortCol = "FloatValue";
                }
            }
        }
    }
}
