/*
 * Creates the helpers and processes a plugin needs, each taking a logger and, for most, a
 * connection string.
 */
using AgentCommon;
using AgentPluginCommon.Diagnostics;


namespace AgentPluginCommon
{
  public interface IAgentPluginFactory
  {
    IHelper CreateHelper(string connection, ILog logger);
    IHelper CreateQueryHelper(string connection, ILog logger);
    BaseDiagnosticProcess CreateDiagnosticsProcess(ILog logger, long dsiId, DiagnosticOptions options);
    BaseCallFlowProcess CreateCallFlowProcess(ILog logger, string connection);
  }
}
