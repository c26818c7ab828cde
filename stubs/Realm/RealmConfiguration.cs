// Stand-in for the Realm package: where a realm lives, its key, schema version and migration.
using System;
using System.IO;

namespace Realms
{
    public abstract class RealmConfigurationBase
    {
        /// <summary>Full path of the file the realm is saved to.</summary>
        public string DatabasePath { get; protected set; }

        public ulong SchemaVersion { get; set; }

        /// <summary>When set, the file is encrypted with AES (the first 32 bytes are the key).</summary>
        public byte[] EncryptionKey { get; set; }

        /// <summary>The desktop's application data folder (XDG_DATA_HOME or ~/.local/share on Linux), in a "Realm" folder.</summary>
        internal static string DefaultFolder
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                return Path.Combine(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder, "Realm");
            }
        }
    }

    public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

    public class RealmConfiguration : RealmConfigurationBase
    {
        /// <summary>A relative path (or none, for "default.realm") is placed in the default folder.</summary>
        public RealmConfiguration(string optionalPath = null)
        {
            DatabasePath = Path.Combine(DefaultFolder, optionalPath ?? "default.realm");
        }

        /// <summary>Called when the file's schema version is lower than SchemaVersion.</summary>
        public MigrationCallbackDelegate MigrationCallback { get; set; }
    }

    public class Migration
    {
        internal Migration(Realm newRealm)
        {
            NewRealm = newRealm;
        }

        public Realm NewRealm { get; }
    }
}
