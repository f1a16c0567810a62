using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Newtonsoft.Json.Linq;
using AgentPluginCommon.DataObjects;
using System.Collections.Specialized;

namespace AgentPluginCommon {
	/// <summary>
	/// On the fly summary updating.  Caller constructs instance, obtains
	/// the TargetBlock, and sets up appropriate data flow blocks to feed
	/// data elements to that target block.
	///
	/// This class will construct the summary data and periodically send
	/// it on when the in-memory data is getting large.
	///
	/// Once all data elements have been sent, Complete() should be called
	/// on the TargetBlock, and once that's done, a single call to PostDSIUpdate
	/// will be made to handle the end time portion of the update.
	///
	/// The dataflow style approach allows the caller to pre-process the data
	/// to run parts of the analysis either in parallel or through a pipeline
	/// mechanism.  (Might be able to eliminate the dataflow style if the caller
	/// is doing something that requires caching parts of the data, in which case
	/// they can be handed off to separate dataflow blocks.)
	///
	/// Note that a segment size of 10k is small given total segment body size
	/// is restricted to 1G.  This is to test the default repeated sends approach
	/// and will likely be bumped by some factor in the long run.
	/// </summary>
	internal class SummaryUpdater {
		private static readonly System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;

		private readonly DataDimension[] dims;
		private readonly DataFact[] facts;
		private readonly List<Func<Aggregator>> aggFactories = new List<Func<Aggregator>>();
		private readonly ActionBlock<SummaryDataSegment> uploader;
		private readonly ActionBlock<DataElement> aggregator;
		private readonly ISummaryUploader summaryUploader;
		private Dictionary<StringsCollection, Aggregator[]> summaryData;
		private int sends;
		private readonly bool initialUpdate;

		protected UtcDateTime? startTimeUtc;
		protected UtcDateTime? endTimeUtc;
		/// <summary>
		/// Create new instance with the given config
		///
		/// pointInTime refers to what was configured on the data source definition.
		/// System/Summarized configures it as pointInTIme, otherwise it is defined
		/// range summary.
		///
		/// Summary calculations, which need the definition of a time range for the measure,
		/// such as the difference between the start and end times, are dependent on
		/// pointInTime being correctly set to indicate which form of summary update
		/// is happening.
		///
		/// pointInTime denotes which of two types of summary update is being done.
		/// Summaries with point in time as TRUE use simulated end times that are created on
		/// the backend server, and are currently computed as start time plus one day.
		/// </summary>
		public SummaryUpdater(ISummaryUploader summaryUploader, DataDimension[] dimensions, DataFact[] facts, Boolean pointInTime, UtcDateTime startTimeUtc, UtcDateTime? endTimeUtc, bool initialUpdate) {
			this.summaryUploader = summaryUploader;
			dims = dimensions;
			this.facts = facts;
			this.initialUpdate = initialUpdate;
			// Point-in-time updates clear both bounds, so Aggregate filters nothing and every data
			// segment is sent with appendData instead of startTime.
			if (pointInTime) {
				// Set to unbounded period for URL building later in uploader
				this.startTimeUtc = null;
				this.endTimeUtc = null;
			} else {
				this.startTimeUtc = startTimeUtc;
				this.endTimeUtc = endTimeUtc;
			}

			foreach (var d in facts) {
				aggFactories.Add(Aggregator.GetFactory(d.AggregateType));
			}

			// Default options give a parallelism of one, so segments upload one at a time in the
			// order posted. The final info-only segment therefore always goes last.
			uploader = new ActionBlock<SummaryDataSegment>((Action<SummaryDataSegment>) SegmentUploader);
			// Default options process one element at a time. summaryData and sends are used
			// without locks, so raising the parallelism would need synchronization.
			aggregator = new ActionBlock<DataElement>((Action<DataElement>) Aggregate);
			summaryData = new Dictionary<StringsCollection, Aggregator[]>();
			// Runs once the aggregator has drained or faulted. Completion only finishes after this
			// posts the last segments and completes the uploader.
			aggregator.Completion.ContinueWith((Action<Task>) AggregationComplete);
		}

		/// <summary>
		/// Return the block that will process incoming data
		/// </summary>
		public ITargetBlock<DataElement> TargetBlock {
			get { return aggregator; }
		}

		/// <summary>
		/// Task that completes once all summaries have been sent.
		/// </summary>
		public Task Completion {
			get { return uploader.Completion; }
		}

		/// <summary>
		/// Aggregator. Can run in parallel.
		/// </summary>
		/// <param name="item"></param>
		private void Aggregate(DataElement item) {
			// Keeps elements with StartTime in [start, end). An element exactly at the end time
			// belongs to the next period.
			if (startTimeUtc.HasValue && item.StartTime < startTimeUtc.Value.Value)
				return;
			if (endTimeUtc.HasValue && item.StartTime >= endTimeUtc.Value.Value)
				return;

			var dimensionValues = GetDimensionValues(item);
			var factValues = new double?[facts.Length];
			for (int i = 0, l = facts.Length; i < l; i++) {
				// A fact without a column definition is read by position: "summaryFact0",
				// "summaryFact1", and so on.
				var colName = facts[i].ColumnDefinition ?? "summaryFact" + i;
				factValues[i] = item.GetFact(colName);
			}
			var collection = new StringsCollection(dimensionValues);
			var aggregators = GetAggregators(collection);
			for (int i = 0, l = factValues.Length; i < l; i++) {
				aggregators[i].Accumulate(factValues[i]);
			}

			// If we've accumulated too much summary data, send it out now
			if (summaryData.Count >= 10000) {
				UploadSummaryDataSegment(summaryData, (sends == 0 && !initialUpdate ? startTimeUtc : null),
					(sends == 0 && !initialUpdate ? endTimeUtc : null), (startTimeUtc ?? UtcDateTime.Now).Value.ToString("s") + ";" + sends);
				sends++;
				// Aggregators restart after each flush. A group that spans two flushes is uploaded
				// as two partial rows, for example two separate MAX or AVG values.
				summaryData = new Dictionary<StringsCollection, Aggregator[]>();
			}
		}

