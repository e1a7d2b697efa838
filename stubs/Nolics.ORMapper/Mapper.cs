// Replacement of the object mapper (a stand-in written from its callers in src/): object life cycle,
// transactions, the identity map, keys, links, relations, the mapping attributes and their value conversions,
// schema upgrade and the data providers, over MySqlConnector against MariaDB (sql_mode=MSSQL). Queries are in
// Query.cs, the statement builders in Builders.cs, the class model in ClassModel.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using MySqlConnector;
using Nolics.ORMapper.Base.OdbClassManager;
using Nolics.ORMapper.DataProviders;

namespace Nolics.ORMapper.Base
{
    // Created is the state a new object is in until its commit, the same as New: the callers test
    // New while it is being created (EditingObject, the command names) and Created while its commit
    // verifies it (ContentVersion.VerifyObject).
    public enum OdbObjectStates { Transient = 0, New = 1, Created = New, Unchanged, Deleted }

    public interface IOdbView
    {
        OdbDataProvider Provider { get; }
        ObDataCache Cache { get; }
        IOdbView LoadDSData(OdbSerializationLoad serInfo);
        void LoadedDSData(GroupLoader loader);
        void SaveDSData(OdbSerializationSave serInfo);
        void Attach(OdbDataProvider provider, ObDataCache cache);
    }

