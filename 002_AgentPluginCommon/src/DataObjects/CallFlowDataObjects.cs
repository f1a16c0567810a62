/*
 * Plain data holders for call flow graphs. A graph carries its merged nodes and the labelled links
 * between them, a start date and an error text. A node pairs a DN with a type and optional audio
 * details, and Interval pairs a start time with a duration.
 */
using System;
using System.Collections.Generic;

namespace AgentPluginCommon.DataObjects
{
	public class CallFlowGraphData
	{
		public IList<ShoreTelDN> MergedDns { get; set; }
		public IList<DNConnection> MergedLinks { get; set; }
		public DateTimeOffset StartDate { get; set; }
		public string Error { get; set; }
	}

	public class DNConnection
	{
		public string DN { get; set; }
		public string Label { get; set; }
		public string TargetDN { get; set; }
	}

	public class Interval
	{
		public DateTime Start { get; set; }
		public double Duration { get; set; }

		public Interval(DateTime start, double duration)
		{
			this.Start = start;
			this.Duration = duration;
		}
	}

	public class ShoreTelDN
	{
		public string DN { get; set; }
		public string Label { get; set; }
		public DNType DNType { get; set; }
		public string AudioLink { get; set; }
		public string AudioTitle { get; set; }
	}
}
