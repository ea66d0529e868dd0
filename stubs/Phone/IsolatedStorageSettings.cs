// Stand-in for the phone's application settings (System.IO.IsolatedStorage.IsolatedStorageSettings):
// a dictionary of live objects, so every read gives back the same object, loaded once from a file
// in the app's isolated store and written there, with Json.NET type names, by Save().
using System.Collections.Generic;
using Newtonsoft.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static readonly JsonSerializerSettings Json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values;

        IsolatedStorageSettings(Dictionary<string, object> values) { this.values = values; }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (Json)
                {
                    return applicationSettings ?? (applicationSettings = Load());
                }
            }
        }

        static IsolatedStorageSettings Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return new IsolatedStorageSettings(new Dictionary<string, object>());
                }
                using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                {
                    return new IsolatedStorageSettings(JsonConvert.DeserializeObject<Dictionary<string, object>>(reader.ReadToEnd(), Json));
                }
            }
        }

        public object this[string key]
        {
            get { lock (values) return values[key]; }
            set { lock (values) values[key] = value; }
        }

        public bool Contains(string key)
        {
            lock (values) return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            lock (values) values.Add(key, value);
        }

        public bool Remove(string key)
        {
            lock (values) return values.Remove(key);
        }

        /// <summary>
        /// Writes JSON with type names, while the phone's class stores its settings with the data
        /// contract serializer.
        /// </summary>
        public void Save()
        {
            string text;
            lock (values)
            {
                text = JsonConvert.SerializeObject(values, Json);
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(FileName)))
            {
                writer.Write(text);
            }
        }
    }
}
