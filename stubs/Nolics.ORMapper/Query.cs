// Replacement of the object mapper (a stand-in): queries. Query<T> collects conditions on properties and
// link paths, hands them to the provider's statement builder (Builders.cs) as one query-data row and turns
// the rows read into loaded objects; QueryProcedure<T> runs a stored procedure with the query's parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using Nolics.ORMapper.Base.OdbClassManager;
using Nolics.ORMapper.DataProviders;

namespace Nolics.ORMapper.Base
{
    public class Query
    {
        public virtual Type ActualType() { return GetType(); }
    }

    public class Query<T> : List<T> where T : class
    {
        OdbDataProvider provider;
        // One entry per AndCondition/OrCondition, in call order: condition, is-or, property path, value.
        readonly List<object[]> conditions = new List<object[]>();

        /// <summary>The provider the query loads from; unset means the default provider.</summary>
        public OdbDataProvider Provider { get { return provider ?? OdbDataProvider.Default; } set { provider = value; } }
        public string Group { get; set; }
        public string OrderBy { get; set; }

        public void AndCondition(string property, QueryCondition condition, object value) { conditions.Add(new[] { condition, false, property, value }); }
        public void OrCondition(string property, QueryCondition condition, object value) { conditions.Add(new[] { condition, true, property, value }); }

        public void LoadAll() { Load(0, 0); }

        /// <summary>Loads rows startRow to endRow - 1 in place of the current items; endRow 0 loads all rows from startRow.</summary>
        public void Load(int endRow, int startRow)
        {
            SQLDataProvider p = (SQLDataProvider)Provider;
            OdbClassInfo ci = OdbClassInfo.Get(typeof(T));
            OdbQueryInfo qi = new OdbQueryInfo(GetType(), ci, OrderBy);
            DataRow data = QueryData(qi);
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            SQLBlockBuilder b = p.GetSQLBuilder();
            try
            {
                using (IDataReader r = b.Run(new SQLBlockBuilder.StmtContext(qi, ci), data, endRow, Group))
                    for (int n = 0; (endRow <= 0 || n < endRow) && r.Read(); n++)
                    {
                        if (n < startRow) continue;
                        Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < r.FieldCount; i++) values[r.GetName(i)] = r.GetValue(i);
                        rows.Add(values);
                    }
            }
            finally { b.Release(); }
            // Objects are built after the reader is closed, as loading one (its group) may load others.
            Clear();
            GroupLoader loader = new GroupLoader(Group);
            foreach (Dictionary<string, object> values in rows)
                Add((T)ObDataCache.Current.Load(ci, values, p, loader));
        }

        // The query-data row of the builder contract: four columns per condition ($cond_type{i}, $cond_or{i},
        // $cond_property{i}, p{i}), then $orderBy.
        internal virtual DataRow QueryData(OdbQueryInfo qi)
        {
            DataTable t = new DataTable();
            for (int i = 1; i <= conditions.Count; i++)
            {
                t.Columns.Add("$cond_type" + i, typeof(string));
                t.Columns.Add("$cond_or" + i, typeof(bool));
                t.Columns.Add("$cond_property" + i, typeof(string));
                t.Columns.Add("p" + i, typeof(object));
            }
            t.Columns.Add("$orderBy", typeof(string));
            DataRow row = t.NewRow();
            for (int i = 0; i < conditions.Count; i++)
                for (int j = 0; j < 4; j++)
                    row[i * 4 + j] = j == 0 ? conditions[i][0].ToString() : conditions[i][j] ?? DBNull.Value;
            row["$orderBy"] = OrderBy ?? "";
            t.Rows.Add(row);
            return row;
        }

        public void Sort(string property, ListSortDirection direction)
        {
            PropertyInfo pi = typeof(T).GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
            Sort((a, b) => Comparer.Default.Compare(pi.GetValue(a, null), pi.GetValue(b, null)), direction);
        }

