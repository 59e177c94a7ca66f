// Stand-in for the Poderosa platform: enum descriptions and collections (Poderosa.Util, Poderosa.Util.Collections).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Poderosa.Util {
    public enum LogType {
        Info,
        Warning,
        Error
    }

    // on an enum field: the text shown for it
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumValueAttribute : Attribute {
        public string Description { get; set; }
    }

    // on an enum; For works for any enum, with or without the attribute
    [AttributeUsage(AttributeTargets.Enum)]
    public class EnumDescAttribute : Attribute {
        private static readonly Dictionary<Type, EnumDescAttribute> _cache = new Dictionary<Type, EnumDescAttribute>();
        private readonly Type _type;
        private Dictionary<string, string> _descriptions;

        public EnumDescAttribute(Type enumType) {
            _type = enumType;
        }

        public static EnumDescAttribute For(Type enumType) {
            lock (_cache) {
                EnumDescAttribute a;
                if (!_cache.TryGetValue(enumType, out a)) {
                    a = new EnumDescAttribute(enumType);
                    _cache.Add(enumType, a);
                }
                return a;
            }
        }

        // [EnumValue(Description=...)] of the member, else its name
        public string GetDescription(object enumValue) {
            if (_descriptions == null) {
                Dictionary<string, string> d = new Dictionary<string, string>();
                foreach (FieldInfo f in _type.GetFields(BindingFlags.Public | BindingFlags.Static)) {
                    EnumValueAttribute v = (EnumValueAttribute)Attribute.GetCustomAttribute(f, typeof(EnumValueAttribute));
                    if (v != null && v.Description != null)
                        d[f.Name] = v.Description;
                }
                _descriptions = d;
            }
            string name = enumValue.ToString(), s;
            return _descriptions.TryGetValue(name, out s) ? s : name;
        }
    }
}

namespace Poderosa.Util.Collections {
    // a dictionary whose indexer gives default(V) for a missing key
    public class TypedHashtable<K, V> {
        private readonly Dictionary<K, V> _data = new Dictionary<K, V>();

        public V this[K key] {
            get {
                V v;
                return _data.TryGetValue(key, out v) ? v : default(V);
            }
            set { _data[key] = value; }
        }
        public int Count {
            get { return _data.Count; }
        }
        public ICollection<V> Values {
            get { return _data.Values; }
        }
        public ICollection<K> Keys {
            get { return _data.Keys; }
        }
        public bool ContainsKey(K key) {
            return _data.ContainsKey(key);
        }
        public void Remove(K key) {
            _data.Remove(key);
        }
        public void Clear() {
            _data.Clear();
        }
    }
}
