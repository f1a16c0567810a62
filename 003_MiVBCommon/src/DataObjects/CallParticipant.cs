using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace MiVBCommon.DataObjects
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class CallParticipant : Participant
	{
		public Guid CallParticipantId { get; set; }
		public Call Call { get; set; }
		public string CallId { get; set; }
		public List<Session> Sessions { get; set; }

		public CallParticipant(string participantInfo) : base(participantInfo)
		{
			// this is being created by the websocket api; sessions will be coming from other uris
			Sessions = new List<Session>();
			// when we insert these into the database, it will be helpful to generate by hand so we know its id without having to query the insert
			CallParticipantId = SqlGuidUtil.NewSequentialId();
		}
		/// <summary>
		/// Leaves Sessions null; used when loading from the database.
		/// </summary>
		public CallParticipant() {}
	}
}
