/*
 * Loads telephony configuration views from a local management service over an authenticated
 * session, returning each view as rows of string columns. Prepare must run before any Load method
 * or GetAboutInfo, because they use the session and management objects it creates. Each Load
 * override only names a view id; GetData fetches that view once through GetManagementView and
 * caches the rows per view id for the life of the connector. Cleanup disposes the session and
 * management objects and allows a later Prepare to rebuild them, but it does not clear the view
 * cache.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using AgentCommon;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.ConfigData.MiXML;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace MiVBCommon.ConfigData
{
    /// <summary>
    /// Implements the base connector's load hooks by mapping each one to a fixed management view
    /// id.
    /// </summary>
    public class MiXmlConfigConnector : ConfigConnector
    {
        /// <summary>
        /// Protocol version string handed to every SessionService this connector creates.
        /// </summary>
        private const string version = "1.0";
        private readonly string mixmlServiceAddress;
        private readonly ILog logger;

        /// <summary>
        /// Set only as the last step of Prepare, so if initialization throws it stays false and the
        /// next Prepare call tries again.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Keyed by view id only, so the column list of the first request for a view decides the
        /// shape of the rows returned to every later request for it.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<string[]>> viewCache = new ConcurrentDictionary<string, List<string[]>>();

        public MiXmlConfigConnector(string serverAddress, string username, string password, ILog logger, string mixmlServiceAddress = null)
            : base(serverAddress, username, password)
        {
            this.logger = logger;
            // When no address is given, the management service is expected on the loopback
            // interface, port 18000.
            this.mixmlServiceAddress = mixmlServiceAddress ?? "http://127.0.0.1:18000";
        }

        /// <summary>
        /// Created lazily by Prepare and set back to null by Cleanup; a non-null value survives a
        /// failed Prepare and is reused on the next attempt.
        /// </summary>
        protected ISessionService sessionService;
        protected IManagementAccess managementAccess;

        /// <summary>
        /// Returns the indicator of if the connector is already connected.
        /// </summary>
        public override bool Connected => connected;

        /// <summary>
        /// This method attempts to build a new connection with the server.
        /// If the instance is already connected, it does nothing.
        /// </summary>
        public override void Prepare()
        {
            if(connected)
            {
                // Nothing more to do here
                return;
            }

            if(sessionService == null)
            {
                // Setup
                sessionService = CreateSessionService();
                // The handler is attached only when a new session service is created, so each
                // session object is subscribed exactly once.
                sessionService.SessionDisconnected += OnSessionDisconnected;
            }

            if(managementAccess == null)
            {
                managementAccess = new ManagementAccess(mixmlServiceAddress, logger);
            }

            // Connect
            sessionService.Initialize();
            // Must follow sessionService.Initialize, because the management access is bound to the
            // session id that call establishes.
            managementAccess.Initialize(sessionService.SessionId);

            connected = true;
        }

        /// <summary>
        /// This method closes the current connection between the application and the server if connected.
        /// </summary>
        public override void Cleanup()
        {
            sessionService?.Dispose();
            // Nulling both objects makes the next Prepare build fresh instances and subscribe the
            // disconnect handler again.
            sessionService = null;

            managementAccess?.Dispose();
            managementAccess = null;

            connected = false;
        }

        /// <summary>
        /// This method tests the connection between the application and the server.
        /// </summary>
        public override  bool TestConnection()
        {
            // Uses a throwaway session that is disposed at once, so the connector's own session
            // and connected flag are untouched. A failed connection shows up as an exception from
            // Initialize rather than a false return.
            using(var session = CreateSessionService())
            {
                session.Initialize();
            }

            return true;
        }

        private SessionService CreateSessionService()
        {
            return new SessionService(Username, Password, ServerAddress, version, mixmlServiceAddress, logger);
        }

        protected override AboutConfig GetAboutInfo()
        {
            // Retrieve a list of versions.
            var versionList = sessionService.GetVersions();

            // Get the first line that has a ':'.
            var versionString = versionList.Split('\r', '\n').FirstOrDefault(line => line.IndexOf(':') >= 0);

            // Split the version string.
            var versionArray = versionString?.Split(':') ?? new [] {"unknown", "0.0.0.0"};

            // Pass back about
            return new AboutConfig
            {
                NodeId            = NodeId,
                Id                = ServerAddress,
                PlatformType      = versionArray[0].Trim(),
                SoftwareVersion   = versionArray[1].Trim()
            };
        }

        protected override List<string[]> LoadAcdPaths(List<string> columnNames)
        {
            // All Load overrides follow this pattern: a fixed view id passed to GetData with the
            // caller's column list.
            return GetData("CUS_ACD2_PATH_INFO", columnNames);
        }

        protected override List<string[]> LoadAgentList(List<string> columnNames)
        {
            return GetData("CUS_AGENT_ID", columnNames);
        }

        protected override List<string[]> LoadCallForwardingProfiles(List<string> columnNames)
        {
            return GetData("SX2K_FWDING", columnNames);
        }

        protected override List<string[]> LoadCallReroutingAlwaysAltsEntries(List<string> columnNames)
        {
            return GetData("SX2K_CALL_REROUTING_ALWAYS", columnNames);
        }

        protected override List<string[]> LoadCallReroutingEntries(List<string> columnNames)
        {
            return GetData("SX2K_CALL_REROUTING", columnNames);
        }

        protected override List<string[]> LoadCallReroutingFirstAltsEntries(List<string> columnNames)
        {
            return GetData("SX2K_CALL_REROUTING_1", columnNames);
        }

        protected override List<string[]> LoadCallReroutingSecondAltsEntries(List<string> columnNames)
        {
            return GetData("SX2K_CALL_REROUTING_2", columnNames);
        }

        protected override List<string[]> LoadClassOfService(List<string> columnNames)
        {
            return GetData("SX2K_COS", columnNames);
        }

        protected override List<string[]> LoadConsoleSoftkeys(List<string> columnNames)
        {
            return GetData("SX2K_ATTENDANT_LINE_INFO", columnNames);
        }

        protected override List<string[]> LoadDIDs(List<string> columnNames)
        {
            return GetData("CUS_DID_SERVER", columnNames);
        }

        protected override List<string[]> LoadDirectoryAssignment(List<string> columnNames)
        {
            return GetData("CUS_SX2K_CORP_DIR", columnNames);
        }

        protected override List<string[]> LoadExpressGroupMembers(List<string> columnNames)
        {
            return GetData("CUS_ACDX_GP_MEMBERS", columnNames);
        }

        protected override List<string[]> LoadExpressGroups(List<string> columnNames)
        {
            return GetData("CUS_ACDX_GP_INFO", columnNames);
        }

        protected override List<string[]> LoadHuntGroupMembers(List<string> columnNames)
        {
            return GetData("CUS_HUNT_GROUP_DATA", columnNames);
        }

        protected override List<string[]> LoadHuntGroups(List<string> columnNames)
        {
            return GetData("CUS_HUNT_GROUP_INFO", columnNames);
        }

        protected override List<string[]> LoadIPConsoles(List<string> columnNames)
        {
            return GetData("CUS_SX2K_IP_CONSOLE", columnNames);
        }

        protected override List<string[]> LoadLicenseInfo(List<string> columnNames)
        {
            return GetData("CUS_LICENSE_AND_OPTIONS_SELECT", columnNames);
        }

        protected override List<string[]> LoadNetworkElementConfig(List<string> columnNames)
        {
            return GetData("SUPER_CUS_NETWORK_ELEMENT", columnNames);
        }

        protected override List<string[]> LoadPathOptions(List<string> columnNames)
        {
            return GetData("CUS_ACD2_PATH_DATA", columnNames);
        }

        protected override List<string[]> LoadPickupGroupMembers(List<string> columnNames)
        {
            return GetData("CUS_PICKUP_GROUP_DATA", columnNames);
        }

        protected override List<string[]> LoadPickupGroups(List<string> columnNames)
        {
            return GetData("CUS_PICKUP_GROUP_INFO", columnNames);
        }

        protected override List<string[]> LoadRingGroupMembers(List<string> columnNames)
        {
            return GetData("CUS_RING_GROUP_DATA", columnNames);
        }

        protected override List<string[]> LoadRingGroups(List<string> columnNames)
        {
            return GetData("CUS_RING_GROUP_INFO", columnNames);
        }

        protected override List<string[]> LoadSkillGroupMembers(List<string> columnNames)
        {
            return GetData("CUS_AGENT_GROUP_MEMBERS", columnNames);
        }

        protected override List<string[]> LoadSkillGroups(List<string> columnNames)
        {
            return GetData("CUS_AGENT_GROUP_INFO", columnNames);
        }

        protected override List<string[]> LoadSmdrOptions(List<string> columnNames)
        {
            return GetData("SX2K_SMDR_OPTION_ASSIGNMENT", columnNames);
        }

        protected override List<string[]> LoadSoftkeys(List<string> columnNames)
        {
            return GetData("CUS_ATTENDANT_LINE_DATA", columnNames);
        }

        protected override List<string[]> LoadSystemOptions(List<string> columnNames)
        {
            return GetData("CUS_SYSTEM_OPTIONS", columnNames);
        }

        protected override List<string[]> LoadTrunkGroups(List<string> columnNames)
        {
            return GetData("SX2K_XNET_TRUNK_GROUP", columnNames);
        }

        protected override List<string[]> LoadTrunkProfiles(List<string> columnNames)
        {
            return GetData("SX2K_XNET_TRUNK_PROFILE", columnNames);
        }

        protected override List<string[]> LoadTrunks(List<string> columnNames)
        {
            return GetData("SX2K_TRUNK_ANS", columnNames);
        }

        protected override List<string[]> LoadUserConfig(List<string> columnNames)
        {
            return GetData("CUS_GDM_USER_CONFIGURATION", columnNames);
        }

        protected override List<string[]> LoadUserRoles(List<string> columnNames)
        {
            return GetData("CUS_GDM_USER_ROLES", columnNames);
        }

        protected override List<string[]> LoadZones(List<string> columnNames)
        {
            return GetData("CUS_COMPRESSION_ZONE", columnNames);
        }

        private List<string[]> GetData(string viewId, List<string> columnNames)
        {
            // GetOrAdd runs the fetch only on a cache miss. As with any ConcurrentDictionary
            // factory, two concurrent first requests for the same view may both fetch, but only
            // one result is kept.
            return viewCache.GetOrAdd(viewId, _ => GetManagementView(viewId, columnNames));
        }

        /// <summary>
        /// Public and uncached: each call queries the management service directly.
        /// </summary>
        public List<string[]> GetManagementView(string viewId, List<string> columnNames)
        {
            logger?.Debug($"Requesting data for view {viewId}");

            var response = managementAccess.Get(viewId);

            var rval = new List<string[]>();

            foreach (JObject managementEntry in response)
            {
                // Each row has one slot per requested column, in the requested order. For columns
                // ["A","B"] and an entry {"B":"x"}, the row is [null, "x"], because absent keys
                // leave their slot null.
                var values = new string[columnNames.Count];
                for (var i = 0; i < values.Length; i++)
                {
                    if(managementEntry.TryGetValue(columnNames[i], out var value))
                    {
                        values[i] = (string) value;
                    }
                }
                rval.Add(values);
            }

            return rval;
        }

        /// <summary>
        /// Raised by the session service when the session drops. The handler throws on whatever
        /// thread raised the event, passing along the error text and result code. It does not reset
        /// the connected flag, so Cleanup is still needed before Prepare can reconnect.
        /// </summary>
        private void OnSessionDisconnected(object sender, SessionDisconnectedEventArgs args)
        {
            // Inform the connector thread of the new state
            throw new SessionDisconnectedException(args.ErrorString, args.ResultCode);
        }
    }
}
