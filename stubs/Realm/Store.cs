// Stand-in for the Realm package: the object store behind the realms of one path, with transactions and the saved file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Realms
{
    internal sealed class Store
    {
        static readonly Dictionary<string, Store> Open_ = new Dictionary<string, Store>();

        readonly Dictionary<Type, List<RealmObjectBase>> objects = new Dictionary<Type, List<RealmObjectBase>>();
        readonly object sync = new object();
        readonly object writeLock = new object();
        readonly string path;
        readonly byte[] key;
        volatile Thread writer;
        bool deleted;

        Store(RealmConfigurationBase config)
        {
            path = config.DatabasePath;
            key = config.EncryptionKey;
            SchemaVersion = config.SchemaVersion;
            Owner = new Realm(config, this);
        }

        /// <summary>The realm the store's objects report as theirs.</summary>
        internal Realm Owner { get; }

        internal ulong SchemaVersion { get; set; }

        internal bool InTransaction => writer == Thread.CurrentThread;

        internal static Store Open(RealmConfigurationBase config)
        {
            lock (Open_)
            {
                if (Open_.TryGetValue(config.DatabasePath, out var open))
                {
                    if (!SameKey(open.key, config.EncryptionKey))
                        throw new InvalidOperationException($"The realm at '{config.DatabasePath}' is open with another encryption key.");
                    return open;
                }

                var store = new Store(config);
                if (File.Exists(store.path))
                    store.Load();
                Open_[store.path] = store;
                return store;
            }
        }

        /// <summary>
        /// This deletes the file even while the realm is open, and the open store then only stops
        /// saving, whereas Realm.DeleteRealm throws while any instance of the realm is open.
        /// </summary>
        internal static void Delete(string path)
        {
            lock (Open_)
            {
                if (Open_.TryGetValue(path, out var open))
                {
                    open.deleted = true;
                    Open_.Remove(path);
                }

                if (File.Exists(path))
                    File.Delete(path);
            }
        }

        static bool SameKey(byte[] a, byte[] b) => a == null ? b == null : b != null && a.SequenceEqual(b);

        /// <summary>Runs the action as a write transaction (joining one this thread already runs), then saves.</summary>
        internal void Write(Action action)
        {
            // A Write inside a transaction of the same thread just runs the action, whereas Realm
            // throws when a write transaction is begun inside another.
            if (InTransaction)
            {
                action();
                return;
            }

            Monitor.Enter(writeLock);
            writer = Thread.CurrentThread;
            var done = false;
            try
            {
                action();
                done = true;
            }
            finally
            {
                // This commits and saves even after the action threw, keeping whatever it changed
                // before the throw, whereas Realm rolls the transaction back.
                try
                {
                    Commit();
                }
                catch when (!done)
                {
                    // The action's own exception is the one that counts.
                }
                finally
                {
                    writer = null;
                    Monitor.Exit(writeLock);
                }
            }
        }

        /// <summary>Brings in objects that were linked to managed ones, drops links to removed ones, and saves.</summary>
        void Commit()
        {
            foreach (var obj in Snapshot(null))
                Link(obj, true);
            if (!deleted)
                SaveTo(path, key);
        }

        internal RealmObjectBase[] Snapshot(Type type)
        {
            lock (sync)
            {
                if (type == null)
                    return objects.Values.SelectMany(l => l).ToArray();
                return objects.TryGetValue(type, out var list) ? list.ToArray() : new RealmObjectBase[0];
            }
        }

        internal Type TypeNamed(string name)
        {
            lock (sync)
                return objects.Keys.FirstOrDefault(t => t.Name == name);
        }

        List<RealmObjectBase> ListOf(Type type)
        {
            if (!objects.TryGetValue(type, out var list))
                objects[type] = list = new List<RealmObjectBase>();
            return list;
        }

        internal RealmObjectBase Find(Type type, object primaryKey)
        {
            var meta = TypeMeta.Get(type);
            if (meta.PrimaryKey == null)
                throw new InvalidOperationException($"{type.Name} does not have a primary key.");
            return Snapshot(type).FirstOrDefault(o => KeyEquals(meta.KeyOf(o), primaryKey));
        }

        static bool KeyEquals(object a, object b)
        {
            if (a == null || b == null)
                return a == null && b == null;
            if (a is string || b is string)
                return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
            if (a is IConvertible && b is IConvertible && !(a is Guid) && !(b is Guid))
                return Convert.ToInt64(a) == Convert.ToInt64(b);
            return a.Equals(b);
        }

        internal RealmObjectBase Add(RealmObjectBase obj, bool update)
        {
            var meta = TypeMeta.Get(obj.GetType());
            if (obj.IsManaged && obj.Store != this)
                throw new InvalidOperationException("The object is managed by another realm.");
            if (obj.IsManaged && !obj.Removed)
                return obj;

            var primaryKey = meta.KeyOf(obj);
            var existing = meta.PrimaryKey == null ? null : Find(meta.Type, primaryKey);
            // This throws InvalidOperationException, where Realm throws its own
            // duplicate-primary-key exception.
            if (existing != null && !update)
                throw new InvalidOperationException($"Attempting to create an object of type '{meta.Type.Name}' with an existing primary key value '{primaryKey}'.");

            var wasRemoved = obj.Removed;
            obj.Store = this;
            obj.Removed = false;
            lock (sync)
            {
                var list = ListOf(meta.Type);
                if (existing == null)
                    list.Add(obj);
                else
                    list[list.IndexOf(existing)] = obj;
            }

            if (meta.Helper != null && !wasRemoved)
            {
                obj.SetValue(meta.PrimaryKey.Name, primaryKey);
                meta.Helper.CopyToRealm((RealmObject)obj, update, existing == null);
            }

            Link(obj, update);
            // Here the passed object takes the existing one's place and the existing one is
            // detached, whereas in Realm the existing object stays managed and valid and takes the
            // new values.
            if (existing != null)
            {
                // The replaced object becomes a detached copy holding the new values; links now point at the new one.
                existing.Store = null;
                meta.CopyValues(obj, existing);
                foreach (var other in Snapshot(null))
                    TypeMeta.Get(other.GetType()).Replace(other, existing, obj);
            }

            return obj;
        }

        /// <summary>Makes the object's lists store lists and adds the unmanaged objects it refers to.</summary>
        void Link(RealmObjectBase obj, bool update)
        {
            var meta = TypeMeta.Get(obj.GetType());
            meta.ToUniversalTime(obj);
            meta.WrapLists(obj, this);
            foreach (var link in meta.Links)
            {
                var value = (RealmObjectBase)link.GetValue(obj);
                if (value != null && value.Removed)
                    link.SetValue(obj, null);
                else if (value != null && !value.IsManaged)
                    Add(value, update);
            }

            foreach (var list in meta.Lists)
                (list.GetValue(obj) as IRealmList)?.Link(update);
        }

        internal void Remove(RealmObjectBase obj)
        {
            var meta = TypeMeta.Get(obj.GetType());
            RealmObjectBase target;
            lock (sync)
            {
                var list = ListOf(meta.Type);
                target = list.FirstOrDefault(o => ReferenceEquals(o, obj));
                if (target == null && meta.PrimaryKey != null)
                {
                    var primaryKey = meta.KeyOf(obj);
                    target = list.FirstOrDefault(o => KeyEquals(meta.KeyOf(o), primaryKey));
                }

                if (target != null)
                {
                    list.Remove(target);
                    target.Removed = true;
                }
            }

            if (obj.IsManaged)
                obj.Removed = true;
        }

        internal void RemoveAll(Func<Type, bool> ofType)
        {
            lock (sync)
            {
                foreach (var pair in objects.Where(p => ofType(p.Key)))
                {
                    foreach (var obj in pair.Value)
                        obj.Removed = true;
                    pair.Value.Clear();
                }
            }
        }

        // The saved file: the schema version and every object with its type; objects referred to more than once
        // are written once and referred to by id.
        sealed class StoreFile
        {
            public ulong SchemaVersion { get; set; }

            [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
            public List<RealmObjectBase> Objects { get; set; }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new StoreContractResolver(),
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DateParseHandling = DateParseHandling.DateTimeOffset,
        };

        /// <summary>
        /// The file is JSON, AES-encrypted when a key is given, not Realm's own file format, so
        /// Realm itself cannot open it.
        /// </summary>
        internal void SaveTo(string filePath, byte[] fileKey)
        {
            string json;
            lock (writeLock)
                json = JsonConvert.SerializeObject(new StoreFile { SchemaVersion = SchemaVersion, Objects = Snapshot(null).ToList() }, Settings);

            var bytes = Encoding.UTF8.GetBytes(json);
            if (fileKey != null)
                bytes = Crypt(bytes, fileKey, true);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            var temporary = filePath + ".saving";
            File.WriteAllBytes(temporary, bytes);
            if (File.Exists(filePath))
                File.Delete(filePath);
            File.Move(temporary, filePath);
        }

        void Load()
        {
            StoreFile file;
            try
            {
                var bytes = File.ReadAllBytes(path);
                if (key != null)
                    bytes = Crypt(bytes, key, false);
                file = JsonConvert.DeserializeObject<StoreFile>(Encoding.UTF8.GetString(bytes), Settings)
                    ?? throw new InvalidDataException("The file is empty.");
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"The realm file at '{path}' could not be opened (wrong encryption key or not a realm file): {e.Message}", e);
            }

            SchemaVersion = file.SchemaVersion;
            Write(() =>
            {
                foreach (var obj in file.Objects ?? new List<RealmObjectBase>())
                    Add(obj, true);
            });
        }

        /// <summary>AES-256-CBC with the key's first 32 bytes; the random IV leads the encrypted file.</summary>
        static byte[] Crypt(byte[] data, byte[] key, bool encrypt)
        {
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                // Any key length works here: the first 32 bytes are used, or the SHA-256 hash of a
                // shorter key, whereas Realm's own encryption takes only a 64-byte key.
                aes.Key = key.Length >= 32 ? key.Take(32).ToArray() : sha.ComputeHash(key);
                if (!encrypt)
                {
                    aes.IV = data.Take(16).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                        return decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                }

                using (var encryptor = aes.CreateEncryptor())
                    return aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
            }
        }
    }
}
