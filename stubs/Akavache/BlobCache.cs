// Stand-in for the Akavache package (not served here): objects kept as JSON per key with the
// caller's expiry, in memory for InMemory and in one file per cache under the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);
        IObservable<byte[]> Get(string key);
        IObservable<Unit> Invalidate(string key);
        IObservable<Unit> Flush();
    }

    public interface ISecureBlobCache : IBlobCache { }

    public static class BlobCache
    {
        static KeyValueBlobCache _local, _user, _secure, _memory;

        public static string ApplicationName { get; set; } = "Akavache";
        public static DateTimeKind? ForcedDateTimeKind { get; set; }

        public static IBlobCache LocalMachine => _local ??= new KeyValueBlobCache("LocalMachine");
        public static IBlobCache UserAccount => _user ??= new KeyValueBlobCache("UserAccount");
        /// <summary>
        /// Secure is the same plain JSON store as the other caches, written unencrypted to its
        /// file, unlike the library's encrypted secure cache.
        /// </summary>
        public static ISecureBlobCache Secure => _secure ??= new KeyValueBlobCache("Secure");
        public static ISecureBlobCache InMemory => _memory ??= new KeyValueBlobCache(null);
    }

    /// <summary>Entries live in memory; a named cache also keeps them in its file.</summary>
    public class KeyValueBlobCache : ISecureBlobCache
    {
        class Entry { public string Data; public DateTimeOffset? Expires; }

        readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();
        readonly string _file;

        public KeyValueBlobCache(string name)
        {
            if (name == null) return;
            var dir = Environment.GetEnvironmentVariable("ZALRARIA_DATA");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalraria");
            dir = Path.Combine(dir, BlobCache.ApplicationName ?? "Akavache");
            Directory.CreateDirectory(dir);
            _file = Path.Combine(dir, name + ".json");
            if (File.Exists(_file))
                _entries = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(_file), KeyValueBlobCache.Settings) ?? _entries;
        }

        internal static JsonSerializerSettings Settings => new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            DateTimeZoneHandling = BlobCache.ForcedDateTimeKind == DateTimeKind.Utc ? DateTimeZoneHandling.Utc
                : BlobCache.ForcedDateTimeKind == DateTimeKind.Local ? DateTimeZoneHandling.Local
                : BlobCache.ForcedDateTimeKind == DateTimeKind.Unspecified ? DateTimeZoneHandling.Unspecified
                : DateTimeZoneHandling.RoundtripKind
        };

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            lock (_entries)
            {
                // The bytes are kept as UTF-8 text, so data that is not valid UTF-8 does not read
                // back unchanged, unlike the library, which stores raw bytes.
                _entries[key] = new Entry { Data = Encoding.UTF8.GetString(data), Expires = absoluteExpiration };
                Save();
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<byte[]> Get(string key)
        {
            lock (_entries)
            {
                if (_entries.TryGetValue(key, out var e) && e.Expires <= DateTimeOffset.Now)
                {
                    _entries.Remove(key);
                    Save();
                    e = null;
                }
                return e == null
                    ? Observable.Throw<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."))
                    : Observable.Return(Encoding.UTF8.GetBytes(e.Data));
            }
        }

        public IObservable<Unit> Invalidate(string key)
        {
            lock (_entries)
            {
                if (_entries.Remove(key)) Save();
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> Flush()
        {
            lock (_entries) Save();
            return Observable.Return(Unit.Default);
        }

        void Save()
        {
            if (_file != null)
                File.WriteAllText(_file, JsonConvert.SerializeObject(_entries, Settings));
        }
    }

    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            return blobCache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, KeyValueBlobCache.Settings)), absoluteExpiration);
        }

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Get(key).SelectMany(data =>
            {
                try { return Observable.Return(JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), KeyValueBlobCache.Settings)); }
                catch (Exception ex) { return Observable.Throw<T>(ex); }
            });
        }

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key) => blobCache.Invalidate(key);
    }

    public static class RelativeTimeMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, TimeSpan expiration)
        {
            return blobCache.InsertObject(key, value, DateTimeOffset.Now + expiration);
        }
    }
}
