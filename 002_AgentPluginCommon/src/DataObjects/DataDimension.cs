/*
 * An XML-serializable description of a report dimension, with each property written as an
 * attribute except DefaultValue. The convenience constructors default DataType to "Text". The
 * static helpers decode a packed dimension index: the low byte is the base index, and bits 8 to 11
 * mark the kind.
 */
using System.Xml.Serialization;

namespace AgentPluginCommon.DataObjects
{
	public class DataDimension : IDataDimension
	{
		[XmlAttribute]
		public virtual string Name { get; set; }
		[XmlAttribute]
		public virtual string DataType { get; set; }
		[XmlAttribute]
		public virtual string ColumnDefinition { get; set; }
		[XmlAttribute]
		public virtual string SourceColumn { get; set; }
		[XmlAttribute]
		public virtual string PossibleValues { get; set; }
		[XmlAttribute]
		public virtual bool Hidden { get; set; }
		[XmlAttribute]
		public virtual bool IncludeByDefault { get; set; }
		public virtual string DefaultValue { get; set; }
		[XmlAttribute]
		public virtual bool NoDetail { get { return string.IsNullOrEmpty(this.ColumnDefinition); } }
		[XmlAttribute]
		public virtual string Proxies { get; set; }
		[XmlAttribute]
		public virtual bool MultiValue { get; set; }

		public DataDimension()
		{ }

		public DataDimension(
			string name,
			string columnDef)
				: this(name, columnDef, "Text")
		{ }

		public DataDimension(
			string name,
			string columnDef,
			string dataType)
		{
			Name = name;
			ColumnDefinition = columnDef;
			DataType = dataType;
		}

		public DataDimension(
			string name,
			string columnDef,
			bool multiValue)
			: this(name, columnDef, "Text")
		{
			MultiValue = multiValue;
		}

		/// <summary>
		/// Keeps only the low 8 bits. For example, 0x305 (773) gives base index 5.
		/// </summary>
		public static int BaseIndex(int dimensionIndex)
		{
			return dimensionIndex & 0xff;
		}

		public static bool IsCalculatedDimension(int dimensionIndex)
		{
			// Mask 3840 is 0xF00, so the kind nibble must equal 2. For 773, 773 & 3840 is 768, so
			// it is not calculated.
			return (dimensionIndex & 3840) == 512;
		}

		public static bool IsDetailDimension(int dimensionIndex)
		{
			// A kind nibble of 3 means detail, so 773 (0x305) is a detail dimension with base
			// index 5.
			return (dimensionIndex & 3840) == 768;
		}

		[XmlAttribute]
		public virtual bool AllowInTemplate { get { return this.Name != "Party Name" && this.Name != "Group Name" && this.Name != "User Group" && this.Name != "Workgroup Name";  } }
	}
}
