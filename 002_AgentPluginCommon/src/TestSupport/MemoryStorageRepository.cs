/*
 * Stores snapshots in an in-memory dictionary, keyed by the type's full name or by the path
 * segments joined with backslashes, so a later get must use the same key form as the save.
 */
using AgentPluginCommon.Config;
using System.Collections.Generic;

namespace AgentPluginCommon.TestSupport
{
    public class MemoryStorageRepository : IStorageRepository
    {
        public T GetSnapshot<T>()
        {
            return this.GetValue<T>(typeof(T).FullName);
        }

        public T GetSnapshot<T>(params string[] sourcePath)
        {
            // For example, segments "a" and "b" give the key "a\b".
            return this.GetValue<T>(string.Join("\\", sourcePath));
        }

        private T GetValue<T>(string name)
        {
            object value;

            if (this.data.TryGetValue(name, out value))
            {
                // If the stored value cannot be cast to T, this cast throws.
                return (T)value;
            }
            else
            {
                // A missing key returns null or zero instead of throwing.
                return default(T);
            }
        }

        public void SaveSnapshot<T>(T data)
        {
            this.SaveValue(typeof(T).FullName, data);
        }

        public void SaveSnapshot<T>(T data, params string[] sourcePath)
        {
            this.SaveValue(string.Join("\\", sourcePath), data);
        }

        private void SaveValue(string key, object value)
        {
            // Saving under an existing key replaces the earlier snapshot.
            this.data[key] = value;
        }

        private readonly Dictionary<string, object> data = new Dictionary<string, object>();
    }
}
