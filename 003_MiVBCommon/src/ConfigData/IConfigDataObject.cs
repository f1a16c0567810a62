namespace MiVBCommon.ConfigData
{
    /// <summary>
    /// Shared shape of every stored configuration object.
    /// </summary>
    public interface IConfigDataObject
    {
        string UniqueId { get; }

        string Id { get; set; }

        string NodeId { get; set; }

        bool LocalOnly { get; set; }

        /// <summary>
        /// Folder names under which objects of this type are stored.
        /// </summary>
        string[] StoragePath { get; }
    }

    /// <summary>
    /// A configuration object of type T, compared with others of its type.
    /// </summary>
    public interface IConfigDataObject<T> : IConfigDataObject { }
}
