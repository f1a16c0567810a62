/*
 * Adds a unique id, a node id and a directory number to IParticipant's id, name and type.
 */
using MiVBCommon.DataObjects;

namespace MiVBCommon.ConfigData.DataObjects
{
    public interface IConfigParticipant : IParticipant
    {
        string UniqueId { get; }
        string NodeId { get; }
        string DirectoryNumber { get; }
    }
}