    public interface IOdbClass : IOdbView
    {
        OdbObjectStates CurrentState { get; }
        Transaction CurrentTransaction { get; }
        ObKey GetPrimaryKey();
        void Undelete();
        void BeginCommit();
        void Join(Transaction tran);
        void Leave(Transaction tran, bool undo);
        ObKey GetForeignKey(int index);
        ObKey GetForeignKey(Type keyType);
        void Delete();
        void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache);
    }

    public interface IOdbEventCreate { void CreateObject(OdbDataProvider provider); }
    public interface IOdbEventDelete { void DeleteObject(); }
    public interface IOdbEventEdit { void EditObject(); void EditingObject(Transaction transaction); }
    public interface IOdbEventVerify { void VerifyObject(); }

    public class OdbDataProvider
    {
        internal static readonly List<Type> Registered = new List<Type>();
        static readonly List<Assembly> assemblies = new List<Assembly>();
        internal static OdbDataProvider Default;

        public OdbDataProvider() { Default = this; }
        public string Name { get; set; }

        public static void RegisterAssembly(Assembly asm)
        {
            lock (Registered)
            {
                if (assemblies.Contains(asm)) return;
                assemblies.Add(asm);
                Registered.AddRange(asm.GetTypes().Where(t => Attribute.IsDefined(t, typeof(NObjectAttribute))));
            }
        }

        internal static IEnumerable<string> SchemaScripts()
        {
            foreach (Assembly asm in assemblies.ToArray())
                foreach (string res in asm.GetManifestResourceNames().Where(n => n.EndsWith(".sql")).OrderBy(n => n))
                    using (StreamReader r = new StreamReader(asm.GetManifestResourceStream(res)))
                        foreach (string s in Regex.Split(r.ReadToEnd(), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                            if (s.Trim().Length > 0) yield return s;
        }

        public virtual void Upgrade() { }
    }

    // The identity map: one live instance per provider, mapped class and primary key, held weakly.
    // A row whose object is alive reloads that instance (see OdbSerializationLoad.GetValue).
    public class ObDataCache
    {
        public static ObDataCache Current { get; } = new ObDataCache();
        readonly ConditionalWeakTable<OdbDataProvider, Dictionary<string, WeakReference>> maps = new ConditionalWeakTable<OdbDataProvider, Dictionary<string, WeakReference>>();

        // The object of a row: the live one with the row's key, else a new one; it is in the map before its groups load.
        internal IOdbView Load(OdbClassInfo ci, IDictionary<string, object> values, OdbDataProvider p, GroupLoader loader)
        {
            Dictionary<string, WeakReference> map = maps.GetOrCreateValue(p);
            string key = Key(ci, f => values.ContainsKey(f) ? values[f] : null);
            WeakReference w;
            IOdbView obj = null;
            lock (map) if (key != null && map.TryGetValue(key, out w)) obj = w.Target as IOdbView;
            OdbSerializationSave own = null;
            if (obj != null) obj.SaveDSData(own = new OdbSerializationSave());
            else obj = (IOdbView)Activator.CreateInstance(ci.ActualClass, true);
            obj = obj.LoadDSData(new OdbSerializationLoad(values, p, this, own));
            Put(map, key, obj);
            obj.LoadedDSData(loader);
            return obj;
        }

        // At commit, before the objects leave: an object leaves the map under its original key and, unless deleted, enters it under its key.
        internal void Committed(IOdbClass o)
        {
            OdbClassInfo ci = OdbClassInfo.Get(o.GetType());
            if (o.Provider == null) return;
            OdbSerializationSave s = new OdbSerializationSave();
            o.SaveDSData(s);
            Dictionary<string, WeakReference> map = maps.GetOrCreateValue(o.Provider);
            string original = Key(ci, f => s.Values.ContainsKey(f) ? s.Values[f][1] : null);
            WeakReference w;
            lock (map) if (original != null && map.TryGetValue(original, out w) && w.Target == o) map.Remove(original);
            if (o.CurrentState != OdbObjectStates.Deleted) Put(map, Key(ci, f => s.Values.ContainsKey(f) ? s.Values[f][0] : null), o);
        }

        // Entries of collected objects are dropped now and then.
        static void Put(Dictionary<string, WeakReference> map, string key, object obj)
        {
            if (key == null) return;
            lock (map)
            {
                map[key] = new WeakReference(obj);
                if (map.Count % 1024 == 0)
                    foreach (string k in map.Where(e => !e.Value.IsAlive).Select(e => e.Key).ToList()) map.Remove(k);
            }
        }

        // Class and key values, as the store holds them; null while a key part is unset.
        static string Key(OdbClassInfo ci, Func<string, object> value)
        {
            string key = ci.ActualClass.FullName;
            foreach (ColumnInfo k in ci.Keys)
            {
                object v = OdbSerializationSave.ToDb(value(k.Field));
                if (v is DBNull) return null;
                key += "\n" + Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            }
            return key;
        }
    }

    public class GroupLoader
    {
        internal readonly string Group;
        internal GroupLoader(string group) { Group = group; }
    }

    public class OdbSerializationLoad
    {
        readonly IDictionary<string, object> values;
        readonly OdbSerializationSave own;
        internal readonly OdbDataProvider Provider;
        internal readonly ObDataCache Cache;
        internal OdbSerializationLoad(IDictionary<string, object> values, OdbDataProvider provider, ObDataCache cache, OdbSerializationSave own)
        {
            this.values = values; Provider = provider; Cache = cache; this.own = own;
        }
        // The stored value is the original, and the current value unless a reloaded object (own: what it
        // saves) had changed it.
        public object GetValue(string name, bool original)
        {
            object v;
            object[] mine;
            if (!original && own != null && own.Values.TryGetValue(name, out mine) && !Equals(mine[0], mine[1])) v = mine[0];
            else values.TryGetValue(name, out v);
            return v is DBNull ? null : v;
        }
    }

    public class OdbSerializationSave
    {
        internal readonly Dictionary<string, object[]> Values = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<string> Names = new List<string>();
        public void SetValue(string name, IOdbView obj, object value, object originalValue, Type type)
        {
            if (!Values.ContainsKey(name)) Names.Add(name);
            Values[name] = new[] { value, originalValue };
        }

        internal static object ToDb(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is Enum) return Convert.ToInt32(v);
            if (v is Guid) return ((Guid)v).ToString("D");
            if (v is bool) return (bool)v ? 1 : 0;
            return v;
        }
    }

    public class OdbQuerySerialization
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public void SetValue(string name, object query, object value, object originalValue, Type type) { Values[name] = value; }
    }

    public class Transaction : IEnumerable
    {
        internal readonly List<IOdbClass> Objects = new List<IOdbClass>();
        internal bool Committing;
        bool rolledBack;

        public event EventHandler BeginCommit;
        public event EventHandler EndCommit;

        public void Create(IOdbClass obj, OdbDataProvider provider)
        {
            if (obj.CurrentTransaction != this) obj.Create(this, provider, ObDataCache.Current);
        }
        public void Join(IOdbClass obj) { obj.Join(this); }
        public void Leave(IOdbClass obj) { obj.Leave(this, false); }

        // An object still in another transaction (one never committed) leaves it to be deleted in this one.
        public void Delete(IOdbClass obj)
        {
            if (obj.CurrentTransaction != this) { obj.CurrentTransaction?.Leave(obj); obj.Join(this); }
            if (obj.CurrentState != OdbObjectStates.Deleted) obj.Delete();
        }

        public void Commit()
        {
            rolledBack = false;
            BeginCommit?.Invoke(this, EventArgs.Empty);
            // A BeginCommit handler that rolled the transaction back ends the commit.
            if (rolledBack) { BeginCommit = null; EndCommit = null; return; }
            // Every object is verified before anything is written; verifying may enlist more objects.
            for (int i = 0; i < Objects.Count; i++) Objects[i].BeginCommit();
            Write();
            foreach (IOdbClass o in Objects) ObDataCache.Current.Committed(o);
            Committing = true;
            try { foreach (IOdbClass o in Objects.ToArray()) o.Leave(this, false); }
            finally { Committing = false; Objects.Clear(); }
            EventHandler end = EndCommit;
            BeginCommit = null; EndCommit = null;
            end?.Invoke(this, EventArgs.Empty);
        }

        void Write()
        {
            IOdbClass first = Objects.FirstOrDefault(o => o.Provider != null);
            if (first == null) return;
            using (MySqlConnection con = ((SQLDataProvider)first.Provider).Open())
            using (MySqlTransaction dbt = con.BeginTransaction())
            {
                foreach (IOdbClass o in Objects)
                {
                    if (o.Provider == null) continue;
                    OdbClassInfo ci = OdbClassInfo.Get(o.GetType());
                    OdbSerializationSave s = new OdbSerializationSave();
                    o.SaveDSData(s);
                    List<object> keys = ci.Keys.Select(k => OdbSerializationSave.ToDb(s.Values[k.Field][1])).ToList();
                    List<ColumnInfo> cols = s.Names.Select(n => ci.Column(n)).Where(c => c != null).ToList();
                    List<object> vals = cols.Select(c => OdbSerializationSave.ToDb(s.Values[c.Field][0])).ToList();
                    string table = OdbClassInfo.Quote(ci.TableName);
                    if (o.CurrentState == OdbObjectStates.Deleted)
                    {
                        if (OdbClassHelper.Extra(o).BeforeDelete != OdbObjectStates.Unchanged) continue;
                        Exec(con, dbt, "DELETE FROM " + table + " WHERE " + OdbClassInfo.Where(ci.Keys), keys);
                        // Rows of classes that link here with Constraint=Cascade go with it.
                        foreach (OdbClassInfo child in OdbDataProvider.Registered.Select(OdbClassInfo.Get))
                            foreach (LinkInfo l in child.Links.Where(l => l.Target == ci && l.Constraint == ConstraintModes.Cascade))
                                Exec(con, dbt, "DELETE FROM " + OdbClassInfo.Quote(child.TableName) + " WHERE " + OdbClassInfo.Where(l.Fields), keys);
                    }
                    else if (o.CurrentState == OdbObjectStates.New)
                        Exec(con, dbt, "INSERT INTO " + table + " (" + string.Join(", ", cols.Select(c => OdbClassInfo.Quote(c.Field)))
                            + ") VALUES (" + string.Join(", ", cols.Select((c, i) => "@p" + i)) + ")", vals);
                    else
                        Exec(con, dbt, "UPDATE " + table + " SET " + string.Join(", ", cols.Select((c, i) => OdbClassInfo.Quote(c.Field) + " = @p" + i))
                            + " WHERE " + OdbClassInfo.Where(ci.Keys, cols.Count), vals.Concat(keys).ToList());
                }
                dbt.Commit();
            }
        }

        static void Exec(MySqlConnection con, MySqlTransaction dbt, string sql, IList<object> args)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, con, dbt))
            {
                for (int i = 0; i < args.Count; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                cmd.ExecuteNonQuery();
            }
        }

        public void Rollback()
        {
            rolledBack = true;
            foreach (IOdbClass o in Objects.ToArray()) o.Leave(this, true);
            Objects.Clear();
        }

        public IEnumerator GetEnumerator() { return Objects.ToArray().GetEnumerator(); }
    }

    [Serializable]
    public abstract class ObKey
    {
        [NonSerialized] internal OdbDataProvider Provider;
        internal readonly bool IsNull;
        protected ObKey(OdbDataProvider provider) { Provider = provider; }
        protected ObKey(ObKey key) { Provider = key.Provider; IsNull = key.IsNull; }
        protected ObKey(OdbDataProvider provider, DBNull nullKey) { Provider = provider; IsNull = true; }
        protected abstract bool KeysEqual(ObKey key);
        protected abstract int KeysHash();
        public abstract object[] Keys();
        public static int AddHash(int h1, int h2) { return h1 * 31 + h2; }

        // Null keys equal nothing; keys of different types are never compared.
        public override bool Equals(object obj)
        {
            ObKey k = obj as ObKey;
            return k != null && k.GetType() == GetType() && !IsNull && !k.IsNull && KeysEqual(k);
        }
        public override int GetHashCode() { return IsNull ? 0 : KeysHash(); }
    }

    public static class OdbClassHelper
    {
        internal class ObjectExtra { internal HashSet<string> Assigned = new HashSet<string>(); internal OdbObjectStates BeforeDelete; }
        static readonly ConditionalWeakTable<object, ObjectExtra> extras = new ConditionalWeakTable<object, ObjectExtra>();
        internal static ObjectExtra Extra(object obj) { return extras.GetOrCreateValue(obj); }

        public static void ContructClass(IOdbView obj) { }

        // Assignments are only noted: the properties assigned on a never stored object are what
        // LoadByPrimaryKey matches on besides the key. Never attached means no provider: a new
        // CmsContentBase starts Unchanged, not Transient.
        public static void CheckAssign(IOdbView obj, string property, object oldValue, object newValue)
        {
            IOdbClass c = obj as IOdbClass;
            if (c != null && c.Provider == null) Extra(obj).Assigned.Add(property);
        }
        public static void CheckCPAssign(IOdbView obj, string property, object oldValue, object newValue) { CheckAssign(obj, property, oldValue, newValue); }
        public static void CheckLinkAssign<T>(IOdbView obj, string property, LinkToValue<T> link, T newValue) where T : class { }
        public static void UpdateFK(IOdbView obj, Type fkType) { }

        public static void PropertyChanged(PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        public static void BeginLoadClass(IOdbClass obj, OdbSerializationLoad serInfo) { }

        public static IOdbView EndLoadClass(IOdbClass obj, OdbSerializationLoad serInfo, ref OdbObjectStates state, ref Transaction tran, ref OdbDataProvider provider, ref ObDataCache cache)
        {
            // A reloaded object that belongs to a transaction keeps its state there.
            if (tran == null) state = OdbObjectStates.Unchanged;
            provider = serInfo.Provider;
            cache = serInfo.Cache;
            return obj;
        }

        public static void SaveClass(IOdbView obj, OdbSerializationSave serInfo) { }

        public static void CreateClass(IOdbClass obj, Transaction tran, OdbDataProvider provider, ObDataCache cache, ref OdbObjectStates state, ref OdbDataProvider providerField, ref ObDataCache cacheField)
        {
            providerField = provider;
            cacheField = cache;
            state = OdbObjectStates.New;
            (obj as IOdbEventCreate)?.CreateObject(provider);
            if (tran != null) obj.Join(tran);
        }

        public static void UndeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            if (state == OdbObjectStates.Deleted) state = Extra(obj).BeforeDelete;
        }

        public static void AttachProvider(IOdbClass obj, OdbDataProvider provider, ObDataCache cache, ref OdbObjectStates state, ref OdbDataProvider providerField, ref ObDataCache cacheField)
        {
            providerField = provider;
            cacheField = cache;
            if (state == OdbObjectStates.Transient) state = OdbObjectStates.Unchanged;
        }

        // The object's own delete handler runs first, while it still has its live state.
        public static void DeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            if (state == OdbObjectStates.Deleted) return;
            (obj as IOdbEventDelete)?.DeleteObject();
            Extra(obj).BeforeDelete = state;
            state = OdbObjectStates.Deleted;
        }

        // Runs in IOdbClass.BeginCommit: edit events for objects that are saved, then verification.
        public static void VerifyClass(IOdbClass obj)
        {
            OdbObjectStates state = obj.CurrentState;
            IOdbEventEdit edit = obj as IOdbEventEdit;
            if (edit != null && state != OdbObjectStates.Deleted)
            {
                if (state != OdbObjectStates.New) edit.EditObject();
                edit.EditingObject(obj.CurrentTransaction);
            }
            (obj as IOdbEventVerify)?.VerifyObject();
        }

        public static void JoinTransaction(IOdbClass obj, Transaction tran, ref Transaction tranField, ref OdbObjectStates state)
        {
            if (tranField == tran) return;
            if (tranField != null) throw new InvalidOperationException("The object already belongs to another transaction.");
            tranField = tran;
            tran.Objects.Add(obj);
        }

        // Leaving with undo drops what the transaction did; a commit stores new objects. A plain
        // Leave keeps the pending state, so another transaction that joins the object writes it.
        public static void LeaveTransaction(IOdbClass obj, Transaction tran, bool undo, ref Transaction tranField, ref OdbObjectStates state)
        {
            if (tran != null) tran.Objects.Remove(obj);
            tranField = null;
            if (undo)
            {
                if (state == OdbObjectStates.Deleted) state = Extra(obj).BeforeDelete;
                if (state == OdbObjectStates.New) state = OdbObjectStates.Transient;
            }
            else if (tran != null && tran.Committing && state == OdbObjectStates.New)
                state = OdbObjectStates.Unchanged;
        }

        // The object of type t with this key among the live objects of a transaction, or null.
        internal static IOdbClass InTransaction(Transaction tran, Type t, ObKey key)
        {
            return tran?.Objects.FirstOrDefault(o => t.IsInstanceOfType(o) && key.Equals(o.GetPrimaryKey()));
        }

        internal static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
    }

    public static class OdbClass
    {
        // Matches the key parts that are set (not at their default) and the other properties
        // assigned since the example object was made; returns the first row, or null.
        public static IOdbClass LoadByPrimaryKey(this IOdbClass obj, OdbDataProvider provider, ObDataCache cache)
        {
            OdbClassInfo ci = OdbClassInfo.Get(obj.GetType());
            HashSet<string> assigned = OdbClassHelper.Extra(obj).Assigned;
            List<string> where = new List<string>();
            List<object> args = new List<object>();
            foreach (ColumnInfo c in ci.Columns)
            {
                object v = c.Property.GetValue(obj, null);
                if (c.IsKey ? Equals(v, OdbClassHelper.DefaultOf(c.Type)) : !assigned.Contains(c.Name)) continue;
                object dbv = c.ToDb(v);
                if (dbv is DBNull) { where.Add(OdbClassInfo.Quote(c.Field) + " IS NULL"); continue; }
                where.Add(OdbClassInfo.Quote(c.Field) + " = @p" + args.Count);
                args.Add(dbv);
            }
            if (where.Count == 0) return null;
            return OdbClassInfo.Select(provider ?? obj.Provider ?? OdbDataProvider.Default, ci, string.Join(" AND ", where), args, new GroupLoader(null))
                .FirstOrDefault() as IOdbClass;
        }

        public static IOdbClass LoadByPrimaryKey(this IOdbClass obj) { return LoadByPrimaryKey(obj, null, ObDataCache.Current); }

        // Loads the object of type t with this key: from the owner's transaction when it is there,
        // else from the store (the live instance, through the cache).
        internal static object Find(Type t, ObKey key, IOdbView owner)
        {
            if (key.IsNull) return null;
            IOdbClass o = OdbClassHelper.InTransaction((owner as IOdbClass)?.CurrentTransaction, t, key);
            if (o != null) return o.CurrentState == OdbObjectStates.Deleted ? null : o;
            OdbDataProvider p = key.Provider ?? owner?.Provider ?? OdbDataProvider.Default;
            OdbClassInfo ci = OdbClassInfo.Get(t);
            object[] keys = key.Keys();
            return OdbClassInfo.Select(p, ci, OdbClassInfo.Where(ci.Keys), ci.Keys.Select((k, i) => k.ToDb(keys[i])).ToList(), null).FirstOrDefault();
        }
    }

    internal interface ILinkValue { void Set(object value); }

    public struct LinkToValue<T> : ILinkValue where T : class
    {
        T value;
        // Loads the target once; a target not found is looked for again on the next call.
        public void Resolve(ObKey key, IOdbView owner) { if (value == null) value = (T)OdbClass.Find(typeof(T), key, owner); }
        public void ResolveNull() { value = null; }
        public void Unresolve() { value = null; }
        public T Value { get { return value; } }
        void ILinkValue.Set(object v) { value = (T)v; }
    }

    [Serializable]
    public class Relation<T> : List<T> where T : class
    {
        [NonSerialized] readonly IOdbClass parent;
        readonly string linkProperty;

        protected Relation(IOdbClass parent, string linkProperty, bool fLoaded)
        {
            this.parent = parent;
            this.linkProperty = linkProperty;
        }

        public void DoAutoRefresh(ObKey foreignKey) { Fill(foreignKey); }

        // Only named groups are loaded with their owner; the default group is loaded on access.
        public void LoadRelation2(GroupLoader loader, ObKey foreignKey, string group)
        {
            if (group != null && loader != null && loader.Group == group) Fill(foreignKey);
        }

        // Children whose link to the owner cascades are deleted with it; other links leave them.
        public void CheckDelete(ObKey foreignKey, string linkProperty)
        {
            LinkInfo link = OdbClassInfo.Get(typeof(T)).Link(linkProperty);
            Transaction tran = parent.CurrentTransaction;
            if (link != null && link.Constraint == ConstraintModes.Cascade && tran != null)
                foreach (T child in ToArray()) tran.Delete((IOdbClass)(object)child);
        }

        public void Sort(string property, ListSortDirection direction)
        {
            PropertyInfo p = typeof(T).GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            int sign = direction == ListSortDirection.Descending ? -1 : 1;
            Sort((a, b) => sign * Comparer.Default.Compare(p.GetValue(a, null), p.GetValue(b, null)));
        }

        // The stored children whose link fields equal the key, as the owner's transaction sees them:
        // its instances replace stored ones, its deleted ones are left out and its new ones added.
        void Fill(ObKey fk)
        {
            Clear();
            OdbClassInfo ci = OdbClassInfo.Get(typeof(T));
            LinkInfo link = ci.Link(linkProperty);
            if (fk.IsNull) return;
            Transaction tran = parent.CurrentTransaction;
            object[] keys = fk.Keys();
            List<object> args = link.Fields.Select((f, i) => f.ToDb(keys[i])).ToList();
            OdbDataProvider p = parent.Provider ?? fk.Provider;
            if (p != null)
                foreach (IOdbClass child in OdbClassInfo.Select(p, ci, OdbClassInfo.Where(link.Fields), args, null))
                {
                    IOdbClass o = OdbClassHelper.InTransaction(tran, typeof(T), child.GetPrimaryKey());
                    if (o == null)
                    {
                        FieldInfo f = typeof(T).GetField("_fld__" + linkProperty, BindingFlags.Instance | BindingFlags.NonPublic);
                        object box = f?.GetValue(child);
                        if (box is ILinkValue) { ((ILinkValue)box).Set(parent); f.SetValue(child, box); }
                        Add((T)child);
                    }
                    else if (o.CurrentState != OdbObjectStates.Deleted) Add((T)o);
                }
            if (tran != null)
                foreach (IOdbClass o in tran.Objects.ToArray())
                    if (o is T && o.CurrentState == OdbObjectStates.New && !Contains((T)o)
                        && link.Fields.Select((f, i) => Equals(f.ToDb(f.Property.GetValue(o, null)), args[i])).All(b => b))
                        Add((T)o);
        }
    }

    public enum QueryCondition { Equal = 0, Equals = 0, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Like, IsNull, IsNotNull }
    public enum NControlPropertyTypes { AutoControl, Key, PrimaryKey, PrimaryKeyPart, PrimaryKeyProperty, ReadOnly, Tracked }
    public enum ConstraintModes { None = 0, NoConstraint, Cascade, Ignore }

    [AttributeUsage(AttributeTargets.Class)] public class NObjectAttribute : Attribute { public string TableName { get; set; } public string ClassName { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public class DataSourceAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)]
    public class NControlPropertyAttribute : Attribute
    {
        public NControlPropertyAttribute() { }
        public NControlPropertyAttribute(NControlPropertyTypes type) { }
        public int Ordinal { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class FieldValueAttribute : Attribute
    {
        internal string PropertyName;
        public string FieldName { get; set; }
        public bool Mandatory { get; set; }
        public string EffectiveFieldName { get { return FieldName ?? PropertyName; } }

        internal static FieldValueAttribute Of(PropertyInfo p)
        {
            FieldValueAttribute a = (FieldValueAttribute)Attribute.GetCustomAttribute(p, typeof(FieldValueAttribute));
            if (a != null) a.PropertyName = p.Name;
            return a;
        }
    }

    // Stored NULL reads as the type's default everywhere below.
    public class StringValueAttribute : FieldValueAttribute { public int Length { get; set; } }
    public class GuidValueAttribute : FieldValueAttribute
    {
        public bool AutoGenGUID { get; set; }
        public static Guid ValueFromDS(object v)
        {
            if (v is Guid) return (Guid)v;
            string s = v as string;
            return string.IsNullOrEmpty(s) ? Guid.Empty : new Guid(s);
        }
        public static object ValueToDS(Guid v) { return v; }
    }
    public class IntegerValueAttribute : FieldValueAttribute
    {
        public static int ValueFromDS(object v) { return Convert.ToInt32(v); }
        public static object ValueToDS(int v) { return v; }
    }
    public class LongValueAttribute : FieldValueAttribute
    {
        public static long ValueFromDS(object v) { return Convert.ToInt64(v); }
        public static object ValueToDS(long v) { return v; }
    }
    public class DoubleValueAttribute : FieldValueAttribute
    {
        public static double ValueFromDS(object v) { return Convert.ToDouble(v); }
        public static object ValueToDS(double v) { return v; }
    }
    public class DateValueAttribute : FieldValueAttribute
    {
        public static DateTime ValueFromDS(object v) { return Convert.ToDateTime(v); }
        public static object ValueToDS(DateTime v) { return v; }
    }
    public class BooleanValueAttribute : FieldValueAttribute
    {
        public bool AsInteger { get; set; }
        public bool Nullable { get; set; }
        public static bool ValueFromDS(object v) { return NullableValueFromDS(v) ?? false; }
        public static bool? NullableValueFromDS(object v) { return v == null ? (bool?)null : Convert.ToBoolean(v); }
        public static object SaveAsBool(bool? v) { return v; }
        public static object SaveAsInt32(bool v) { return v ? 1 : 0; }
    }
    public class BinaryValueAttribute : FieldValueAttribute { }
    public class EnumValueAttribute : FieldValueAttribute
    {
        public static int ValueFromDS(object v) { return Convert.ToInt32(v); }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class LinkToAttribute : Attribute
    {
        public string LinkFields { get; set; }
        public ConstraintModes Constraint { get; set; }
        public bool Indexed { get; set; }
        public bool NonLazy { get; set; }
        public string Groups { get; set; }
        // The default group (null) is part of every group load.
        public static bool LoadedInGroup(GroupLoader loader, string group) { return loader != null && (group == null || loader.Group == group); }
        // Reading the link property to pass it here has already resolved it.
        public static void PreloadLink(object linked) { }
    }
    [AttributeUsage(AttributeTargets.Property)] public class RelationToAttribute : Attribute { public string ChildLinkProperty { get; set; } public bool Transient { get; set; } public string Groups { get; set; } }
    [AttributeUsage(AttributeTargets.Property)] public class IndexAttribute : Attribute { internal readonly string Name; public IndexAttribute(string name) { Name = name; } }
    [AttributeUsage(AttributeTargets.Class)] public class QueryProcedureAttribute : Attribute { public QueryProcedureAttribute(string queryClass) { } public string ProcedureName { get; set; } }
    public class LengthException : Exception { public LengthException(string field, int maxLength) : base(field + " is longer than " + maxLength + " characters.") { } }
    public class MandatoryException : Exception { public MandatoryException(string field) : base(field + " must have a value.") { } }
}

namespace Nolics.ORMapper.Base.QueryModel { public class ClassState { } }
namespace Nolics.ORMapper.Base.Designer { public class QueryToolBoxItem { } }
namespace Nolics.ORMapper.Base.Attribs { internal static class AttribsNamespacePlaceholder { } }
namespace Nolics.ORMapper.Xml { internal static class XmlNamespacePlaceholder { } }

namespace Nolics.ORMapper.DataProviders
{
    using Nolics.ORMapper.Base;

    /// <summary>A connection for statements. An OracleProvider's runs in MariaDB's ORACLE sql_mode (double-quoted
    /// names, ROWNUM), and its commands take ':name' parameters as Oracle's client does.</summary>
    public class Connection : IDisposable
    {
        internal readonly MySqlConnection Con;
        readonly bool oracle;
        internal Connection(MySqlConnection con, bool oracle)
        {
            Con = con;
            this.oracle = oracle;
            if (oracle) using (MySqlCommand c = new MySqlCommand("SET SESSION sql_mode = 'ORACLE'", con)) c.ExecuteNonQuery();
        }
        public IDbCommand CreateCommand() { return oracle ? new OracleCommand(Con.CreateCommand()) : (IDbCommand)Con.CreateCommand(); }
        public void Dispose() { Con.Dispose(); }
    }

    // A MariaDB command that, when run, turns the ':name' parameters of its text (outside '...' literals) into '@name'.
    class OracleCommand : DbCommand
    {
        readonly MySqlCommand cmd;
        internal OracleCommand(MySqlCommand cmd) { this.cmd = cmd; }
        void Rewrite() { cmd.CommandText = Regex.Replace(cmd.CommandText, @"'[^']*'|:(\w+)", m => m.Groups[1].Success ? "@" + m.Groups[1].Value : m.Value); }
        public override string CommandText { get { return cmd.CommandText; } set { cmd.CommandText = value; } }
        public override int CommandTimeout { get { return cmd.CommandTimeout; } set { cmd.CommandTimeout = value; } }
        public override CommandType CommandType { get { return cmd.CommandType; } set { cmd.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get { return cmd.Connection; } set { cmd.Connection = (MySqlConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return cmd.Parameters; } }
        protected override DbTransaction DbTransaction { get { return cmd.Transaction; } set { cmd.Transaction = (MySqlTransaction)value; } }
        public override void Cancel() { cmd.Cancel(); }
        public override void Prepare() { cmd.Prepare(); }
        protected override DbParameter CreateDbParameter() { return cmd.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { Rewrite(); return cmd.ExecuteReader(behavior); }
        public override int ExecuteNonQuery() { Rewrite(); return cmd.ExecuteNonQuery(); }
        public override object ExecuteScalar() { Rewrite(); return cmd.ExecuteScalar(); }
        protected override void Dispose(bool disposing) { if (disposing) cmd.Dispose(); base.Dispose(disposing); }
    }

    public abstract class SQLDataProvider : OdbDataProvider
    {
        readonly string connectionString;

        protected SQLDataProvider(string connectionName)
        {
            connectionString = ConfigurationManager.ConnectionStrings[connectionName].ConnectionString;
        }

        internal MySqlConnection Open()
        {
            MySqlConnection con = new MySqlConnection(connectionString);
            con.Open();
            return con;
        }

        public Connection GetConnection() { return new Connection(Open(), this is OracleProvider); }
        public void ReleaseConnection(Connection connection) { connection?.Dispose(); }
        public virtual SQLBlockBuilder GetSQLBuilder() { return null; }

        // Creates the missing tables, columns and indexes of every registered class, then runs the
        // .sql resources of the registered assemblies.
        public override void Upgrade()
        {
            using (MySqlConnection con = Open())
            {
                foreach (Type t in Registered.ToArray())
                {
                    OdbClassInfo ci = OdbClassInfo.Get(t);
                    string table = OdbClassInfo.Quote(ci.TableName);
                    HashSet<string> cols = Names(con, "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0", ci.TableName);
                    if (cols.Count == 0)
                        Exec(con, "CREATE TABLE " + table + " (" + string.Join(", ", ci.Columns.Select(Definition))
                            + ", PRIMARY KEY (" + string.Join(", ", ci.Keys.Select(k => OdbClassInfo.Quote(k.Field))) + ")) CHARACTER SET utf8mb4");
                    else
                        foreach (ColumnInfo c in ci.Columns.Where(c => !cols.Contains(c.Field)))
                            Exec(con, "ALTER TABLE " + table + " ADD " + Definition(c));
                    HashSet<string> indexes = Names(con, "SELECT INDEX_NAME FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0", ci.TableName);
                    foreach (var ix in ci.Indexes.Where(ix => !indexes.Contains(ix.Key) && ix.Value.Count > 0))
                        Exec(con, "CREATE INDEX " + OdbClassInfo.Quote(ix.Key) + " ON " + table + " ("
                            + string.Join(", ", ix.Value.Select(c => OdbClassInfo.Quote(c.Field) + (c.SqlType.StartsWith("LONG") ? "(255)" : ""))) + ")");
                }
                foreach (string script in SchemaScripts()) Exec(con, script);
            }
        }

        static string Definition(ColumnInfo c) { return OdbClassInfo.Quote(c.Field) + " " + c.SqlType + (c.IsKey ? " NOT NULL" : " NULL"); }

        static void Exec(MySqlConnection con, string sql)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, con)) cmd.ExecuteNonQuery();
        }

        static HashSet<string> Names(MySqlConnection con, string sql, string table)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                cmd.Parameters.AddWithValue("@p0", table.ToLowerInvariant());
                using (MySqlDataReader r = cmd.ExecuteReader())
                    while (r.Read()) names.Add(r.GetString(0));
            }
            return names;
        }
    }

    public class SqlServer2000Provider : SQLDataProvider
    {
        public SqlServer2000Provider(string connectionName) : base(connectionName) { }
        public override SQLBlockBuilder GetSQLBuilder() { return new SqlServer2000StmtBuilder(this, GetConnection()); }
    }
    public class SqlServer2005Provider : SqlServer2000Provider
    {
        public SqlServer2005Provider(string connectionName) : base(connectionName) { }
        public override SQLBlockBuilder GetSQLBuilder() { return new SqlServer2005StmtBuilder(this, GetConnection()); }
    }
    public class OracleProvider : SQLDataProvider
    {
        public OracleProvider(string connectionName) : base(connectionName) { }
        public override SQLBlockBuilder GetSQLBuilder() { return new OracleStmtBuilder(this, GetConnection()); }
    }
}