		private void AggregationComplete(Task completion) {
			// pass along any failures to the uploader
			if (completion.Status == TaskStatus.Faulted) {
				((IDataflowBlock) uploader).Fault(completion.Exception);
				// On a fault nothing more is posted. Completion then faults with the aggregation
				// exception.
				return;
			}

			// There's no more data to process, push out the last of the data in
			// the summary cache, set the end flag and complete the uploader task
			UploadSummaryDataSegment(summaryData, (sends == 0 && !initialUpdate ? startTimeUtc : null),
				(sends == 0 && !initialUpdate ? endTimeUtc : null), DateTimeProvider.UtcNow.ToString("s"));
			// A null data segment becomes an infoUpdateOnly request with no body. It is posted
			// after the last data so it is uploaded last.
			uploader.Post(new SummaryDataSegment(null, null, null, DateTimeProvider.UtcNow.ToString("s")));
			uploader.Complete();
		}

		private void UploadSummaryDataSegment(Dictionary<StringsCollection, Aggregator[]> summaryData, UtcDateTime? startTime, UtcDateTime? endTime, string bookmark) {
			var rows = new JArray();
			foreach (var g in summaryData) {
				var dims = g.Key;
				var dd = new JArray();
				for (int i = 0, l = dims.Length; i < l; i++) {
					var dim = dims[i];
					if (dim.Values != null) {
						// A multi-value dimension becomes a nested array, and a null entry inside
						// it becomes "".
						dd.Add(new JArray(dim.Values.Select(value => new JValue(value ?? ""))));
					} else {
						dd.Add(dim.Value ?? "");
					}
				}
				var vals = new JArray();
				// Values follow the order of facts. A null result, such as a group with no values,
				// is written as JSON null.
				foreach (var a in g.Value)
					vals.Add(a.GetResult());

				rows.Add(new JObject {
					{"dimensions", dd},
					{"values", vals}
				});
			}
			uploader.Post(new SummaryDataSegment(rows, startTime, endTime, bookmark));
		}

		private void SegmentUploader(SummaryDataSegment segment) {
			var qs = new NameValueCollection();
			// The range is sent only when a start is present. Without one the server is asked to
			// append to existing data.
			if (segment.data == null) {
				qs["infoUpdateOnly"] = "1";
			} else if (segment.startTime.HasValue) {
				qs["startTime"] = segment.startTime.Value.Value.ToString("s", invariant);
				if (segment.endTime.HasValue) {
					qs["endTime"] = segment.endTime.Value.Value.ToString("s", invariant);
				}
			} else {
				qs["appendData"] = "true";
			}
			qs["currentUpdateInfo"] = segment.updateInfo;

			summaryUploader.PostDSIUpdate(segment.data, qs);
		}

		/// <summary>
		/// In the case where summary is point in time based, data collection
		/// can produce a data flow completion earlier than the true end time
		/// (which is the start time of the last data block processed).
		/// In this case, the start time needs to be changed to the end time
		/// but only prior to issuing the completed upload operation.
		///
		/// Note that this doesn't need to be threadsafe, since typically
		/// it is used for the case where the upload task is known to be
		/// complete before being called.
		/// </summary>
		/// <param name="startTime"></param>
		public void HandleSummaryStartChange(LocalDateTime startTime) {
			// Also turns on the lower-bound filter in Aggregate and puts a startTime on later
			// ranged segments. endTimeUtc is left unchanged.
			startTimeUtc = startTime.ToUniversal();
		}

		/// <summary>
		/// Get or create the aggregator array for the given key,
		/// containing a set of objects with Accumulate methods,
		/// these objects being stored into the tree.
		/// </summary>
		/// <param name="key">Key value for the aggregator</param>
		/// <returns></returns>
		private Aggregator[] GetAggregators(StringsCollection key) {
			Aggregator[] aggs;
			// A new group gets one fresh aggregator per fact, in the same order as facts.
			if (!summaryData.TryGetValue(key, out aggs)) {
				aggs = new Aggregator[aggFactories.Count];
				for (int i = 0, l = aggs.Length; i < l; i++) {
					aggs[i] = aggFactories[i]();
				}
				summaryData.Add(key, aggs);
			}
			return aggs;
		}

		/// <summary>
		/// Convert dimension of interest from the incoming chunk of data to
		/// a value that can be dropped into a dictionary key.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		private StringCollectionMember[] GetDimensionValues(DataElement item) {
			return Array.ConvertAll(dims, d => GetDimensionCollectionMember(d, item));
		}

		private static StringCollectionMember GetDimensionCollectionMember(IDataDimension dimension, DataElement item) {
			if (dimension.MultiValue) {
				var values = item.GetDimensionValues(dimension.ColumnDefinition);
				// Null and empty value lists both become a single "", so they fall into one group.
				if (values == null || values.Length == 0)
					return new StringCollectionMember("");
				return new StringCollectionMember(values);
			}
			return new StringCollectionMember(item.GetDimension(dimension.ColumnDefinition));
		}
	}
}
