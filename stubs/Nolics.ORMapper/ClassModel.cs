// Replacement of the object mapper (a stand-in): the class model, read from the mapping attributes
// of the mapped classes, and the loading of objects from data rows.
//
// Internal API for the other mapper parts:
//   OdbClassInfo.Get(Type t)          model of a mapped class ([NObject]); null for an unmapped type. Cached.
//   ci.ActualClass, ci.TableName, ci.Columns (List<ColumnInfo>), ci.Keys (primary key columns by Ordinal),
//   ci.Links (List<LinkInfo>), ci.Indexes (index name -> columns)
//   ci.Column(name)                   column by property name or by field name (case-insensitive), else null
//   ci.Link(name)                     by property name, else null
//   ColumnInfo: Property, Name (property name), Field (column name = Value.EffectiveFieldName), Type (CLR type),
//               Value (the FieldValueAttribute), Length, IsKey, SqlType, ToDb(value) (a CLR value
//               to a command parameter value, through the attribute's ValueToDS where it has one)
//   LinkInfo:   Property, Target (OdbClassInfo), Fields (this class's columns in LinkFields order, matching
//               Target.Keys), Constraint, Groups
//   OdbClassInfo.Quote(name)          "[name]"
//   OdbClassInfo.Select(p, ci, where, args, loader)  runs "SELECT * FROM table WHERE where" with args bound
//                                     to @p0, @p1, ... and materializes every row (List<IOdbView>)
//   new GroupLoader(string group)     the group name of a load (null = default group)
//   ObDataCache.Current.Load(ci, IDictionary<string, object> values, p, loader)  the object of a row through
//                                     the identity map: the live instance with its key reloaded, else a new one;
//                                     calls IOdbView.LoadDSData, then LoadedDSData(loader)
//   new OdbSerializationLoad(IDictionary<string, object> values, OdbDataProvider p, ObDataCache c, OdbSerializationSave own)
//   FieldValueAttribute.Of(PropertyInfo p)  the value attribute of any property (also a query's) with its
//                                     property name set, so EffectiveFieldName works; null when there is none
//   OdbDataProvider.Default           the provider a query without one uses (the last one created)
//   SQLDataProvider.Open()            an open MySqlConnection of the provider
//   OdbClass.Find(Type t, ObKey key, IOdbView owner)  the object with that key: from owner's transaction, else loaded
//   OdbClassHelper.InTransaction(tran, t, key)  the object of type t with that key in tran, or null
//   Transaction.Objects               the objects of a transaction, in the order they were enlisted
//   OdbQuerySerialization.Values      what nn_SaveQueryData wrote, by name
//   The stored procedure sf_GetCntMetaData(IN _ContentID CHAR(36)) ships in src/Schema (applied by Upgrade).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

namespace Nolics.ORMapper.Base.OdbClassManager
{
    public class OdbClassInfo
    {
        static readonly Dictionary<Type, OdbClassInfo> cache = new Dictionary<Type, OdbClassInfo>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public Type ActualClass { get; private set; }
        public OdbClassInfo DeclaringClass(FieldValueAttribute field) { return this; }

        internal string TableName;
        internal List<ColumnInfo> Columns = new List<ColumnInfo>();
        internal List<ColumnInfo> Keys;
        internal List<LinkInfo> Links = new List<LinkInfo>();
        internal Dictionary<string, List<ColumnInfo>> Indexes = new Dictionary<string, List<ColumnInfo>>();

        internal static OdbClassInfo Get(Type type)
        {
            lock (cache)
            {
                OdbClassInfo ci;
                if (cache.TryGetValue(type, out ci)) return ci;
                NObjectAttribute no = (NObjectAttribute)Attribute.GetCustomAttribute(type, typeof(NObjectAttribute));
                if (no == null) return null;
                ci = new OdbClassInfo { ActualClass = type, TableName = no.TableName ?? type.Name };
                cache[type] = ci;   // before the links, which may point back to this class
                ci.Build();
                return ci;
            }
        }

