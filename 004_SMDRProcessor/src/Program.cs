using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using MiVBCommon;

namespace SMDRProcessor
{
    /// <summary>
    /// Starts the collector. Settings come from the exe's appSettings, and a Name=value argument
    /// overrides one: SMDRConnection (connection string), StorageDir (database folder), Servers
    /// (comma-separated server addresses). Runs until Ctrl+C or until it is killed.
    /// </summary>
    public static class Program
    {
        const int heartbeatInterval = 60000;

        public static void Main(string[] args)
        {
            var settings = ConfigurationManager.AppSettings.AllKeys.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k]);
            foreach (var arg in args.Where(a => a.Contains("=")))
            {
                settings[arg.Substring(0, arg.IndexOf('='))] = arg.Substring(arg.IndexOf('=') + 1);
            }

            var logger = new TraceSourceLogger(new TraceSource("SMDRProcessor"));
            var processor = new Processor(logger, settings["SMDRConnection"]);
            processor.InitializeStorage(settings["StorageDir"]);

            if (settings.TryGetValue("Servers", out var servers))
            {
                MiVBUtil.UpdateMiVBServerRecords(servers.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList(), processor.GetLocalDb()).Wait();
            }

            processor.Start();

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            using (new Timer(_ => processor.Heartbeat(), null, 0, heartbeatInterval))
            {
                stop.Wait();
            }

            logger.Info("Stopping");
            processor.Stop();
        }
    }
}
