/*
 * Defines content-based equality for arrays of members, each a single string or a string array, so
 * such arrays can serve as dictionary or set keys. Member hashes are XOR-combined, and the
 * collection hash is computed once and compared before any members are checked.
 */
using System;
using System.Linq;

namespace AgentPluginCommon.DataObjects
{
    /// <summary>
    /// Two members are equal only when both Value and Values match; arrays are compared element by
    /// element in order.
    /// </summary>
    class StringCollectionMember
    {
        public readonly string Value;
        public readonly string[] Values;
        public StringCollectionMember(string value)
        {
            Value = value;
        }
        public StringCollectionMember(string[] values)
        {
            Values = values;
        }

        public override bool Equals(object obj)
        {
            var o = obj as StringCollectionMember;
            return o != null && Value == o.Value && (Values == o.Values || (Values != null && o.Values != null && Values.SequenceEqual(o.Values)));
        }

        public override int GetHashCode()
        {
            // Value's hash wins when set; otherwise elements are XOR-combined, so ["a","b"] and
            // ["b","a"] share a hash without being equal.
            if(Value != null)
                return Value.GetHashCode();
            if (Values != null)
            {
                int full = 0;
                foreach (var subval in Values)
                {
                    if (subval != null) full ^= subval.GetHashCode();
                }
                return full;
            }
            return 0;
        }
    }

    /// <summary>
    /// Compares members by content, position by position. The hash is computed once in the
    /// constructor, so the array must not change afterwards.
    /// </summary>
    class StringsCollection : IEquatable<StringsCollection>
    {

        private readonly StringCollectionMember[] strings;
        private readonly int hashCode = 0;

        public StringsCollection(StringCollectionMember[] strings)
        {
            this.strings = strings;
            this.hashCode = ComputeHashCode();
        }

        public StringCollectionMember this[int idx]
        {
            get { return strings[idx]; }
        }

        public int Length
        {
            get { return strings.Length; }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StringsCollection);
        }

        public bool Equals(StringsCollection other)
        {
            if (other == null) return false;
            // A differing cached hash rejects the pair before the element loop runs.
            if (other.hashCode != hashCode) return false;
            if (other.strings.Length != strings.Length) return false;
            for(int i = 0; i < strings.Length; i++)
            {
                // The static object.Equals treats two null members as equal and otherwise calls
                // the member's Equals.
                if (!Equals(strings[i],other.strings[i])) return false;
            }
            return true;
        }

        private int ComputeHashCode()
        {
            var hashcode = 0;
            for(int i = 0; i < strings.Length; i++)
            {
                // XOR ignores order and cancels identical pairs: two equal members contribute
                // zero.
                if (strings[i] != null) hashcode ^= strings[i].GetHashCode();
            }
            return hashcode;
        }

        public override int GetHashCode()
        {
            return hashCode;
        }
    }
}
