// Replacement for the Firebase.Xamarin.Database client: the cloud database can't be had here, so
// each child's records are kept as JSON in a local folder derived from the base URL (never the
// network). Only the members that DatabaseHandler calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Xamarin.Database.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Xamarin.Database
{
    public class FirebaseClient
    {
        internal readonly string Folder;

        public FirebaseClient(string baseUrl)
        {
            var uri = new Uri(baseUrl);
            var name = uri.Host + uri.AbsolutePath.TrimEnd('/').Replace('/', '_');
            Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "firebase", name);
        }

        public ChildQuery Child(string name)
        {
            return new ChildQuery(Path.Combine(Folder, name));
        }
    }

    public class FirebaseObject<T>
    {
        public FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }
        public T Object { get; }
    }
}

namespace Firebase.Xamarin.Database.Query
{
    /// <summary>A node of the store: its records live in records.json under the node's folder.</summary>
    public class ChildQuery
    {
        static readonly object Sync = new object();
        readonly string m_Folder;

        internal ChildQuery(string folder)
        {
            m_Folder = folder;
        }

        string RecordsFile => Path.Combine(m_Folder, "records.json");

        public ChildQuery Child(string name)
        {
            return new ChildQuery(Path.Combine(m_Folder, name));
        }

        JObject Read()
        {
            return File.Exists(RecordsFile) ? JObject.Parse(File.ReadAllText(RecordsFile)) : new JObject();
        }

        /// <summary>Adds the record under a new key, which sorts after every earlier key.</summary>
        public Task<FirebaseObject<T>> PostAsync<T>(T obj, bool generateKeyOffline = true)
        {
            lock (Sync)
            {
                var records = Read();
                var key = "-" + DateTime.UtcNow.Ticks.ToString("D19") + records.Count.ToString("D6");
                records[key] = JToken.FromObject(obj);
                Directory.CreateDirectory(m_Folder);
                File.WriteAllText(RecordsFile, records.ToString(Formatting.Indented));
                return Task.FromResult(new FirebaseObject<T>(key, obj));
            }
        }

        /// <summary>The node's records, in key order; at run time a List, as the callers cast it.</summary>
        public Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>()
        {
            lock (Sync)
            {
                IReadOnlyCollection<FirebaseObject<T>> list = Read().Properties()
                    .OrderBy(p => p.Name, StringComparer.Ordinal)
                    .Select(p => new FirebaseObject<T>(p.Name, p.Value.ToObject<T>()))
                    .ToList();
                return Task.FromResult(list);
            }
        }

        public Task DeleteAsync()
        {
            lock (Sync)
            {
                if (Directory.Exists(m_Folder))
                    Directory.Delete(m_Folder, true);
                return Task.CompletedTask;
            }
        }
    }
}
