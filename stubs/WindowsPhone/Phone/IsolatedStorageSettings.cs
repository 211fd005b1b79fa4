// Stand-in of the phone's System.IO.IsolatedStorage.IsolatedStorageSettings: the app's key/value settings, read from
// the isolated store's file "__ApplicationSettings" on first use and written back there by Save().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : IEnumerable<KeyValuePair<string, object>>
    {
        const string FileName = "__ApplicationSettings";
        /// <summary>
        /// Save can write only values of these six types, or null. A value of any other type makes
        /// WriteObject throw. The phone, unlike this stub, also gives the serializer the types of
        /// the values that are stored.
        /// </summary>
        static readonly Type[] KnownTypes = { typeof(string), typeof(int), typeof(bool), typeof(double), typeof(DateTime), typeof(long) };
        static readonly object gate = new object();
        static IsolatedStorageSettings applicationSettings;

        readonly Dictionary<string, object> items;

        IsolatedStorageSettings(Dictionary<string, object> items) { this.items = items; }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (gate)
                {
                    if (applicationSettings == null) applicationSettings = new IsolatedStorageSettings(Read());
                    return applicationSettings;
                }
            }
        }

        public object this[string key]
        {
            get { lock (items) return items[key]; }
            set { lock (items) items[key] = value; }
        }

        public int Count { get { lock (items) return items.Count; } }
        public ICollection Keys { get { lock (items) return new List<string>(items.Keys); } }
        public ICollection Values { get { lock (items) return new List<object>(items.Values); } }

        // As the phone: adding a key that is there already throws.
        public void Add(string key, object value) { lock (items) items.Add(key, value); }
        public bool Contains(string key) { lock (items) return items.ContainsKey(key); }
        public bool Remove(string key) { lock (items) return items.Remove(key); }
        public void Clear() { lock (items) items.Clear(); }

        public bool TryGetValue<T>(string key, out T value)
        {
            object v;
            lock (items)
            {
                if (items.TryGetValue(key, out v) && v is T)
                {
                    value = (T)v;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        public void Save()
        {
            lock (items)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream s = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
                    new DataContractSerializer(typeof(Dictionary<string, object>), KnownTypes).WriteObject(s, items);
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            List<KeyValuePair<string, object>> copy;
            lock (items) copy = new List<KeyValuePair<string, object>>(items);
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        // Forgets what was read, so the next use reads the store again (for a fresh start of the app).
        internal static void Reset()
        {
            lock (gate) applicationSettings = null;
        }

        static Dictionary<string, object> Read()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return new Dictionary<string, object>();
                using (IsolatedStorageFileStream s = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                    return (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>), KnownTypes).ReadObject(s);
            }
        }
    }
}
