/*
 * Minimal participant identity: an id, a display name and a ParticipantType category.
 */
namespace MiVBCommon.DataObjects
{
    public interface IParticipant
    {
        string Id { get; }
        string Name { get; }
        ParticipantType Type { get; }
    }
}
