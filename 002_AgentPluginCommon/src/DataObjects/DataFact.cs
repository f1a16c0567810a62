/*
 * Describes a measure by its name, aggregation type, scale, column definition, visibility,
 * possible values, short name and optional parent, with the XML attributes shaping its serialized
 * form.
 */
using System;
using System.Dynamic;
using System.Xml.Serialization;

namespace AgentPluginCommon.DataObjects
{
    public class DataFact : IDataFact
    {
        [XmlAttribute]
        public virtual string Name { get; set; }

        [XmlAttribute]
        public virtual string AggregateType { get; set; }

        [XmlAttribute]
        public virtual string Scale { get; set; }

        [XmlAttribute]
        public virtual string ColumnDefinition { get; set; }

        [XmlAttribute]
        public virtual bool IncludeByDefault { get; set; }
        
        [XmlAttribute]
        public virtual bool HasDetail
        {
            // Derived only from ColumnDefinition; there is no setter.
            get { return !String.IsNullOrEmpty(ColumnDefinition); }
        }

        [XmlAttribute]
        public virtual bool Hidden { get; set; }

        [XmlAttribute]
        public virtual string PossibleValues { get; set; }

        [XmlAttribute]
        public virtual string ShortName { get; set; }

        public virtual int? Parent { get; set; }

        public DataFact()
        {
        }

        /// <summary>
        /// Leaves ColumnDefinition null, so HasDetail is false.
        /// </summary>
        public DataFact(string name, string aggrType)
            : this(name, aggrType, null)
        {
        }

        public DataFact(string name, string aggrType, string columnDef)
        {
            Name = name;
            AggregateType = aggrType;
            ColumnDefinition = columnDef;
        }
    }
}
