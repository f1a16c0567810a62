/*
 * Picks a configuration connector for a MiVB address. A MiXml connector is built and probed first;
 * if preparing it or listing network elements throws, the error is logged, that connector is
 * cleaned up and a plain MiVBConfigConnector with the caller's credentials is returned instead.
 */
using AgentCommon;
using System;

namespace MiVBCommon.ConfigData
{
    public static class ConfigConnectorFactory
    { 
        public static IMiVBConfigConnector Create(string address, string username, string password, string mixmlServiceAddress, ILog logger)
        {
            if(TryCreateMiXmlConfigConnector(address, username, password, mixmlServiceAddress, logger, out var connector))
            {
                return connector;
            }
            return new MiVBConfigConnector(address, username, password, logger);
        }

        private static bool TryCreateMiXmlConfigConnector(string address, string username, string password, string mixmlServiceAddress, ILog logger, out MiXmlConfigConnector connector)
        {
            // Environment variables, where set, override the MiXml username, password and service
            // address; the fallback connector always uses the arguments as given.
            connector = new MiXmlConfigConnector(address, (Environment.GetEnvironmentVariable("MIXML_USERNAME") ?? username), (Environment.GetEnvironmentVariable("MIXML_PASSWORD") ?? password), logger, (Environment.GetEnvironmentVariable("MIXML_SERVICE_ADDR") ?? mixmlServiceAddress));
            try
            {
                connector.Prepare();

                // test if we can talk to the vb
                connector.GetNetworkElements();

                return true;
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                connector.Cleanup();
                return false;
            }
        }
    }
}
