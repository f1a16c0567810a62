/*
 * A plain participant record with value equality over Id, Name and Type, so equal records collapse
 * in hash sets and dictionaries. It can be built from any IParticipant or from its three parts.
 */
using System;

namespace MiVBCommon.DataObjects
{
    public class ParticipantInfo : IParticipant
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public ParticipantType Type { get; set; }

        public ParticipantInfo() { }
        public ParticipantInfo(IParticipant participant)
        {
            this.Id = participant.Id;
            this.Name = participant.Name;
            this.Type = participant.Type;
        }

        public ParticipantInfo(string id, string name, ParticipantType type)
        {
            this.Id = id;
            this.Name = name;
            this.Type = type;
        }

        public override bool Equals(object obj)
        {
            // Because of the as-cast, an object of another type never counts as equal, while a
            // subclass instance with matching fields does.
            var p = obj as ParticipantInfo;
            return p != null && this.Id == p.Id && this.Name == p.Name && this.Type == p.Type;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal objects always produce
            // equal hash codes.
            return Tuple.Create(Id, Name, Type).GetHashCode();
        }
    }
}
