using System;
using AgentCommon;
using AgentPluginCommon.Diagnostics;

namespace AgentPluginCommon
{
    /// <summary>
    /// Class for creating the plugin.
    /// </summary>
    public static class AgentPluginFactory
    {
        /// <summary>
        /// Holds the one process-wide factory; every Create method throws InvalidOperationException
        /// until SetFactory has been called.
        /// </summary>
        private static IAgentPluginFactory _pluginFactory;

        /// <summary>
        /// Sets the Agent Plugin factory used for generating plugins
        /// </summary>
        /// <param name="factory">Factory used to create IAgentPlugins</param>
        public static void SetFactory(IAgentPluginFactory factory)
        {
            // A later call replaces the factory for all subsequent Create calls; passing null puts
            // the class back into the uninitialized state.
            _pluginFactory = factory;
        }

        /// <summary>
        /// Create a helper to use for plugin-specific IO
        /// </summary>
        /// <param name="connection">connection info from the request</param>
        /// <param name="log">an ILog to be used for logging output</param>
        /// <returns>the requested helper</returns>
        public static IHelper CreateHelper(string connection, ILog log)
        {
            // Fail with a clear message rather than a NullReferenceException when the host has not
            // registered a factory yet.
            if (_pluginFactory == null)
            {
                throw new InvalidOperationException("Plugin factory not initialized");
            }

            return _pluginFactory.CreateHelper(connection, log);
        }

        /// <summary>
        /// Create a helper to use for plugin-specific IO for queries
        /// </summary>
        /// <param name="connection">connection info from the request</param>
        /// <param name="log">an ILog to be used for logging output</param>
        /// <returns>the requested helper</returns>
        public static IHelper CreateQueryHelper(string connection, ILog log)
        {
            if (_pluginFactory == null)
            {
                throw new InvalidOperationException("Plugin factory not initialized");
            }

            // Same contract as CreateHelper, but the factory may return a helper set up for query
            // workloads.
            return _pluginFactory.CreateQueryHelper(connection, log);
        }

        /// <summary>
        /// Create a diagnostic process object of the correct type
        /// </summary>
        /// <returns>The object</returns>
        public static BaseDiagnosticProcess CreateDiagnosticProcess(ILog logger, long dsiId, DiagnosticOptions options)
        {
            if (_pluginFactory == null)
            {
                throw new InvalidOperationException("Plugin factory not initialized");
            }

            // The factory decides the concrete diagnostic process type for this plugin.
            return _pluginFactory.CreateDiagnosticsProcess(logger, dsiId, options);
        }

        /// <summary>
        /// Create a call flow process object of the correct type
        /// </summary>
        /// <returns>The object</returns>
        public static BaseCallFlowProcess CreateCallFlowProcess(ILog logger, string connection)
        {
            if (_pluginFactory == null)
            {
                throw new InvalidOperationException("Plugin factory not initialized");
            }

            // The factory decides the concrete call-flow process type; the connection string is
            // passed through unchanged.
            return _pluginFactory.CreateCallFlowProcess(logger, connection);
        }
    }
}
