// Stand-in for MonkeyCache.FileStore, which no registry here serves: a store of JSON files, one a
// key, each with its expiry, in a folder named by ApplicationId under the local application data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore
{
    public class Barrel
    {
        public static string ApplicationId { get; set; }

        public static Barrel Current { get; } = new Barrel();

        readonly object _gate = new object();

        class Entry
        {
            public DateTime ExpiresUtc { get; set; }
            public string Data { get; set; }
        }

        static string Folder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ApplicationId))
                    throw new InvalidOperationException("Barrel.ApplicationId is not set.");
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), ApplicationId, "MonkeyCache");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        static string FileOf(string key) => Path.Combine(Folder, Uri.EscapeDataString(key) + ".json");

        Entry Read(string key)
        {
            var file = FileOf(key);
            return File.Exists(file) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(file)) : null;
        }

        /// <summary>
        /// No check on the key here, whereas MonkeyCache throws ArgumentException for a null or
        /// blank key; this stub writes a file named from it.
        /// </summary>
        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entry = new Entry { ExpiresUtc = DateTime.UtcNow.Add(expireIn), Data = JsonConvert.SerializeObject(data) };
            lock (_gate) File.WriteAllText(FileOf(key), JsonConvert.SerializeObject(entry));
        }

        public T Get<T>(string key)
        {
            lock (_gate)
            {
                var entry = Read(key);
                return entry == null ? default : JsonConvert.DeserializeObject<T>(entry.Data);
            }
        }

        /// <summary>
        /// A key that is not stored counts as expired.
        /// </summary>
        public bool IsExpired(string key)
        {
            lock (_gate)
            {
                var entry = Read(key);
                return entry == null || entry.ExpiresUtc <= DateTime.UtcNow;
            }
        }

        public IEnumerable<string> GetKeys()
        {
            lock (_gate)
            {
                return Directory.GetFiles(Folder, "*.json").Select(f => Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(f))).ToList();
            }
        }

        public void Empty(params string[] keys)
        {
            lock (_gate)
            {
                foreach (var key in keys)
                    File.Delete(FileOf(key));
            }
        }
    }
}
