using System;
using System.IO;

namespace selraRen.Model
{
    /// <summary>
    /// Caches lastly-requested schema files in case schema is not transferred.
    /// </summary>
    public class SchemaCacheStorage
    {
        /// <summary>
        /// Gets the schema cache folder.
        /// </summary>
        public static string SchemaCachePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _schemaCachePath);
        private const string _schemaCachePath = "sysaBex/velteNo/Schema/Cache";

        #region Singleton
        /// <summary>
        /// Gets singleton instance.
        /// </summary>
        public static SchemaCacheStorage Instance
        {
            get => _instance ?? (_instance = new SchemaCacheStorage());
        }
        private static SchemaCacheStorage _instance;

        private SchemaCacheStorage() 
        {
            // Cleanup runs once per process, on the first access to Instance, so files expire only
            // when the application starts using the cache.
            Cleanup();
        }
        #endregion

        #region Static
        private static readonly TimeSpan RemoveAfter = TimeSpan.FromDays(30);

        private void Cleanup()
        {
            var expiredTime = DateTime.Now - RemoveAfter;
            var schemasFolder = new DirectoryInfo(SchemaCachePath);

            if (!schemasFolder.Exists)
                return;

            // Each file has its own try block, so one file that cannot be deleted is logged and
            // the rest are still checked.
            foreach (var file in schemasFolder.GetFiles())
                try
                {
                    // A file expires when its last access is more than thirty days before now;
                    // both times are local.
                    if (file.LastAccessTime < expiredTime)
                        file.Delete();
                }
                catch (Exception ex)
                {
                    Log.Error("An error occured during schema cache cleanup.", ex);
                }
        }

        private string GetSchemaPath(uint checkSum)
        {
            // For example, checksum 42 maps to "42.schema" in the cache folder.
            return Path.Combine(SchemaCachePath, checkSum.ToString() + ".schema");
        }
        #endregion

        #region Public
        /// <summary>
        /// Caches the schema data.
        /// </summary>
        /// <param name="data">Schema data.</param>
        /// <param name="checkSum">Schema checksum.</param>
        public void Cache(byte[] data, uint checkSum)
        {
            var path = GetSchemaPath(checkSum);

            // A cached checksum is never rewritten; the first stored data stays.
            if (File.Exists(path))
                return;

            // This does nothing if the folder exists, and creates it on the first write.
            Directory.CreateDirectory(SchemaCachePath);
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// Gets the cached schema data.
        /// </summary>
        /// <param name="checkSum">Checksum of schema to look up.</param>
        /// <returns>Schema data or null if not found.</returns>
        public byte[] Get(uint checkSum)
        {
            var path = GetSchemaPath(checkSum);

            if (!File.Exists(path))
                return null;

            return File.ReadAllBytes(path);
        }
        #endregion
    }
}
