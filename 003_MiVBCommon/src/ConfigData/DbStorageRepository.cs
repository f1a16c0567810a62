/*
 * Stores JSON snapshots of objects in a database table keyed by name, where the name is either the
 * type's full name or a joined path. Saving keeps one level of history: the current record is
 * renamed with a ".prev" suffix, replacing any older one, before the new record is inserted. All
 * reads and writes share one lazily created context and go through contextLock.
 */
using AgentPluginCommon.Config;
using Newtonsoft.Json;
using MiVBCommon.DataObjects;
using System;
using System.IO;
using System.Linq;

namespace MiVBCommon.ConfigData
{
    public class DbStorageRepository : IStorageRepository, IDisposable
    {
        private SMDRDbContext _context;
        /// <summary>
        /// Created on first use; after Dispose clears _context, the next access asks SMDRdb for a
        /// fresh one.
        /// </summary>
        private SMDRDbContext Context
        {
            get
            {
                if (_context == null)
                {
                    _context = SMDRdb.GetContext();
                }
                return _context;
            }
        }

        private readonly object contextLock = new object();

        private readonly DatabaseHelper<SMDRDbContext> SMDRdb;

        public DbStorageRepository(DatabaseHelper<SMDRDbContext> smdrDb)
        {
            SMDRdb = smdrDb;
        }

        public void SaveSnapshot<T>(T data)
        {
            var name = GetRecordName<T>();
            lock (contextLock) SaveObjectToDb(name, data);
        }

        public void SaveSnapshot<T>(T data, params string[] sourcePath)
        {
            // Path elements are joined with the platform separator, so on Windows ("site", "cfg")
            // is stored under the name "site\cfg".
            var name = Path.Combine(sourcePath);
            lock (contextLock) SaveObjectToDb(name, data);
        }

        public T GetSnapshot<T>()
        {
            var name = GetRecordName<T>();
            return LoadObjectFromDb<T>(name);
        }

        public T GetSnapshot<T>(params string[] sourcePath)
        {
            var name = Path.Combine(sourcePath);
            return LoadObjectFromDb<T>(name);
        }

        private T LoadObjectFromDb<T>(string name)
        {
            lock (contextLock)
            {
                var record = Context.ConfigSnapshotRecords.FirstOrDefault(s => s.Name == name);
                if (record != null)
                {
                    return JsonConvert.DeserializeObject<T>(record.Value);
                }
            }
            // A missing record yields default(T), which is null for reference types, so callers
            // cannot tell it apart from a stored null.
            return default(T);
        }

        /// <summary>
        /// Callers hold contextLock, as loading does, since both share one context.
        /// </summary>
        private void SaveObjectToDb<T>(string name, T data)
        {
            var record = Context.ConfigSnapshotRecords.FirstOrDefault(s => s.Name == name);
            // Example: saving "Foo" when "Foo" and "Foo.prev" both exist deletes "Foo.prev",
            // renames "Foo" to "Foo.prev" and then inserts a new "Foo".
            var previousName = $"{name}.prev";
            if (record != null)
            {
                var previousRecord = Context.ConfigSnapshotRecords.FirstOrDefault(s => s.Name == previousName);
                if (previousRecord != null)
                {
                    SMDRdb.RemoveRecord(Context, previousRecord);
                }
                record.LastModifiedDate = AgentPluginCommon.DateTimeProvider.UtcNow;
                record.Name = previousName;
                SMDRdb.UpsertRecord(Context, record);
            }
            try
            {
                var jsonData = JsonConvert.SerializeObject(data);
                var recordToSave = new ConfigSnapshotRecord(name, jsonData);
                SMDRdb.InsertRecord(Context, recordToSave);
            }
            catch(Exception)
            {
                // If serializing or inserting fails, the renamed record gets its original name
                // back, so the current snapshot is not lost, and the failure is rethrown.
                if (record != null)
                {
                    record.Name = name;
                    SMDRdb.UpsertRecord(Context, record);
                }
                throw;
            }
        }

        private string GetRecordName<T>()
        {
            // Uses the full type name, so List<string> is stored as
            // "System.Collections.Generic.List`1[System.String]".
            var name = typeof(T).ToString();
            return name;
        }

        public void Dispose()
        {
            // Only the context is released; the repository stays usable, since Context creates a
            // new one on demand.
            if (_context != null)
            {
                _context.Dispose();
                _context = null;
            }
        }
    }
}
