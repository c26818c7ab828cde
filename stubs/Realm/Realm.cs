// Stand-in for the Realm package: a handle on the object store shared by every instance opened on the same path.
using System;
using System.IO;
using System.Linq;

namespace Realms
{
    public class Realm : IDisposable
    {
        readonly Store store;

        internal Realm(RealmConfigurationBase config, Store store)
        {
            Config = config;
            this.store = store;
        }

        public RealmConfigurationBase Config { get; }

        /// <summary>True while this thread runs a write transaction on this realm's store.</summary>
        public bool IsInTransaction => store.InTransaction;

        /// <summary>
        /// Opens the realm at the configuration's path: the first open in the process reads the file (which must
        /// match the encryption key), later opens share the same objects. A file with a lower schema version is
        /// migrated through the configuration's MigrationCallback.
        /// </summary>
        public static Realm GetInstance(RealmConfigurationBase config)
        {
            var store = Store.Open(config);
            var realm = new Realm(config, store);
            if (config.SchemaVersion < store.SchemaVersion)
                throw new InvalidOperationException($"The schema version {config.SchemaVersion} is lower than the file's version {store.SchemaVersion}.");

            if (config.SchemaVersion > store.SchemaVersion)
            {
                store.Write(() =>
                {
                    if (store.SchemaVersion >= config.SchemaVersion)
                        return;
                    var oldVersion = store.SchemaVersion;
                    (config as RealmConfiguration)?.MigrationCallback?.Invoke(new Migration(realm), oldVersion);
                    store.SchemaVersion = config.SchemaVersion;
                });
            }

            return realm;
        }

        /// <summary>Deletes the realm's file and forgets its objects.</summary>
        public static void DeleteRealm(RealmConfigurationBase configuration) => Store.Delete(configuration.DatabasePath);

        /// <summary>Runs the action in a write transaction and saves the realm when it ends.</summary>
        public void Write(Action action) => store.Write(action);

        /// <summary>
        /// Makes the object (and the unmanaged objects it refers to) managed. With update, an object of the same
        /// primary key is replaced; without it a duplicate key throws.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            T added = null;
            store.Write(() => added = (T)store.Add(obj, update));
            return added;
        }

        public void Remove(RealmObjectBase obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            store.Write(() => store.Remove(obj));
        }

        public void RemoveAll<T>() where T : RealmObject => store.Write(() => store.RemoveAll(t => t == typeof(T)));

        public void RemoveAll(string className) => store.Write(() => store.RemoveAll(t => t.Name == className));

        public void RemoveAll() => store.Write(() => store.RemoveAll(t => true));

        /// <summary>The objects of the type; each enumeration sees the store as it is then.</summary>
        public IQueryable<T> All<T>() where T : RealmObject => new Results<T>(store, typeof(T)).AsQueryable();

        public IQueryable<RealmObject> All(string className)
            => new Results<RealmObject>(store, store.TypeNamed(className)).AsQueryable();

        public T Find<T>(string primaryKey) where T : RealmObject => (T)store.Find(typeof(T), primaryKey);

        public T Find<T>(long? primaryKey) where T : RealmObject => (T)store.Find(typeof(T), primaryKey);

        public T Find<T>(Guid? primaryKey) where T : RealmObject => (T)store.Find(typeof(T), primaryKey);

        /// <summary>Writes the realm's objects to another file, encrypted with that configuration's key.</summary>
        public void WriteCopy(RealmConfigurationBase config)
        {
            if (File.Exists(config.DatabasePath))
                throw new IOException($"A file already exists at '{config.DatabasePath}'.");
            store.SaveTo(config.DatabasePath, config.EncryptionKey);
        }

        /// <summary>A realm is only a handle on its shared store, so there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
