// Stand-in for the XPO data store: a process-wide in-memory store with an XML form (plain replacement, see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.DB
{
    public enum SortingDirection { Ascending, Descending }

    public sealed class DataStoreCommittedEventArgs : EventArgs
    {
        public DataStoreCommittedEventArgs(string changesXml) { ChangesXml = changesXml; }
        public string ChangesXml { get; }
    }

    /// <summary>
    /// This stub's InMemoryDataStore implements no data store interface and is used directly as a
    /// class, unlike XPO's InMemoryDataStore, which implements IDataStore and is reached through a
    /// data layer.
    /// </summary>
    public class InMemoryDataStore
    {
        static readonly object defaultLock = new object();
        static InMemoryDataStore defaultStore;
        readonly object sync = new object();
        readonly Dictionary<string, Dictionary<string, Record>> tables = new Dictionary<string, Dictionary<string, Record>>();
        readonly Dictionary<Type, RecordList> byType = new Dictionary<Type, RecordList>();
        long version, lastId;

        public static InMemoryDataStore Default
        {
            get { lock (defaultLock) return defaultStore ??= new InMemoryDataStore(); }
            set { lock (defaultLock) defaultStore = value; }
        }

        public long Version { get { lock (sync) return version; } }
        public event EventHandler<DataStoreCommittedEventArgs> Committed;

        internal RecordList Snapshot(Type type)
        {
            lock (sync)
            {
                if (!byType.TryGetValue(type, out var list)) byType[type] = list = new RecordList(tables.Where(t => IsOf(t.Key, type)).SelectMany(t => t.Value.Values));
                return list;
            }
        }

        internal Record Find(Type type, string key)
        {
            lock (sync)
                foreach (var t in tables)
                    if (t.Value.TryGetValue(key, out var r) && IsOf(t.Key, type)) return r;
            return null;
        }

        static bool IsOf(string typeName, Type type) => TypeResolver.Resolve(typeName) is Type t && type.IsAssignableFrom(t);

        internal long NextId() { lock (sync) return ++lastId; }

        internal long Commit(List<Record> records)
        {
            long v;
            lock (sync)
            {
                v = ++version;
                foreach (var r in records) Put(r, v);
            }
            Committed?.Invoke(this, new DataStoreCommittedEventArgs(Write("Changes", records)));
            return v;
        }

        void Put(Record r, long v)
        {
            r.Version = v;
            byType.Clear();
            if (!tables.TryGetValue(r.TypeName, out var table)) tables[r.TypeName] = table = new Dictionary<string, Record>();
            table[r.Key] = r;
            if (long.TryParse(r.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) && id > lastId) lastId = id;
        }

        public string ToXml()
        {
            lock (sync) return Write("Store", tables.Values.SelectMany(t => t.Values));
        }

        public void LoadXml(string xml) => Apply(xml, true);
        public void ApplyChanges(string changesXml) => Apply(changesXml, false);
        public void LoadFromFile(string path) => LoadXml(File.ReadAllText(path, Encoding.UTF8));

        public void SaveToFile(string path)
        {
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, ToXml(), Encoding.UTF8);
            if (File.Exists(path)) File.Delete(path);
            File.Move(tmp, path);
        }

        void Apply(string xml, bool replace)
        {
            var records = XDocument.Parse(xml).Root.Elements("r").Select(ReadRecord).ToList();
            lock (sync)
            {
                if (replace) tables.Clear();
                byType.Clear();
                var v = ++version;
                foreach (var r in records) Put(r, v);
            }
        }

        static string Write(string root, IEnumerable<Record> records)
        {
            var sb = new StringBuilder();
            var settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize, OmitXmlDeclaration = true };
            using (var w = XmlWriter.Create(sb, settings))
            {
                w.WriteStartElement(root);
                foreach (var r in records)
                {
                    w.WriteStartElement("r");
                    w.WriteAttributeString("t", r.TypeName);
                    w.WriteAttributeString("k", r.Key);
                    foreach (var kv in r.Values) WriteValue(w, kv.Key, kv.Value);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            return sb.ToString();
        }

        static void WriteValue(XmlWriter w, string name, object v)
        {
            w.WriteStartElement("v");
            w.WriteAttributeString("n", name);
            string type, text = null;
            switch (v)
            {
                case null: type = "Null"; break;
                case Ref r: type = "Ref"; w.WriteAttributeString("rt", r.TypeName); w.WriteAttributeString("rk", r.Key); break;
                case Ref[] refs:
                    w.WriteAttributeString("t", "Refs");
                    foreach (var r in refs)
                    {
                        w.WriteStartElement("i");
                        w.WriteAttributeString("rt", r.TypeName);
                        w.WriteAttributeString("rk", r.Key);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    return;
                case string s when s.Any(c => c < 0x20 && c != '\t' && c != '\n' && c != '\r' || c >= 0xFFFE):
                    type = "String64"; text = Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); break;
                case byte[] b: type = "Bytes"; text = Convert.ToBase64String(b); break;
                case DateTime d: type = "DateTime"; text = d.ToString("o", CultureInfo.InvariantCulture); break;
                case Guid g: type = "Guid"; text = g.ToString(); break;
                case TimeSpan ts: type = "TimeSpan"; text = ts.ToString("c", CultureInfo.InvariantCulture); break;
                case double d: type = "Double"; text = d.ToString("R", CultureInfo.InvariantCulture); break;
                case float f: type = "Single"; text = f.ToString("R", CultureInfo.InvariantCulture); break;
                default: type = Type.GetTypeCode(v.GetType()).ToString(); text = Convert.ToString(v, CultureInfo.InvariantCulture); break;
            }
            w.WriteAttributeString("t", type);
            if (text != null) w.WriteString(text);
            w.WriteEndElement();
        }

        static Record ReadRecord(XElement e) =>
            new Record((string)e.Attribute("t"), (string)e.Attribute("k"), e.Elements("v").ToDictionary(v => (string)v.Attribute("n"), ReadValue));

        static object ReadValue(XElement e)
        {
            var s = e.Value;
            switch ((string)e.Attribute("t"))
            {
                case "Null": return null;
                case "Ref": return new Ref((string)e.Attribute("rt"), (string)e.Attribute("rk"));
                case "Refs": return e.Elements("i").Select(i => new Ref((string)i.Attribute("rt"), (string)i.Attribute("rk"))).ToArray();
                case "String64": return Encoding.UTF8.GetString(Convert.FromBase64String(s));
                case "Bytes": return Convert.FromBase64String(s);
                case "DateTime": return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case "Guid": return Guid.Parse(s);
                case "TimeSpan": return TimeSpan.ParseExact(s, "c", CultureInfo.InvariantCulture);
                case var t: return Convert.ChangeType(s, (TypeCode)Enum.Parse(typeof(TypeCode), t), CultureInfo.InvariantCulture);
            }
        }
    }

    internal sealed class Record
    {
        public Record(string typeName, string key, Dictionary<string, object> values) { TypeName = typeName; Key = key; Values = values; }
        public string TypeName { get; }
        public string Key { get; }
        public Dictionary<string, object> Values { get; }
        public long Version { get; set; }
        public bool IsDeleted => Values.TryGetValue("GCRecord", out var v) && v != null;
    }

    // The stored records of a type and its descendants until the store changes, indexed per member on demand.
    internal sealed class RecordList : List<Record>
    {
        readonly Dictionary<string, ILookup<string, int>> indexes = new Dictionary<string, ILookup<string, int>>();
        public RecordList(IEnumerable<Record> records) : base(records) { }

        // A stored value as text or reference key ("" for null too); null for other values or none (might be anything).
        string Slot(int n, string member) => this[n].Values.TryGetValue(member, out var v) ? v is Ref r ? r.Key : v as string ?? (v == null ? "" : null) : null;
        public bool Passes(int n, string member, HashSet<string> keys) => Slot(n, member) is not string s || keys.Contains(s);

        public IEnumerable<IEnumerable<int>> Find(string member, HashSet<string> keys)
        {
            ILookup<string, int> index;
            lock (indexes)
                if (!indexes.TryGetValue(member, out index)) indexes[member] = index = Enumerable.Range(0, Count).ToLookup(n => Slot(n, member));
            return keys.Append(null).Select(k => index[k]);
        }
    }

    internal sealed class Ref
    {
        public Ref(string typeName, string key) { TypeName = typeName; Key = key; }
        public string TypeName { get; }
        public string Key { get; }
    }

    internal static class TypeResolver
    {
        static readonly ConcurrentDictionary<string, Type> cache = new ConcurrentDictionary<string, Type>();

        public static Type Resolve(string name)
        {
            if (name == null) return null;
            if (cache.TryGetValue(name, out var t)) return t;
            t = Type.GetType(name, false) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null);
            if (t != null) cache[name] = t;
            return t;
        }
    }

    internal static class StorageValues
    {
        public static object ToStorage(object value, XPMemberInfo m)
        {
            if (m.Converter != null) value = m.Converter.ConvertToStorageType(value);
            return value is Enum e ? e.ToString() : value;
        }

        public static object FromStorage(object raw, XPMemberInfo m) =>
            m.Converter != null ? m.Converter.ConvertFromStorageType(To(raw, m.Converter.StorageType)) : To(raw, m.MemberType);

        public static object To(object v, Type target)
        {
            var u = Nullable.GetUnderlyingType(target) ?? target;
            if (v == null) return u == target && target.IsValueType ? Activator.CreateInstance(target) : null;
            if (u.IsInstanceOfType(v)) return v;
            if (u.IsEnum) return v is string s ? Enum.Parse(u, s) : Enum.ToObject(u, v);
            if (u == typeof(Guid)) return Guid.Parse(v.ToString());
            if (u == typeof(DateTime) && v is string ds) return DateTime.Parse(ds, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (u == typeof(TimeSpan)) return TimeSpan.Parse(v.ToString(), CultureInfo.InvariantCulture);
            if (u == typeof(byte[]) && v is string b) return Convert.FromBase64String(b);
            if (u == typeof(string)) return Convert.ToString(v, CultureInfo.InvariantCulture);
            return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }
    }
}
