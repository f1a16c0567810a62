using AgentCommon;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace AgentPluginCommon
{
    /// <summary>
    /// Helper class for class that handles the Call Flows info1 and info2 requests
    /// </summary>
    public abstract class BaseCallFlowProcess
    {
        /// <summary>
        /// Subclasses use these two fields for logging and to open their own connections.
        /// </summary>
        protected readonly ILog logger;
        protected readonly string connectionString;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger">the logger to use for logging</param>
        /// <param name="connectionString">the connection info a subclass will need to make its SQL connection</param>
        public BaseCallFlowProcess(ILog logger, string connectionString)
        {
            this.logger = logger;
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Get the starting points - displays the hourly graph on the UI.
        /// This function grabs data from a plugin-specific DB table
        /// </summary>
        /// <returns>JObject containing the starting points info</returns>
        public abstract Task<JObject> GetCallFlowStartingPoints();

        /// <summary>
        /// Get the detail data - displays as a table on the UI, grouped by each starting point selected 
        /// This function grabs data from a plugin-specific DB table
        /// </summary>
        /// <param name="schedule">the time to get the starting point data for</param>
        /// <param name="includeAllFlows">whether all the call flow data should be included</param>
        /// <param name="selectedStartingPoints">a comma seperated string containing starting point values from the UI</param>
        /// <returns>JObject containing the start point detail info</returns>
        public abstract Task<JObject> GetCallFlowData(DateTime schedule, bool includeAllFlows, string selectedStartingPoints);

        /// <summary>
        /// Run the process to get the starting points
        /// </summary>
        /// <returns>JObject containing the starting points info</returns>
        public async Task<JObject> RunCallFlowStartingPoints()
        {
            // Passes the subclass result through unchanged and resumes off the caller's context.
            return await GetCallFlowStartingPoints().ConfigureAwait(false);
        }

        /// <summary>
        /// Run the process to get the detail data
        /// </summary>
        /// <param name="schedule">the time to get the starting point data for</param>
        /// <param name="includeAllFlows">whether all the call flow data should be included</param>
        /// <param name="selectedStartingPoints">a comma seperated string containing starting point values from the UI</param>
        /// <returns>JObject containing the start point detail info</returns>
        public async Task<JObject> RunCallFlowData(DateTime schedule, bool includeAllFlows, string selectedStartingPoints)
        {
            // Forwards the arguments as given; parsing selectedStartingPoints is left to the
            // subclass.
            return await GetCallFlowData(schedule, includeAllFlows, selectedStartingPoints).ConfigureAwait(false);
        }
    }
}
