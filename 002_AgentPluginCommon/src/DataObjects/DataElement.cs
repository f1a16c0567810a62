/*
 * Holds one record: a start time, named dimensions each with an array of string values, and named
 * numeric facts. Adding uses Dictionary.Add, so each name can be added only once per element.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AgentPluginCommon.DataObjects
{
    public sealed class DataElement
    {
        public DateTime StartTime { get; set; }

        private readonly Dictionary<string, string[]> dimensions = new Dictionary<string, string[]>();
        private readonly Dictionary<string, double> facts = new Dictionary<string, double>();

        public ICollection<string> Dimensions { get { return dimensions.Keys; } }
        public ICollection<string> Facts { get { return facts.Keys; } }

        public string GetDimension(string name)
        {
            string[] values;
            // Returns the first value, or null when the name is absent or its array is null or
            // empty.
            return dimensions.TryGetValue(name, out values)
                       ? (values != null && values.Length > 0 ? values[0] : null)
                       : null;
        }

        public string[] GetDimensionValues(string name)
        {
            string[] values;
            return dimensions.TryGetValue(name, out values) ? values : null;
        }

        public DataElement AddDimension(string name, string value)
        {
            // A repeated name throws ArgumentException; returning this lets additions be chained.
            dimensions.Add(name, new[] { value });
            return this;
        }

        public void AddDimensionValues(string name, string[] values)
        {
            dimensions.Add(name, values);
        }

        public double? GetFact(string name)
        {
            double value;
            return facts.TryGetValue(name, out value) ? value : (double?) null;
        }

        public DataElement AddFact(string name, double? value)
        {
            // Null values are skipped, so GetFact returns null both for a missing name and for one
            // added as null.
            if (value.HasValue)
            {
                facts.Add(name, value.Value);
            }
            return this;
        }

        public override string ToString()
        {
            var s = new StringBuilder();
            s.AppendLine("dimensions:");
            foreach (var dim in dimensions)
            {
                // A null value array prints as an empty list.
                s.Append("\t").Append(dim.Key).Append(": ").AppendLine(string.Join(", ", dim.Value ?? new string[0]));
            }
            s.AppendLine("values:");
            foreach (var f in facts)
            {
                s.Append("\t").Append(f.Key).Append(": ").AppendLine(f.Value.ToString());
            }
            return s.ToString();
        }
    }
}
