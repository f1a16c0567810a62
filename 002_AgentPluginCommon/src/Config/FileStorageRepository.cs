/*
 * Saves and loads objects as JSON files under a fixed root folder, naming each file after the type
 * or after caller-given path segments plus ".json". Saving creates the folder, moves any existing
 * file to a .bak copy and restores it if serialization fails. Loading returns the type's default
 * value when the file does not exist.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace AgentPluginCommon.Config
{
    public class FileStorageRepository : IStorageRepository
    {
        private readonly string StoragePath;

        public FileStorageRepository()
        {
            StoragePath = "C:\\CydetroData";
        }

        public void SaveSnapshot<T>(T data)
        {
            SaveObjectToFile(CreateFilePath<T>(), data);
        }

        public void SaveSnapshot<T>(T data, params string[] sourcePath)
        {
            // Segments are joined first and ".json" is appended to the last one. Example:
            // ("plugins", "cfg") gives plugins\cfg.json under the root.
            var filePath = Path.Combine(sourcePath) + ".json";
            filePath = Path.Combine(StoragePath, filePath);
            SaveObjectToFile(filePath, data);
        }

        public T GetSnapshot<T>()
        {
            return LoadObjectFromFile<T>(CreateFilePath<T>());
        }

        public T GetSnapshot<T>(params string[] sourcePath)
        {
            var filePath = Path.Combine(sourcePath) + ".json";
            filePath = Path.Combine(StoragePath, filePath);
            return LoadObjectFromFile<T>(filePath);
        }

        /// <summary>
        /// A missing file gives default(T), null for reference types, while a file that exists but
        /// holds invalid JSON makes the serializer throw.
        /// </summary>
        static T LoadObjectFromFile<T>(string file)
        {
            T result;
            if (File.Exists(file))
            {
                using (StreamReader reader = File.OpenText(file))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    result = (T)serializer.Deserialize(reader, typeof(T));
                }
            }
            else return default(T);

            return result;
        }

        static void SaveObjectToFile<T>(string file, T data)
        {
            // Creates every missing folder on the path so writes to nested segment paths succeed.
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The previous file is moved aside first so it can be put back if writing fails, and the
            // failure is then rethrown. After a successful write, the .bak copy remains.
            string backupFile = file + ".bak";
            if (File.Exists(backupFile)) File.Delete(backupFile);
            if (File.Exists(file)) File.Move(file, backupFile);
            try
            {
                using (StreamWriter writer = File.CreateText(file))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, data);
                }
            }
            catch (Exception)
            {
                if (File.Exists(file)) File.Delete(file);
                if (File.Exists(backupFile)) File.Move(backupFile, file);
                throw;
            }
        }


        private string CreateFilePath<T>()
        {
            // Type.ToString gives the namespace-qualified name, so two types with the same short
            // name in different namespaces get separate files.
            return Path.Combine(StoragePath, typeof(T) + ".json");
        }
    }

    /// <summary>
    /// One version of a value together with the time window in which VersionedDataCache treats it
    /// as current.
    /// </summary>
    public class VersionedData<T>
    {
        public DateTime AssertTime { get; set; }
        public DateTime? RetractTime { get; set; }
        public string Id { get; set; }
        public T Value { get; set; }
    }
}
