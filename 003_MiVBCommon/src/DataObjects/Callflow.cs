using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MiVBCommon;
using Newtonsoft.Json;

namespace MiVBCommon.DataObjects
{
	/// <summary>
	/// THIS CLASS IS OBSOLETE. We are keeping it for now in case we want to support reading of old (pre-version 2) snapshots (so far no need for this). 
	/// v2 of the product stopped using the callflow api and instead uses the omnichannel v11 roster api.
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class Callflow	
	{
		public string Id { get; set; }
		public string NodeId { get; set; }
		public CallflowType Type { get; set; }
		public string FirstNode { get; set; }
		/// <summary>
		/// Nodes are keyed by string id; FirstNode names the entry node.
		/// </summary>
		public Dictionary<string,Node> Nodes { get; set; }

		/// <summary>
		/// Only LineGroup and Mailbox have lowercase names here; any other value falls back to the
		/// enum name unchanged.
		/// </summary>
		public static string TypeToString(CallflowType type)
		{
			switch (type)
			{
				case CallflowType.LineGroup:
					return "linegroup";
				case CallflowType.Mailbox:
					return "mailbox";

				default:
					return type.ToString();
			}
		}
	}
}
