// Example for the phone-system library: builds the call store from the collector's SMDR database
// and from telephony-API events, then prints the calls it reads back. On its first run against a
// telephony-API database it stores one call's events there (built from SDK event objects) and sets
// the SMDR cutoff to the start of the current hour, from which on those events are used.
// Given a configuration gateway, the phone system's address and a login, it first takes a snapshot
// of the configuration, writes the servers it names into the Servers table, and builds the calls
// with that configuration.
//   CallStore.exe <SMDR connection> <transform connection> <telephony-API connection>
//                 [<gateway URL> <phone system address> <user> <password> [<collaboration user> <password>]]
// With a collaboration login, the collaboration servers among the configured network elements are
// added as sources, and the call flow of mailbox 6000 is printed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using AgentCommon;
using AgentPluginCommon;
using AgentPluginCommon.Utilities;
using MiVBCommon;
using MiVBCommon.ConfigData;
using MiVBCommon.DataObjects;
using Sdk = MiTaiSdk.DataObjects;

namespace CallStore
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Warnings and errors only: the store's stages log every query at the lower levels.
            var trace = new TraceSource("CallStore", SourceLevels.Warning);
            trace.Listeners.Add(new ConsoleTraceListener());
            ILog logger = new TraceLogger(trace);
            var smdrDb = new DatabaseHelper<SMDRDbContext>(args[0]);
            var transformDb = new DatabaseHelper<TransformDbContext>(args[1]);
            var mitaiDb = new DatabaseHelper<MiTaiDbContext>(args[2]);

            if (!mitaiDb.GetRecords<MiVBCommon.DataObjects.MiTAI.CallEvent>().Any())
            {
                var cutoff = DateTime.UtcNow.RoundToHourFloor();
                var systemConfig = smdrDb.GetRecord<SystemConfig>(SystemConfig.ConfigId);
                systemConfig.SMDRCutoffDate = cutoff;
                smdrDb.UpsertRecord(systemConfig);
                StoreTelephonyCall(mitaiDb, cutoff.AddMinutes(1));
            }

            var sources = new IConfigData[0];
            if (args.Length > 6)
            {
                var connection = new MiVBConnectionInfo { MiVBServer = args[4], MiVBUsername = args[5], MiVBPassword = args[6] };
                sources = MiVBUtil.GetConfigData(args[3], smdrDb, MiVBUtil.GetMiVBServers(connection, smdrDb), new List<ServerCredentials>(), logger);
                MiVBUtil.UpdateMiVBServers(smdrDb, (IMiVBConfigConnector)sources[0]).Wait();
                if (args.Length > 8)
                {
                    var collaboration = MiVBUtil.GetMiCollabServers(new HttpClient(), (IMiVBConfigConnector)sources[0]).Result;
                    Console.WriteLine("Collaboration servers: {0}", string.Join(", ", collaboration));
                    sources = sources.Concat(MiVBUtil.GetMiCollabConnectors(collaboration.Select(a => new ServerCredentials { Address = a, Username = args[7], Password = args[8] }).ToList(), logger)).ToArray();
                    PrintCallFlow(sources.OfType<MiCollabConnector>().First().GetCallFlow("6000", CallflowType.Mailbox).Result);
                }
                Console.WriteLine("Servers: {0}", string.Join(", ", smdrDb.GetRecords<Server>().Select(s => s.ServerAddress)));
            }

            var config = new SnapshotConfigProvider(sources, new DbStorageRepository(smdrDb), logger);
            if (sources.Any())
            {
                config.LoadConfig();
                Console.WriteLine("Configuration snapshot of {0:u}", config.GetLastUpdate());
            }
            var processor = new DataProcessor(config, smdrDb, mitaiDb, transformDb, logger);

            var start = processor.GetEarliestSmdrData(UtcDateTime.Now);
            var end = new UtcDateTime(DateTime.UtcNow.AddHours(1));
            Console.WriteLine("SMDR data from {0:u}, telephony-API data from {1:u}", start.Value, processor.GetSMDRCutoffDate()?.Value);

            processor.UpdateTransform(start, end, true, false, CancellationToken.None);

            processor.LoadTransform(start, end, call =>
            {
                Console.WriteLine("Call {0}  {1:u} - {2:u}", call.CallId, call.StartTime, call.EndTime);
                foreach (var participant in call.Participants)
                {
                    Console.WriteLine("  {0} {1} {2}", participant.Type, participant.Id, participant.Name);
                    foreach (var session in participant.Sessions.OrderBy(s => s.StartTime))
                    {
                        Console.WriteLine("    session {0:u} - {1:u} {2} {3} caller {4}: {5}", session.StartTime, session.EndTime, session.Direction, session.CallType, session.CallerId,
                            string.Join(", ", session.Segments.OrderBy(s => s.SegmentIndex).Select(s => s.SegmentType + " " + s.SegmentStartTime.ToString("HH:mm:ss") + "-" + s.SegmentEndTime.ToString("HH:mm:ss"))));
                    }
                }
            });
        }

        static void PrintCallFlow(Callflow flow)
        {
            Console.WriteLine("Call flow of mailbox {0}, starting at node {1}", flow.Id, flow.FirstNode);
            foreach (var node in flow.Nodes.Values)
            {
                Console.WriteLine("  {0} {1} \"{2}\" {3} -> {4}", node.Id, node.Type, node.Name,
                    string.Join(", ", node.Properties.Select(p => p.Key + "=" + p.Value)), string.Join(", ", node.ExitPoints.Select(e => e.Key + ":" + e.Value)));
            }
        }

        /// <summary>
        /// An outside caller on a public trunk rings extension 2001, which answers and later hangs
        /// up, as the telephony API reports it for the monitored extension.
        /// </summary>
        static void StoreTelephonyCall(DatabaseHelper<MiTaiDbContext> mitaiDb, DateTime start)
        {
            var steps = new[] { (Sdk.Cause.CAUSE_EXTERNAL_ALERTING, 0), (Sdk.Cause.CAUSE_ANSWERED, 12), (Sdk.Cause.CAUSE_DISCONNECTED, 140) };
            foreach (var (cause, seconds) in steps)
            {
                var ev = new Sdk.CallEvent
                {
                    Time = start.AddSeconds(seconds),
                    PbxTime = new DateTimeOffset(start.AddSeconds(seconds)),
                    CallId = 7,
                    Cause = cause,
                    CurrentGlobalCallId = "G-" + start.ToString("yyyyMMddHHmm"),
                    Devices = new Sdk.Device[]
                    {
                        new Sdk.ExternalDevice { Number = new Sdk.Number { Value = "6135550123", NumberType = Sdk.NumberType.NT_PUBLIC_TRUNK }, CallId = 7 },
                        new Sdk.InternalDevice { Number = new Sdk.Number { Value = "2001", NumberType = Sdk.NumberType.NT_LOCAL_USER }, Name = new Sdk.Name { Value = "Reception" }, CallId = 7 }
                    }
                };
                mitaiDb.InsertRecord(new MiVBCommon.DataObjects.MiTAI.CallEvent("2001", ev));
            }
        }
    }
}
