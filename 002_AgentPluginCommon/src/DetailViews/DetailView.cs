using AgentCommon;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace AgentPluginCommon.DetailViews
{
    /// <summary>
    /// Abstract base for a detail view that can be called 
    /// </summary>
    public abstract class DetailView
    {
        /// <summary>
        /// Constructs the class that matches the name passed in.
        /// </summary>
        /// <param name="detailViewClass">The name of the detail view class</param>
        /// <param name="connection">The connection string to construct the detail view with</param>
        /// <param name="logger">The logger for log messages</param>
        /// <returns>The constructed detail view</returns>
        public static DetailView Get(string detailViewClass, string connection, ILog logger)
        {
            // The class name is resolved through DataPipelineCreator.GetType and built with
            // Activator. The target class must derive from DetailView and must have a public
            // constructor that accepts the connection string and logger in that order. If no such
            // constructor matches, Activator throws at run time. If the type does not derive from
            // DetailView, the cast throws.
            return (DetailView)Activator.CreateInstance(DataPipelineCreator.GetType(detailViewClass), connection, logger);
        }

        /// <summary>
        /// Runs the detail view.
        /// </summary>
        /// <param name="recordId">The record id to get the detail view for</param>
        /// <param name="timeZone">The timezone for dates in the view</param>
        /// <param name="token">The cancellation token</param>
        /// <returns>The View to send back to the browser.</returns>
        public abstract Task<JObject> Run(string recordId, string timeZone, System.Threading.CancellationToken token);
    }
}
