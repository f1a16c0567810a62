using System;
using System.ComponentModel.DataAnnotations.Schema;
using AgentPluginCommon;

namespace MiVBCommon.DataObjects
{
	/// 
	/// We store JSONified config snapshot records in this table. Used to store cached responses from the server api
	/// 
	[Table("ConfigSnapshotRecords")]
	public class ConfigSnapshotRecord
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public Int64 Id { get; set; }

		public DateTime CreatedDate { get; set; }
		public DateTime LastModifiedDate { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Holds the snapshot as JSON text.
		/// </summary>
		public string Value { get; set; }


		public ConfigSnapshotRecord()
		{
			// Both dates come from DateTimeProvider in UTC, so they can be faked in tests;
			// LastModifiedDate is not updated by this class.
			CreatedDate = DateTimeProvider.UtcNow;
			LastModifiedDate = DateTimeProvider.UtcNow;
		}

		public ConfigSnapshotRecord(string name, string value) : this()
		{
			Name = name;
			Value = value;
		}
	}
}
