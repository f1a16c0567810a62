/*
 * A legacy XML request that refreshes summary data, walking backwards in one-month windows. Run
 * links a local cancellation source to the caller's token and builds a DataConnectionUpdater.
 * DcuRunTask then calls the updater once per window, starting from today and going back to a stop
 * date taken from GetMaxDateToRollBack. The windows are awaited one at a time, so no two updates
 * overlap.
 */
using System.Threading;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System;
using AgentPluginCommon.DataObjects;
using AgentPluginCommon.Utilities;

namespace AgentPluginCommon.RequestHandlers
{
	[Serializable()]
	[XmlRoot("parameters")]
	public class SummaryTaskRequest : AgentRequest
	{
		[XmlElement("transformerName")]
		public string transformerName { get; set; }
		[XmlElement("updateWindow")]
		public string updateWindow { get; set; }
		[XmlElement("pointInTime")]
		public bool pointInTime { get; set; }
		[XmlElement("lastUpdate")]
		public string lastUpdate { get; set; }
		[XmlElement("lastUpdateInfo")]
		public string lastUpdateInfo { get; set; }
		[XmlElement("historicUpdateInfo")]
		public string historicUpdateInfo { get; set; }
		[XmlElement("initialUpdatePeriod")]
		public string initialUpdatePeriod { get; set; }
		[XmlElement("queryTimeout")]
		public int queryTimeout { get; set; }
		[XmlArray("dimensions")]
		[XmlArrayItem("dimension")]
		public DataDimension[] dimensions { get; set; }
		[XmlArray("facts")]
		[XmlArrayItem("fact")]
		public DataFact[] facts { get; set; }

		[XmlIgnore]
		public bool isDebug { get; set; }

		public override async Task Run(CancellationToken cancellationToken)
		{
			var cts = new CancellationTokenSource();
			var ctsRegistration = cancellationToken.Register(() => cts.Cancel());

			var dcu = DataConnectionUpdater.Create(logger, connectionInfo, restEndpoint, credentials, dataSourceInstanceId);

			try
			{
				await DcuRunTask(dcu, cts.Token).ConfigureAwait(false);
			}
			catch (TaskCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				logger.ErrorFormat("Summary update request failed: {0}", ex.ToString());
				throw;
			}
			finally
			{
				ctsRegistration.Dispose();
				cts.Dispose();
			}
		}

		public async Task DcuRunTask(DataConnectionUpdater updater, CancellationToken cancellationToken)
		{
			// The stop date is computed once, before any window runs.
			var stopDate = GetMaxDateToRollBack();

			var updateDateTime = DateTimeProvider.UtcNow.Date;
			// Only the first updater call can be flagged as initial, and only when no previous
			// update info exists.
			var initialUpdate = string.IsNullOrEmpty(lastUpdateInfo);

			var endRequests = false;
			DateTime? endTime = null;
			do
			{
				// For example, with a stop date 2.5 months back: the first window starts one month
				// back with no end, and the second starts two months back and ends where the first
				// began. The third is clamped to the stop date, which ends the loop.
				updateDateTime = GetNextDate(updateDateTime, stopDate);
				// On the first pass endTime is null, so that window is open-ended. Later passes
				// end where the previous window started.
				var task = updater.Run(this, updateDateTime, endTime, initialUpdate, cancellationToken);
				endTime = updateDateTime;

				await task.ConfigureAwait(false);

				if (initialUpdate)
					initialUpdate = false;

				// A point-in-time request stops after the first window, whatever the stop date is.
				if (updateDateTime == stopDate || pointInTime)
					endRequests = true;

			} while (!endRequests);
		}

		private DateTime GetMaxDateToRollBack()
		{
			var helper = AgentPluginFactory.CreateHelper(connectionInfo, logger);

			// The default floor is three years before today's UTC date.
			var lastUpdateMax = DateTimeProvider.UtcNow.Date.AddYears(-3);

			//check if the table exists or not
			if (!string.IsNullOrEmpty(lastUpdateInfo))
			{
				// The first ';'-separated field of lastUpdateInfo is parsed with the invariant
				// culture and marked as UTC. The helper's result then replaces the three-year
				// floor entirely, and .Value throws if the helper returns null.
				var lastSummaryUpdateEnd = DateTime.SpecifyKind(DateTime.Parse(lastUpdateInfo.Split(';')[0], Util.invc), DateTimeKind.Utc);

				lastUpdateMax = helper.GetSummaryUpdateStart(new UtcDateTime(lastSummaryUpdateEnd), updateWindow).Value;
			}
			else
			{
				DateTime maxHistoryDate;
				if (string.IsNullOrEmpty(initialUpdatePeriod))
					maxHistoryDate = Util.ConvertDateTime(TimeZoneInfo.Utc, helper.GetEarliestData(DateTimeProvider.Now));
				else
					maxHistoryDate = DateTimeProvider.UtcNow.Date.AddDays(-int.Parse(initialUpdatePeriod));
				// The later date wins, so an initial update never reaches back more than three
				// years.
				lastUpdateMax = lastUpdateMax > maxHistoryDate ? lastUpdateMax : maxHistoryDate;
			}
			return lastUpdateMax;
		}

		private static DateTime GetNextDate(DateTime actualDateTime, DateTime endDate)
		{
			var nextActualDateTime = actualDateTime.AddMonths(-1);
			// The result is clamped at endDate. For example, if actualDateTime is 20 days after
			// endDate, one month back would pass it, so endDate is returned.
			return nextActualDateTime >= endDate ? nextActualDateTime : endDate;
		}
	}
}
