using System;
using System.ComponentModel.DataAnnotations.Schema;
using MiVBCommon.ConfigData;

namespace MiVBCommon.DataObjects
{
	/// <summary>
	/// Base event unit that represent one "event". For now only inherited by RawSMDREvent but in the future will have other types of event.
	/// EventType is either inferred or specified in constructor.
	/// </summary>
	/// <typeparam name="TRawEvent"></typeparam>
	public abstract class EventBase<TRawEvent>
	{
		/// <summary>
		/// Id is both primary key and foreign key to RawEvent, making each event one-to-one with
		/// its raw record.
		/// </summary>
		[ForeignKey("RawEvent")]
		public long Id {get; set;}
		
		public virtual TRawEvent RawEvent {get; set;}
		/// <summary>
		/// Set by each subclass to its own schema constant so stored rows show which parser layout
		/// produced them.
		/// </summary>
		public long SchemaVersion {get; set;}
		public DateTime CreatedDate { get; set; }
		public DateTime CreatedDateUTC { get; set; }

		protected  EventBase()
		{}
	}
}
