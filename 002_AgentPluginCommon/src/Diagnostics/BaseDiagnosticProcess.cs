using AgentCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AgentPluginCommon.Diagnostics
{
    /// <summary>
    /// Holds a set of configuration changes
    /// </summary>
    public class ConfigSet
    {
        /// <summary>
        /// The name of the property to change
        /// </summary>
        public string PropertyName { get; set; }
        /// <summary>
        /// The value to set the property to
        /// </summary>
        public string PropertyValue { get; set; }
    }

    /// <summary>
    /// Provides the data necessary for a DiagnosticProcess to run
    /// </summary>
    public class DiagnosticOptions
    {
        /// <summary>
        /// Is the listener on the local network or on the external network
        /// </summary>
        public bool LocalConnection { get; set; }

        /// <summary>
        /// The connection string to connect to
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Which product the connection is for
        /// </summary>
        public string Product { get; set; }

        /// <summary>
        /// Should the process run all available expert actions
        /// </summary>
        public bool DoAllExpertActions { get; set; }

        /// <summary>
        /// The list of expert actions to take
        /// </summary>
        public string[] ExpertActions { get; set; }

        /// <summary>
        /// Should the billing counter be refreshed
        /// </summary>
        public bool DoBillingCount { get; set; }

        /// <summary>
        /// Current configuration as json saved to inventory
        /// </summary>
        public string CurrentConfig { get; set; }
    }

    /// <summary>
    /// The results returned from running a validation process
    /// </summary>
    public class DiagnosticResult
    {
        /// <summary>
        /// Any error that occured
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// The description of what was found
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The recommended action from support to take
        /// </summary>
        public string SuggestedAction { get; set; }

        /// <summary>
        /// The expert action to take if the expert action is then run again
        /// </summary>
        public string ExpertAction { get; set; }

        /// <summary>
        /// The changes to be made to the listener configuration
        /// </summary>
        public ConfigSet[] ConfigSet { get; set; }

        /// <summary>
        /// Does running the detault expert action require confirmation
        /// </summary>
        public bool RequiresConfirmation { get; set; }

        /// <summary>
        /// Relevant information for support
        /// </summary>
        public string SupportInfo { get; set; }

        /// <summary>
        /// Can be used to add additional info to the response (this is html encoded and shown in the UI diagnostic results)
        /// </summary>
        public JObject AdditionalInfo { get; set; }
    }

    /// <summary>
    /// The base class for diagnostic processes
    /// </summary>
    public abstract class BaseDiagnosticProcess
    {
        /// <summary>
        /// The logger to log messages to
        /// </summary>
        protected readonly ILog logger;
        /// <summary>
        /// The id of the product instance to process
        /// </summary>
        protected readonly long dsiId;
        /// <summary>
        /// Is the connection from the listener local or external (affects how urls can be determined)
        /// </summary>
        protected readonly bool localConnection;
        /// <summary>
        /// The connection string for the data warehouse
        /// </summary>
        protected readonly string connectionString;
        /// <summary>
        /// The name of the product of the connection
        /// </summary>
        protected readonly string product;
        /// <summary>
        /// Should the process run all available expert actions?
        /// </summary>
        protected readonly bool doAllExpertActions;
        /// <summary>
        /// The expert action to process
        /// </summary>
        protected readonly string[] expertActions;
        /// <summary>
        /// The current configuration of the listener
        /// </summary>
        protected readonly string currentConfig;

        /// <summary>
        /// Child implementation for processing diagnostics
        /// </summary>
        /// <returns>The result of processing diagnostics</returns>
        public abstract Task<DiagnosticResult> ProcessValidations();

        /// <summary>
        /// Constructs a new process to run
        /// </summary>
        /// <param name="logger">The logger for log messages</param>
        /// <param name="dsiId">The id of the data source to validate</param>
        /// <param name="options">The options for the diagnostic process</param>
        public BaseDiagnosticProcess(ILog logger, long dsiId, DiagnosticOptions options)
        {
            // Every options value is copied into readonly fields once, here, so later changes to
            // the options object do not reach a running process. The options argument must not be
            // null, since its properties are read directly.
            this.logger = logger;
            this.dsiId = dsiId;
            this.localConnection = options.LocalConnection;
            this.connectionString = options.ConnectionString;
            // DoAllExpertActions is kept separately from expertActions; nothing in this class
            // combines the two, so each subclass decides which one wins.
            this.doAllExpertActions = options.DoAllExpertActions;
            // A missing product name falls back to "Cydetro", so subclasses can compare product
            // without checking for null.
            this.product = options.Product ?? "Cydetro";
            // A null action list becomes an empty array, so subclasses can enumerate expertActions
            // or read its Length without a null check. An empty array means no specific actions
            // were requested.
            this.expertActions = options.ExpertActions ?? new string[0];
            // The current config is kept as the raw JSON string; it stays null when none was
            // supplied, so subclasses must handle that before parsing it.
            this.currentConfig = options.CurrentConfig;
        }

        /// <summary>
        /// Runs the diagnostic process and serializes the results into a packet
        /// </summary>
        /// <returns>The response packet</returns>
        public virtual async Task<JObject> RunDiagnostics()
        {
            // ConfigureAwait(false) lets the rest of this method continue on any thread instead of
            // the caller's context. The method only builds a JObject after the await, so it needs
            // no particular thread.
            DiagnosticResult results = await ProcessValidations().ConfigureAwait(false);
            JObject responsePacket = new JObject();
            // The whole result is nested under a single "data" key, so callers read
            // packet["data"]. JObject.FromObject throws when given null, so ProcessValidations
            // must always return a result object, even when only Error is set.
            responsePacket.Add("data", JObject.FromObject(results));
            return responsePacket;
        }
    }
}
