/*
 * Collects SMDR records and ACD events from every server listed in a local database, and stores
 * each one as a raw row plus a parsed row. InitializeStorage must run first. It creates the
 * database, the SystemConfig row, the client lists and two threads, which Start later runs. Each
 * Server row yields one SMDR client and one ACD client. ACD keep-alive messages supply each
 * server's clock offset, which is cached in memory and gates both SMDR connection and the storing
 * of other ACD events; until it arrives, those events wait in a per-server queue. One background
 * thread rescans the Server table every five minutes, and another reparses stored raw events whose
 * parsed schema is older than the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Data.Entity;

using MiVBCommon;
using MiVBCommon.DataObjects;
using AgentCommon;

namespace SMDRProcessor
{
    /// <summary>
    /// Its methods run from the caller's thread, from the two worker threads and from the handlers
    /// attached to each client's OnEvent and OnHeartbeat, and all of them share the dictionaries
    /// and client lists below.
    /// </summary>
    public class Processor
    {
        /// <summary>
        /// Every server gets the same SMDR port and the same ACD port; only the address differs
        /// between clients.
        /// </summary>
        const int defaultSMDRServerPort = 1752;
        const int defaultACDEventPort = 15373;
        /// <summary>
        /// Milliseconds between server-table scans in CheckServers, which is five minutes.
        /// </summary>
        const int serverCheckInterval = 300000;
        /// <summary>
        /// Number of raw event Ids converted inside one transaction during migration.
        /// </summary>
        const int migrationBatchSize = 1000;

        readonly ILog logger;
        readonly DatabaseHelper<SMDRDbContext> smdrDb;

        /// <summary>
        /// Created once by InitializeStorage, started by Start and set back to null by Stop.
        /// </summary>
        Thread serverCheckThread;
        CancellationTokenSource serverCheckTokenSource;

        Thread migrationThread;
        CancellationTokenSource migrationTokenSource;

        /// <summary>
        /// One client per server address in each list. Both lists stay null until
        /// InitializeStorage, so client methods called before it fail.
        /// </summary>
        List<SMDRClient> smdrClients;
        List<SMDRClient> acdClients;

        /// <summary>
        /// Holds only servers whose offset is known, so a key's presence alone means the offset
        /// exists. Entries come from Server rows on first lookup or from ACD keep-alives.
        /// </summary>
        readonly Dictionary<string, TimeSpan> serverOffsets;
        /// <summary>
        /// Raw ACD strings per server address, kept in arrival order while that server has no time
        /// offset, and replayed once a keep-alive supplies one.
        /// </summary>
        readonly Dictionary<string, Queue<string>> cachedAcdEvents;

        /// <summary>
        /// Builds the database helper from the connection string and hands it to the main
        /// constructor.
        /// </summary>
        public Processor(ILog logger, string connection) : this(logger, new DatabaseHelper<SMDRDbContext>(connection))
        { }

        public Processor(ILog logger, DatabaseHelper<SMDRDbContext> smdrDb)
        {
            this.logger = logger;
            this.smdrDb = smdrDb;

            this.serverOffsets = new Dictionary<string, TimeSpan>();
            this.cachedAcdEvents = new Dictionary<string, Queue<string>>();
        }

        public DatabaseHelper<SMDRDbContext> GetLocalDb()
        {
            return smdrDb;
        }

        /// <summary>
        /// Each call creates empty client lists and ensures a SystemConfig row exists, so it must
        /// precede InitializeClients, whose Initialize methods read that row without a null check.
        /// </summary>
        public void InitializeStorage(string storageDir)
        {
            this.smdrClients = new List<SMDRClient>();
            this.acdClients = new List<SMDRClient>();

            logger.InfoFormat("Creating database {0} at {1}", smdrDb.DatabaseName, storageDir);

            this.smdrDb.CreateDatabase(storageDir);

            logger.InfoFormat("Initializing database {0} at {1}", smdrDb.DatabaseName, storageDir);

            this.smdrDb.InitializeDatabase();

            // Update the system config to reflect the server name
            logger.InfoFormat("Updating System Config to {0}", Environment.MachineName);

            // Loads the single configuration row, or builds a new one when the database is fresh;
            // either way it is upserted with this machine's name.
            var sysConfig = smdrDb.GetRecord<SystemConfig>(SystemConfig.ConfigId);

            if (sysConfig == null)
            {
                sysConfig = new SystemConfig(Environment.MachineName);
            }

            sysConfig.ServerName = Environment.MachineName;
            smdrDb.UpsertRecord(sysConfig);

            // The thread is built here but not started. Its lambda reads the token source field
            // when it runs, which is after the field is set.
            if (serverCheckThread == null)
            {
                // Setup cancellation token
                logger.InfoFormat("Initializing Server Check Thread");

                serverCheckTokenSource = new CancellationTokenSource();

                serverCheckThread = new Thread(() => CheckServers(serverCheckTokenSource.Token));
                serverCheckThread.IsBackground = true;
            }

            if (migrationThread == null)
            {
                // Setup cancellation token
                logger.InfoFormat("Initializing Migration Thread");

                migrationTokenSource = new CancellationTokenSource();

                migrationThread = new Thread(() => MigrateData(migrationTokenSource.Token));
                migrationThread.IsBackground = true;
            }
        }

        /// <summary>
        /// Clients are created from the Server table before connecting, and the worker threads
        /// start only after the first connection attempt.
        /// </summary>
        public void Start()
        {
            InitializeClients();
            ConnectClients();

            // The null-conditional calls cover a Processor that was never initialized or was
            // already stopped.
            serverCheckThread?.Start();
            migrationThread?.Start();
        }

        public void Stop()
        {
            // Each thread gets up to 30 seconds to see its cancellation before being aborted. The
            // server check stops first, so it can't connect clients again once they are dropped.
            if (serverCheckThread != null)
            {
                serverCheckTokenSource.Cancel();
                serverCheckThread.Join(30000);

                if (serverCheckThread.IsAlive)
                {
                    serverCheckThread.Abort();
                }

                // Clearing the field lets a later InitializeStorage build a new thread, because a
                // Thread that has run cannot be started again.
                serverCheckThread = null;
            }

            DisconnectSMDR();
            DisconnectACD();

            if (migrationThread != null)
            {
                migrationTokenSource.Cancel();
                migrationThread.Join(30000);

                if (migrationThread.IsAlive)
                {
                    migrationThread.Abort();
                }

                migrationThread = null;
            }
        }

        public void InitializeClients()
        {
            logger.Info("Initializing Clients");

            Tuple<List<DataObjects.ServerAddress>, List<DataObjects.ServerAddress>> servers = GetServerAddresses();
            InitializeSMDRClients(servers.Item1.ToArray());
            InitializeACDClients(servers.Item2.ToArray());
        }

        public void ConnectClients()
        {
            logger.Info("Connecting to Clients");

            ConnectSMDR();
            ConnectACD();
        }

        /// <summary>
        /// Deletes every Server row whose address is not among the given addresses; ports are
        /// ignored. With no addresses, every row is deleted.
        /// </summary>
        public void ClearServerMetadata(params DataObjects.ServerAddress[] addresses)
        {
            using (var dbCtx = smdrDb.GetContext())
            {
                var serversToDelete = smdrDb.GetRecords<Server>(dbCtx).Where(s => addresses.FirstOrDefault(a => a.Address == s.ServerAddress) == null);

                if(serversToDelete.Any())
                {
                    dbCtx.Servers.RemoveRange(serversToDelete);
                    dbCtx.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Each Server row yields one entry in both lists, at the same index, with the same host
        /// and the fixed SMDR or ACD port; Item1 is SMDR and Item2 is ACD.
        /// </summary>
        public Tuple<List<DataObjects.ServerAddress>, List<DataObjects.ServerAddress>> GetServerAddresses()
        {
            var smdrServerAddresses = new List<DataObjects.ServerAddress>();
            var acdServerAddresses = new List<DataObjects.ServerAddress>();

            using (SMDRDbContext dbCtx = smdrDb.GetContext())
            {
                foreach (var server in smdrDb.GetRecords<Server>(dbCtx))
                {
                    smdrServerAddresses.Add(new DataObjects.ServerAddress(server.ServerAddress, defaultSMDRServerPort));
                    acdServerAddresses.Add(new DataObjects.ServerAddress(server.ServerAddress, defaultACDEventPort));
                }
            }

            return new Tuple<List<DataObjects.ServerAddress>, List<DataObjects.ServerAddress>>(smdrServerAddresses, acdServerAddresses);
        }

        /// <summary>
        /// When SMDR collection is turned off, nothing is created or upserted, and those addresses
        /// stay out of smdrClients.
        /// </summary>
        public void InitializeSMDRClients(params DataObjects.ServerAddress[] smdrServerAddresses)
        {
            if (smdrDb.GetRecord<SystemConfig>(SystemConfig.ConfigId).DisableSMDREvents)
            {
                logger.Warn("Skipping initialization of SMDR Clients.  Collection turned off.");

                return;
            }

            foreach (var smdrAddress in smdrServerAddresses)
            {
                // Add Server Addresses To Database if needed
                logger.InfoFormat("Initializing SMDR Client {0}:{1}", smdrAddress.Address, smdrAddress.Port.ToString());

                // Upserting makes sure any address passed in, including one from CheckServers, has
                // a Server row for heartbeats and time offsets.
                var server = smdrDb.GetRecord<Server>(smdrAddress.Address);

                if (server == null)
                {
                    server = new Server(smdrAddress.Address);
                }

                smdrDb.UpsertRecord(server);

                // Skips addresses that already have a client, so repeated calls never create two
                // clients for one server. The handlers capture the address, so every event is
                // stored against its own server.
                if (!smdrClients.Exists(c => c.ServerAddress == smdrAddress.Address))
                {
                    // Create SMDR Client and Setup Event Handlers
                    var smdrClient = new SMDRClient(logger, smdrAddress.Address, smdrAddress.Port);

                    smdrClients.Add(smdrClient);

                    smdrClient.OnEvent += (e) =>
                    {
                        StoreSMDREvent(smdrAddress.Address, e);
                    };

                    smdrClient.OnHeartbeat += () =>
                    {
                        SMDRHeartbeat(smdrAddress.Address);
                    };
                }
            }
        }

        public void InitializeACDClients(params DataObjects.ServerAddress[] acdServerAddresses)
        {
            // Mirrors the SMDR path but is governed by DisableACDEvents, so either kind can be
            // turned off alone.
            if (smdrDb.GetRecord<SystemConfig>(SystemConfig.ConfigId).DisableACDEvents)
            {
                logger.Warn("Skipping initialization of ACD Clients.  Collection turned off.");

                return;
            }

            foreach (var acdAddress in acdServerAddresses)
            {
                // Add Server Addresses To Database if needed
                logger.InfoFormat("Initializing ACD Client {0}:{1}", acdAddress.Address, acdAddress.Port.ToString());

                var server = smdrDb.GetRecord<Server>(acdAddress.Address);

                if (server == null)
                {
                    server = new Server(acdAddress.Address);
                }

                smdrDb.UpsertRecord(server);

                // Skips addresses that already have a client. The handlers capture the address, so
                // every ACD event and heartbeat is tied to its own server.
                if (!acdClients.Exists(c => c.ServerAddress == acdAddress.Address))
                {
                    // Create ACD Client and Setup Event Handlers
                    var acdClient = new SMDRClient(logger, acdAddress.Address, acdAddress.Port);

                    acdClients.Add(acdClient);

                    acdClient.OnEvent += (e) =>
                    {
                        StoreACDEvent(acdAddress.Address, e);
                    };

                    acdClient.OnHeartbeat += () =>
                    {
                        ACDHeartbeat(acdAddress.Address);
                    };
                }
            }
        }

        /// <summary>
        /// An SMDR client connects only once its server has a time offset, so SMDR rows always get
        /// a real offset. Without one, the client is only logged and skipped; the first keep-alive
        /// with a usable time calls this again.
        /// </summary>
        public void ConnectSMDR()
        {
            foreach (var smdrClient in smdrClients)
            {
                if (smdrClient != null && !smdrClient.IsConnected && HasServerTimeOffset(smdrClient.ServerAddress))
                {
                    logger.InfoFormat("Connecting to SMDR Client {0}:{1}", smdrClient.ServerAddress, smdrClient.ServerPort.ToString());
                    smdrClient.Connect();
                }
                else if (smdrClient != null && !smdrClient.IsConnected && !HasServerTimeOffset(smdrClient.ServerAddress))
                {
                    logger.InfoFormat("SMDR Server missing TimeOffset for {0}:{1}", smdrClient.ServerAddress, smdrClient.ServerPort.ToString());
                }
            }
        }

        /// <summary>
        /// ACD clients connect without an offset check, because their own keep-alive messages are
        /// what supply the offset.
        /// </summary>
        public void ConnectACD()
        {
            foreach (var acdClient in acdClients)
            {
                if (acdClient != null && !acdClient.IsConnected)
                {
                    logger.InfoFormat("Connecting to ACD Client {0}:{1}", acdClient.ServerAddress, acdClient.ServerPort.ToString());
                    acdClient.Connect();
                }
            }
        }

        /// <summary>
        /// Disconnected clients stay in the list, so a later ConnectSMDR can reconnect them.
        /// </summary>
        public void DisconnectSMDR()
        {
            foreach (var smdrClient in smdrClients)
            {
                if (smdrClient != null && smdrClient.IsConnected)
                {
                    logger.InfoFormat("Disconnecting from SMDR Client {0}:{1}", smdrClient.ServerAddress, smdrClient.ServerPort.ToString());
                    smdrClient.Disconnect();
                }
            }
        }

        public void DisconnectACD()
        {
            foreach (var acdClient in acdClients)
            {
                if (acdClient != null && acdClient.IsConnected)
                {
                    logger.InfoFormat("Disconnecting from ACD Client {0}:{1}", acdClient.ServerAddress, acdClient.ServerPort.ToString());
                    acdClient.Disconnect();
                }
            }
        }

        /// <summary>
        /// Runs one pass on the migration thread and then ends. Any exception outside a batch
        /// aborts the remaining sets and is logged here.
        /// </summary>
        public void MigrateData(CancellationToken token)
        {
            try
            {
                SystemConfig systemConfig;

                using (var dbCtx = smdrDb.GetContext())
                {
                    // The configuration is read in a short-lived context, and each set then opens
                    // its own contexts.
                    systemConfig = dbCtx.Set<SystemConfig>().Find(SystemConfig.ConfigId);
                }

                if (systemConfig != null)
                {
                    // Selects raw SMDR rows with no parsed event or with one of an older schema,
                    // and converts each of them.
                    if (systemConfig.CurrentSMDREventSchema < SMDREvent.CurrentSchemaVersion)
                    {
                        MigrateDataSet<RawSMDREvent, SMDREvent>(systemConfig.CurrentSMDREventSchema, SMDREvent.CurrentSchemaVersion, token,
                            r => r.SMDREvent == null || r.SMDREvent.SchemaVersion < SMDREvent.CurrentSchemaVersion,
                            (r) => true,
                            (r) => new SMDREvent(r),
                            (c, v) => c.CurrentSMDREventSchema = v);
                    }

                    if (systemConfig.CurrentACDEventSchema < ACDEvent.CurrentSchemaVersion)
                    {
                        // A null EventType marks raw ACD rows that are neither group nor path
                        // reports, as StoreACDEvent writes them, so this set only rebuilds plain
                        // ACD events.
                        MigrateDataSet<RawACDEvent, ACDEvent>(systemConfig.CurrentACDEventSchema, ACDEvent.CurrentSchemaVersion, token,
                            r => r.EventType == null && (r.ACDEvent == null || r.ACDEvent.SchemaVersion < ACDEvent.CurrentSchemaVersion),
                            r => ACDEventBase.IsACDEvent(r),
                            (r) => new ACDEvent(r),
                            (c, v) => c.CurrentACDEventSchema = v);
                    }

                    // Only raw rows tagged as path reports with a missing or outdated parsed row
                    // are reparsed, and only if the record still passes the ACD event check.
                    if (systemConfig.CurrentPathReportEventSchema < PathReportEvent.CurrentSchemaVersion)
                    {
                        MigrateDataSet<RawACDEvent, PathReportEvent>(systemConfig.CurrentPathReportEventSchema, PathReportEvent.CurrentSchemaVersion, token,
                            r => r.EventType == ACDEventType.PathReport && (r.PathReportEvent == null || r.PathReportEvent.SchemaVersion < PathReportEvent.CurrentSchemaVersion),
                            r => ACDEventBase.IsACDEvent(r),
                            (r) => new PathReportEvent(r),
                            (c, v) => c.CurrentPathReportEventSchema = v);
                    }

                    if (systemConfig.CurrentGroupReportEventSchema < GroupReportEvent.CurrentSchemaVersion)
                    {
                        MigrateDataSet<RawACDEvent, GroupReportEvent>(systemConfig.CurrentGroupReportEventSchema, GroupReportEvent.CurrentSchemaVersion, token,
                        r => r.EventType == ACDEventType.GroupReport && (r.GroupReportEvent == null || r.GroupReportEvent.SchemaVersion < GroupReportEvent.CurrentSchemaVersion),
                        r => ACDEventBase.IsACDEvent(r),
                        (r) => new GroupReportEvent(r),
                        (c, v) => c.CurrentGroupReportEventSchema = v);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Exception occurred while migrating data: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// The filter is an expression so it runs as a database query. Matching Ids are loaded
        /// once, then converted in batches, each in its own context and transaction. The schema
        /// version in SystemConfig is raised after the loop, unless cancellation returned early.
        /// </summary>
        public void MigrateDataSet<TRawEvent, TEvent>(long systemSchemaVersion, long schemaVersion, CancellationToken token,
            Expression<Func<TRawEvent, bool>> getRawEvents,
            Func<string, bool> shouldProcessEvent,
            Func<TRawEvent, TEvent> newEventFunc,
            Action<SystemConfig, long> updateSystemSchema)
            where TRawEvent : RawRecord
            where TEvent : EventBase<TRawEvent>
        {
            if (systemSchemaVersion < schemaVersion)
            {
                string eventType = typeof(TEvent).ToString();

                logger.InfoFormat("Migrating {0} Data: {1} -> {2}", eventType, systemSchemaVersion.ToString(), schemaVersion.ToString());

                int rangeStart = 0;

                var rawEventIds = new List<long>();

                using (SMDRDbContext dbCtx = smdrDb.GetContext())
                {
                    // Only the Ids are fetched, without change tracking, so the full list stays
                    // small even for large tables.
                    rawEventIds = dbCtx.Set<TRawEvent>().AsNoTracking().Where(getRawEvents).Select(e => e.Id).ToList();
                }

                while (rangeStart < rawEventIds.Count)
                {
                    if (token.IsCancellationRequested)
                    {
                        logger.InfoFormat("{0} migration cancelled", eventType);
                        return;
                    }

                    // Example with 2500 Ids: the batches cover indexes 0–999, 1000–1999 and
                    // 2000–2499. In the last one rangeEnd is clamped from 2999 to 2499, so
                    // GetRange takes 500 Ids.
                    int rangeEnd = rangeStart + migrationBatchSize - 1;

                    if (rangeEnd > rawEventIds.Count - 1)
                    {
                        rangeEnd = rawEventIds.Count - 1;
                    }

                    var rangeIds = rawEventIds.GetRange(rangeStart, (rangeEnd - rangeStart) + 1);

                    // The log shows the first and last raw Ids of the batch, not list indexes.
                    logger.InfoFormat("Migrating {0} Data for range {1} - {2}", eventType, rawEventIds[rangeStart].ToString(), rawEventIds[rangeEnd].ToString());

                    using (var dbCtx = smdrDb.GetContext())
                    {
                        // The removal and the inserts commit together. Old parsed rows are found
                        // by the raw Ids, so a parsed event is matched through its raw record's
                        // Id.
                        using (var dbTran = dbCtx.Database.BeginTransaction())
                        {
                            try
                            {
                                // Remove existing Ranges
                                dbCtx.Set<TEvent>().RemoveRange(dbCtx.Set<TEvent>().Where(e => rangeIds.Contains(e.Id)));

                                // Get Raw Events and convert them
                                foreach (var rawEvent in dbCtx.Set<TRawEvent>().Where(e => rangeIds.Contains(e.Id)))
                                {
                                    try
                                    {
                                        // A record that fails the check is skipped, and its old
                                        // parsed row stays removed. Errors from one record are
                                        // logged here so the rest of the batch continues.
                                        if (shouldProcessEvent(rawEvent.Record))
                                        {
                                            // Create Event and Insert into Database
                                            var newEvent = newEventFunc(rawEvent);

                                            dbCtx.Set<TEvent>().Add(newEvent);
                                        }
                                    }
                                    catch (Exception eRaw)
                                    {
                                        logger.ErrorFormat("Unable to migrate {0} Record: {1}\r\n{2}", eventType, rawEvent.Record, eRaw.ToString());
                                    }
                                }

                                // Removals and inserts are written in one SaveChanges and become
                                // permanent only at Commit.
                                dbCtx.SaveChanges();

                                dbTran.Commit();

                                // Continue on
                                rangeStart = rangeEnd + 1;
                            }
                            catch (Exception eRange)
                            {
                                logger.ErrorFormat("Exception while migrating {0} for range {1} - {2}: {3}", eventType, rawEventIds[rangeStart].ToString(), rawEventIds[rangeEnd].ToString(), eRange.ToString());

                                // The batch keeps its earlier rows, and the next batch follows.
                                rangeStart = rangeEnd + 1;
                            }
                        }
                    }
                }

                // Update the Schema Version
                using (var dbCtx = smdrDb.GetContext())
                {
                    // The row is loaded through the same context, so SaveChanges on it persists
                    // the change the delegate makes.
                    updateSystemSchema(smdrDb.GetRecord<SystemConfig>(dbCtx, SystemConfig.ConfigId), schemaVersion);
                    dbCtx.SaveChanges();
                }

                logger.InfoFormat("{0} Migration Complete", eventType);
            }
        }

        /// <summary>
        /// Checks the in-memory cache first, then the Server row. It returns a zero TimeSpan for an
        /// empty address, an unknown server or a missing offset, and caches only offsets it found.
        /// </summary>
        public TimeSpan GetServerTimeOffset(string serverAddress)
        {
            if (String.IsNullOrEmpty(serverAddress))
            {
                return new TimeSpan();
            }

            TimeSpan serverTimeOffset;

            if (serverOffsets.TryGetValue(serverAddress, out serverTimeOffset))
            {
                return serverTimeOffset;
            }

            var server = smdrDb.GetRecord<Server>(serverAddress);

            if (server != null)
            {
                if (server.TimeOffset.HasValue)
                {
                    serverOffsets.Add(serverAddress, server.TimeOffset.Value);

                    return server.TimeOffset.Value;
                }
            }

            return new TimeSpan();
        }

        /// <summary>
        /// An empty address counts as having an offset, so callers never wait on it. A stored
        /// offset found here is added to the cache, so later calls skip the database.
        /// </summary>
        public bool HasServerTimeOffset(string serverAddress)
        {
            if (String.IsNullOrEmpty(serverAddress))
            {
                return true;
            }

            if (serverOffsets.ContainsKey(serverAddress))
            {
                return true;
            }

            var server = smdrDb.GetRecord<Server>(serverAddress);

            if (server != null)
            {
                if (server.TimeOffset.HasValue)
                {
                    serverOffsets.Add(serverAddress, server.TimeOffset.Value);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Overwrites any cached value, so an offset from a newer keep-alive replaces the older one
        /// at once.
        /// </summary>
        public void SetServerTimeOffsetCache(string serverAddress, TimeSpan serverOffset)
        {
            if (serverOffsets.ContainsKey(serverAddress))
            {
                serverOffsets[serverAddress] = serverOffset;
            }
            else
            {
                serverOffsets.Add(serverAddress, serverOffset);
            }
        }

        #region Heartbeat

        /// <summary>
        /// Stamps SystemConfig with the current UTC time. A missing row is ignored, and failures
        /// are only logged.
        /// </summary>
        public void Heartbeat()
        {
            try
            {
                var sysConfig = smdrDb.GetRecord<SystemConfig>(SystemConfig.ConfigId);

                if (sysConfig != null)
                {
                    sysConfig.LastHeartbeat = DateTime.UtcNow;

                    smdrDb.UpsertRecord(sysConfig);
                }
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Error updating system heartbeat: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Called from an SMDR client's heartbeat. Addresses with no Server row are ignored.
        /// </summary>
        public void SMDRHeartbeat(string serverAddress)
        {
            var server = smdrDb.GetRecord<Server>(serverAddress);

            if (server != null)
            {
                server.LastSMDRHeartbeat = DateTime.UtcNow;

                smdrDb.UpsertRecord(server);
            }
        }

        /// <summary>
        /// Called from an ACD client's heartbeat handler; it records the time in UTC and ignores
        /// unknown addresses, like the SMDR version.
        /// </summary>
        public void ACDHeartbeat(string serverAddress)
        {
            var server = smdrDb.GetRecord<Server>(serverAddress);

            if (server != null)
            {
                server.LastACDHeartbeat = DateTime.UtcNow;

                smdrDb.UpsertRecord(server);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Parsing and validation happen before anything is written. A failure stores the string as
        /// a bad record and stops; otherwise the raw row and the parsed row are inserted.
        /// </summary>
        public void StoreSMDREvent(string serverAddress, string eventStr)
        {
            using (SMDRDbContext dbCtx = smdrDb.GetContext())
            {
                logger.DebugFormat("Handling SMDR Event: {0}", eventStr);

                RawSMDREvent rawEvent;
                SMDREvent smdrEvent;

                try
                {
                    rawEvent = new RawSMDREvent(serverAddress, eventStr, GetServerTimeOffset(serverAddress));
                    smdrEvent = new SMDREvent(rawEvent);

                    // Validate the SMDR Record
                    smdrEvent.ValidateSMDREvent(eventStr);
                }
                catch (Exception ex)
                {
                    // Store Bad Record
                    logger.ErrorFormat("Unable to parse SMDR Event: {0}\r\n{1}", eventStr, ex.ToString());

                    // The bad record keeps the original string, the exception text and local time,
                    // so it can be examined later.
                    smdrDb.InsertRecord(dbCtx, new BadSMDREvent(serverAddress, eventStr, ex.ToString(), DateTime.Now, GetServerTimeOffset(serverAddress)));
                    dbCtx.SaveChanges();
                    return;
                }

                try
                {
                    // Save Both Raw and Parsed
                    smdrDb.InsertRecord(dbCtx, rawEvent);
                    // The raw row is saved in its own SaveChanges. If the parsed insert then
                    // fails, the raw row remains with no parsed event, and the SMDR migration
                    // filter picks it up later.
                    dbCtx.SaveChanges();

                    smdrDb.InsertRecord(dbCtx, smdrEvent);
                    dbCtx.SaveChanges();
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Unable to store SMDR Event: {0}\r\n{1}", eventStr, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Keep-alives update the server's offset and heartbeat and are never stored. Other events
        /// are queued while the server has no offset. Once it has one, they are stored as raw and,
        /// when recognised, as parsed rows.
        /// </summary>
        public void StoreACDEvent(string serverAddress, string eventStr)
        {
            using (SMDRDbContext dbCtx = smdrDb.GetContext())
            {
                bool isACDEvent = ACDEventBase.IsACDEvent(eventStr);
                ACDEventType eventType = ACDEventBase.GetEventType(eventStr);

                // Only group and path reports carry a type on the raw row; every other kind is
                // stored with null, which the ACD migration filter relies on.
                ACDEventType? eventValidType = null;

                switch (eventType)
                {
                    case ACDEventType.GroupReport:
                        eventValidType = eventType;
                        break;

                    case ACDEventType.PathReport:
                        eventValidType = eventType;
                        break;
                }

                // Keep-alives run even without an offset, since they are what provides it.
                if (isACDEvent && eventType == ACDEventType.KeepAlive)
                {
                    // Process Heartbeat
                    var server = smdrDb.GetRecord<Server>(serverAddress);

                    if (server != null)
                    {
                        // True when the server had no offset before this heartbeat, so the branch
                        // below runs only on the first offset ever obtained, connecting SMDR and
                        // draining the cache once.
                        bool hadNoTimeOffset = !server.TimeOffset.HasValue;

                        // Update Time Offset For the Server
                        long? timeOffsetMins = MiVBUtil.GetTimeOffset(ACDEvent.GetHeartBeatDateTime(eventStr));

                        // When no offset can be derived from the keep-alive time, the stored
                        // offset and the cache are left as they were, and only the heartbeat time
                        // is updated.
                        if (timeOffsetMins.HasValue)
                        {
                            server.TimeOffsetMins = timeOffsetMins;
                            SetServerTimeOffsetCache(serverAddress, server.TimeOffset.Value);
                        }

                        server.LastACDHeartbeat = DateTime.UtcNow;

                        smdrDb.UpsertRecord(server);

                        // Check for Initial Offset Update
                        if (hadNoTimeOffset && timeOffsetMins.HasValue)
                        {
                            logger.InfoFormat("Obtained initial time offset for {0}:{1} starting SMDR client", server.ServerAddress, server.TimeOffset.ToString());

                            // smdrClients is null before InitializeStorage, so the SMDR connection
                            // step is skipped then, while queued events are still replayed.
                            if (smdrClients != null)
                            {
                                ConnectSMDR();
                            }

                            // Process any cached ACD Events
                            ProcessCachedACDEvents(serverAddress);
                        }
                    }

                    return;
                }
                else if(!HasServerTimeOffset(serverAddress))
                {
                    // The string is queued in memory only, so queued events are lost if the
                    // process stops before a keep-alive with a usable time arrives.
                    CacheACDEvent(serverAddress, eventStr);
                    logger.DebugFormat("Caching ACD Event: {0} Time Offset not yet available.", eventStr);
                    return;
                }
                else
                {
                    logger.DebugFormat("Handling ACD Event: {0}", eventStr);

                    // The raw row is written outside the try block. An insert failure here goes
                    // back to the client's event handler, while parse failures below are only
                    // logged.
                    var rawEvent = new RawACDEvent(serverAddress, eventValidType, eventStr, GetServerTimeOffset(serverAddress));

                    smdrDb.InsertRecord(dbCtx, rawEvent);
                    dbCtx.SaveChanges();

                    try
                    {
                        // Strings that fail the ACD check are kept only as raw rows.
                        if (isACDEvent)
                        {
                            switch (eventType)
                            {
                                case ACDEventType.GroupReport:
                                    smdrDb.InsertRecord(dbCtx, new GroupReportEvent(rawEvent));
                                    break;
                                case ACDEventType.PathReport:
                                    smdrDb.InsertRecord(dbCtx, new PathReportEvent(rawEvent));
                                    break;
                                default:
                                    smdrDb.InsertRecord(dbCtx, new ACDEvent(rawEvent));
                                    break;
                            }

                            dbCtx.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorFormat("Unable to parse ACD Event: {0}\r\n{1}", eventStr, ex.ToString());
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Creates the server's queue on its first cached event; afterwards events are appended to
        /// it.
        /// </summary>
        public void CacheACDEvent(string serverAddress, string eventStr)
        {
            if (!cachedAcdEvents.ContainsKey(serverAddress))
            {
                cachedAcdEvents.Add(serverAddress, new Queue<string>());
            }

            cachedAcdEvents[serverAddress].Enqueue(eventStr);
        }

        /// <summary>
        /// Does nothing until the server has an offset. The queue is drained but not removed from
        /// the dictionary.
        /// </summary>
        public void ProcessCachedACDEvents(string serverAddress)
        {
            if (cachedAcdEvents.ContainsKey(serverAddress) && HasServerTimeOffset(serverAddress))
            {
                var serverEvents = cachedAcdEvents[serverAddress];

                while (serverEvents.Count != 0)
                {
                    // Each replayed event goes back through StoreACDEvent. Because the offset now
                    // exists, it reaches the storing branch instead of being queued again.
                    StoreACDEvent(serverAddress, serverEvents.Dequeue());
                }
            }
        }
        #endregion

        #region Thread Functions

        /// <summary>
        /// Each cycle compares the Server table with both client lists, adds clients for new
        /// addresses, disconnects and drops clients for addresses no longer listed, and retries
        /// connections.
        /// </summary>
        public void CheckServers(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Example: the table holds A and B and the clients are A and C. New servers
                    // are B, old servers are C, and A is left alone. Both lists are compared with
                    // the SMDR addresses, because the SMDR and ACD entries share hosts.
                    var servers = GetServerAddresses().Item1.Select(s => s.Address).ToList();
                    var newSMDRServers = servers.Except(smdrClients.Select(c => c.ServerAddress)).ToList();
                    var oldSMDRServers = smdrClients.Select(c => c.ServerAddress).Except(servers).ToList();
                    var newACDServers = servers.Except(acdClients.Select(c => c.ServerAddress)).ToList();
                    var oldACDServers = acdClients.Select(c => c.ServerAddress).Except(servers).ToList();

                    // New Servers
                    if (newSMDRServers.Any())
                    {
                        logger.InfoFormat("Connecting to new SMDR Clients");
                        InitializeSMDRClients(newSMDRServers.Select(s => new DataObjects.ServerAddress(s, defaultSMDRServerPort)).ToArray());
                    }

                    if (newACDServers.Any())
                    {
                        logger.InfoFormat("Connecting to new ACD Clients");
                        InitializeACDClients(newACDServers.Select(s => new DataObjects.ServerAddress(s, defaultACDEventPort)).ToArray());
                    }

                    // Old Servers
                    if (oldSMDRServers.Any())
                    {
                        logger.InfoFormat("Disconnecting from old SMDR Clients");
                    }

                    // The client is removed from the list after disconnecting, so later
                    // ConnectSMDR calls never touch it.
                    foreach (var oldServer in oldSMDRServers)
                    {
                        var client = smdrClients.FirstOrDefault(c => (c.ServerAddress == oldServer));

                        if (client != null)
                        {
                            client.Disconnect();
                        }

                        smdrClients.Remove(client);
                    }

                    if (oldACDServers.Any())
                    {
                        logger.InfoFormat("Disconnecting from old ACD Clients");
                    }

                    foreach (var oldServer in oldACDServers)
                    {
                        var client = acdClients.FirstOrDefault(c => (c.ServerAddress == oldServer));

                        if (client != null)
                        {
                            client.Disconnect();
                        }

                        acdClients.Remove(client);
                    }

                    // Connect Clients
                    ConnectSMDR();
                    ConnectACD();

                    // The 300000 ms wait is split into 1000 ms sleeps so cancellation is noticed
                    // within about a second, 300 checks per cycle.
                    for (int i = 0; i < serverCheckInterval; i += 1000)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        Thread.Sleep(1000);
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (ThreadAbortException)
                {
                    // Stop aborts this thread when it doesn't end within 30 seconds, and the
                    // runtime raises the abort here.
                    break;
                }
                catch (Exception e)
                {
                    // Other errors are logged and the loop continues. Because the wait sits inside
                    // the try, a failed cycle starts the next scan at once.
                    logger.ErrorFormat("Exception thrown while checking server updates: {0}", e.ToString());
                }
            }
        }

        #endregion
    }
}
