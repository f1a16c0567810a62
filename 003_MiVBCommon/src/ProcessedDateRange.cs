/*
 * Records a date range processed under a given processing version. All three fields form the
 * composite key, and equality and hashing use the same three fields, so instances match by content
 * in sets and dictionaries.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace MiVBCommon
{
    public class ProcessedDateRange
    {
        #region Properties
        /// <summary>
        /// Indicates the version of the processing.
        /// </summary>
        [Key, Column(Order = 1)]
        public int ProcessingVersion { get; set; }


        /// <summary>
        /// Indicates the start of the processed range.
        /// </summary>
        [Key, Column(Order = 2)]
        public DateTime Start { get; set; }


        /// <summary>
        /// Indicates the end of the processed range.
        /// </summary>
        [Key, Column(Order = 3)]
        public DateTime End { get; set; }
        #endregion

        public ProcessedDateRange() { }

        public ProcessedDateRange(int version, DateTime start, DateTime end)
        {
            ProcessingVersion = version;
            Start = start;
            End = end;
        }

        public override bool Equals(object obj)
        {
            return obj is ProcessedDateRange processed &&
                processed.ProcessingVersion == ProcessingVersion &&
                processed.Start == Start &&
                processed.End == End;
        }

        public override int GetHashCode() {
            var hashCode = 5381;
            // Because + binds tighter than ^, each step computes (h * 33) ^ fieldHash, starting
            // from 5381. Overflow wraps in the default unchecked context.
            hashCode = (hashCode << 5) + hashCode ^ ProcessingVersion.GetHashCode();
            hashCode = (hashCode << 5) + hashCode ^ Start.GetHashCode();
            hashCode = (hashCode << 5) + hashCode ^ End.GetHashCode();
            return hashCode;
        }

        public override string ToString()
            => "<" + ProcessingVersion + ": " + Start.ToString("s") + " - " + End.ToString("s") + ">";
    }
}
