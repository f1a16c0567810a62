/*
 * Base for stored configuration records. Each subclass supplies its own StoragePath, and a
 * record's identity is its Id, scoped by NodeId only when LocalOnly is set. UniqueId, Equals and
 * GetHashCode all follow that one rule, so shared records from different nodes that have the same
 * Id compare equal.
 */
using MiVBCommon.ConfigData;

namespace MiVBCommon.ConfigData.DataObjects
{
    public abstract class ConfigDataObject<T> : IConfigDataObject<T>
        where T : class, IConfigDataObject
    {
        public abstract string[] StoragePath { get; }

        public string UniqueId
        {
            get
            {
                if (LocalOnly)
                    return NodeId + ":" + Id;
                else
                    return "*:" + Id;
            }
        }

        public virtual string Id { get; set; }
        public string NodeId { get; set; }
        public bool LocalOnly { get; set; }

        public virtual bool Equals(T other)
        {
            if (ReferenceEquals(other, null))
                return false;
            else if (LocalOnly != other.LocalOnly)
                return false;
            else if (LocalOnly && NodeId != other.NodeId)
                return false;

            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as T);
        }

        /// <summary>
        /// Hashes the same key that Equals relies on: Id "5" on node "A" gives "A:5" when local and
        /// "*:5" when shared.
        /// </summary>
        public override int GetHashCode()
        {
            return UniqueId.GetHashCode();
        }
    }
}