        public void Sort(Comparison<T> comparison, ListSortDirection direction)
        {
            Sort(direction == ListSortDirection.Descending ? (a, b) => comparison(b, a) : comparison);
        }
    }

    /// <summary>A query that runs the stored procedure named by its [QueryProcedure] with the [QueryCondition] properties as parameters.</summary>
    public class QueryProcedure<T> : Query<T> where T : class
    {
        protected virtual void nn_SaveQueryData(OdbQuerySerialization serInfo) { }

        // One column per parameter, named by the field name the query saves it under.
        internal override DataRow QueryData(OdbQueryInfo qi)
        {
            OdbQuerySerialization ser = new OdbQuerySerialization();
            nn_SaveQueryData(ser);
            DataTable t = new DataTable();
            foreach (string name in ser.Values.Keys) t.Columns.Add(name, typeof(object));
            DataRow row = t.NewRow();
            foreach (KeyValuePair<string, object> v in ser.Values) row[v.Key] = v.Value ?? DBNull.Value;
            t.Rows.Add(row);
            return row;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class QueryConditionAttribute : Attribute
    {
        public readonly QueryCondition Condition;
        public QueryConditionAttribute(QueryCondition condition) { Condition = condition; }
        /// <summary>The property path the condition is on, e.g. "ContentID" or "Parent.LangID".</summary>
        public string ConditionField { get; set; }
        public int ConditionSet { get; set; }

        /// <summary>The class that declares the last property of the path (the path's links followed from queryClass).</summary>
        public OdbClassInfo TargetClass(OdbClassInfo queryClass)
        {
            string[] path = ConditionField.Split('.');
            OdbClassInfo ci = queryClass;
            for (int i = 0; i < path.Length - 1; i++) ci = LinkOf(ci, path[i]).Target;
            return ci;
        }

        public FieldValueAttribute ConditionFieldInfo(OdbClassInfo queryClass)
        {
            ColumnInfo c = TargetClass(queryClass).Column(ConditionField.Split('.').Last());
            return c == null ? null : c.Value;
        }

        internal static LinkInfo LinkOf(OdbClassInfo ci, string property)
        {
            LinkInfo l = ci.Link(property);
            if (l == null) throw new ArgumentException(ci.ActualClass.Name + "." + property + " is no link");
            return l;
        }
    }
}

namespace Nolics.ORMapper.Base.OdbClassManager
{
    using Nolics.ORMapper.Base;

    /// <summary>What a builder knows of the query it writes.</summary>
    public class OdbQueryInfo
    {
        internal OdbQueryInfo(Type queryClass, OdbClassInfo classInfo, string orderBy)
        {
            QueryClass = queryClass;
            ClassInfo = classInfo;
            QueryProcedureAttribute pa = (QueryProcedureAttribute)Attribute.GetCustomAttribute(queryClass, typeof(QueryProcedureAttribute));
            if (pa == null) return;
            ProcedureName = pa.ProcedureName;
            OrderBy = orderBy;
            Conditions = new List<QueryConditionInfo>();
            foreach (PropertyInfo p in queryClass.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                QueryConditionAttribute qc = (QueryConditionAttribute)Attribute.GetCustomAttribute(p, typeof(QueryConditionAttribute));
                if (qc == null) continue;
                Conditions.Add(new QueryConditionInfo { Condition = qc, Field = FieldValueAttribute.Of(p) });
            }
        }

        /// <summary>The query's own class (a Query subclass), not the class it loads.</summary>
        public Type QueryClass { get; private set; }
        public OdbClassInfo ClassInfo { get; private set; }
        public bool IsProcedureQuery { get { return Conditions != null; } }
        public int MaxRows { get { return 0; } }
        /// <summary>The parameters of a procedure query; null for other queries, whose conditions are in the query data.</summary>
        public List<QueryConditionInfo> Conditions { get; private set; }
        public string OrderBy { get; private set; }
        internal string ProcedureName { get; private set; }
    }

    public class QueryConditionInfo
    {
        public QueryConditionAttribute Condition { get; set; }
        /// <summary>The value attribute of a procedure query's parameter; null for ad-hoc conditions.</summary>
        public FieldValueAttribute Field { get; internal set; }
    }
}