        void Build()
        {
            PropertyInfo[] props = ActualClass.GetProperties(All);
            foreach (PropertyInfo p in props)
            {
                FieldValueAttribute v = FieldValueAttribute.Of(p);
                NControlPropertyAttribute nc = (NControlPropertyAttribute)Attribute.GetCustomAttribute(p, typeof(NControlPropertyAttribute));
                if (v == null && nc == null) continue;
                Columns.Add(new ColumnInfo
                {
                    Property = p, Value = v, Type = p.PropertyType, KeyOrdinal = nc == null ? -1 : nc.Ordinal,
                    Field = v != null ? v.EffectiveFieldName : p.Name
                });
            }
            Keys = Columns.Where(c => c.IsKey).OrderBy(c => c.KeyOrdinal).ToList();
            foreach (PropertyInfo p in props)
            {
                foreach (IndexAttribute ix in Attribute.GetCustomAttributes(p, typeof(IndexAttribute)))
                    AddIndex(ix.Name, Column(p.Name));
                LinkToAttribute lt = (LinkToAttribute)Attribute.GetCustomAttribute(p, typeof(LinkToAttribute));
                if (lt != null)
                {
                    LinkInfo li = new LinkInfo { Property = p, Attribute = lt, Target = Get(p.PropertyType) };
                    foreach (string f in (lt.LinkFields ?? "").Split(','))
                        if (f.Trim().Length > 0) li.Fields.Add(Column(f.Trim()));
                    Links.Add(li);
                    if (lt.Indexed) AddIndex("IX_" + TableName + "_" + p.Name, li.Fields.ToArray());
                }
            }
        }

        void AddIndex(string name, params ColumnInfo[] cols)
        {
            List<ColumnInfo> l;
            if (!Indexes.TryGetValue(name, out l)) Indexes[name] = l = new List<ColumnInfo>();
            l.AddRange(cols.Where(c => c != null && !l.Contains(c)));
        }

        internal ColumnInfo Column(string name)
        {
            return Columns.FirstOrDefault(c => c.Name == name) ?? Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? Columns.FirstOrDefault(c => string.Equals(c.Field, name, StringComparison.OrdinalIgnoreCase));
        }
        internal LinkInfo Link(string name) { return Links.FirstOrDefault(l => l.Property.Name == name); }

        internal static string Quote(string name) { return "[" + name + "]"; }

        internal static List<IOdbView> Select(OdbDataProvider p, OdbClassInfo ci, string where, IList<object> args, GroupLoader loader)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (var con = ((SQLDataProvider)p).Open())
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM " + Quote(ci.TableName) + " WHERE " + where;
                for (int i = 0; i < args.Count; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < r.FieldCount; i++) values[r.GetName(i)] = r.GetValue(i);
                        rows.Add(values);
                    }
            }
            // Objects are built after the reader is closed, as loading one may load others.
            return rows.Select(values => ObDataCache.Current.Load(ci, values, p, loader)).ToList();
        }

        // "[a] = @p0 AND [b] = @p1 ..." over the columns, numbering from start.
        internal static string Where(IList<ColumnInfo> cols, int start = 0)
        {
            return string.Join(" AND ", cols.Select((c, i) => Quote(c.Field) + " = @p" + (start + i)));
        }
    }

    internal class ColumnInfo
    {
        internal PropertyInfo Property;
        internal FieldValueAttribute Value;
        internal Type Type;
        internal string Field;
        internal int KeyOrdinal = -1;
        internal string Name { get { return Property.Name; } }
        internal bool IsKey { get { return KeyOrdinal >= 0; } }
        internal int Length { get { StringValueAttribute s = Value as StringValueAttribute; return s == null ? 0 : s.Length; } }

        internal string SqlType
        {
            get
            {
                Type t = Nullable.GetUnderlyingType(Type) ?? Type;
                if (t == typeof(string)) return Length > 0 ? "NVARCHAR(" + Length + ")" : "LONGTEXT";
                if (t == typeof(Guid)) return "CHAR(36)";
                if (t == typeof(long)) return "BIGINT";
                if (t == typeof(double) || t == typeof(float)) return "DOUBLE";
                if (t == typeof(DateTime)) return "DATETIME(3)";
                if (t == typeof(byte[])) return "LONGBLOB";
                if (t == typeof(bool)) return ((BooleanValueAttribute)Value)?.AsInteger == true ? "INT" : "TINYINT(1)";
                return "INT";
            }
        }

        // A CLR value of this column as a command parameter value.
        internal object ToDb(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (Value != null)
            {
                MethodInfo m = Value.GetType().GetMethod("ValueToDS", BindingFlags.Public | BindingFlags.Static, null, new[] { v.GetType() }, null);
                if (m != null) v = m.Invoke(null, new[] { v });
            }
            return OdbSerializationSave.ToDb(v);
        }
    }

    internal class LinkInfo
    {
        internal PropertyInfo Property;
        internal LinkToAttribute Attribute;
        internal OdbClassInfo Target;
        internal List<ColumnInfo> Fields = new List<ColumnInfo>();
        internal ConstraintModes Constraint { get { return Attribute.Constraint; } }
        internal string Groups { get { return Attribute.Groups; } }
    }
}
