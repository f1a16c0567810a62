/*
 * Runs Python scripts from stubs as child processes for tests. Start returns once the script's TCP
 * port accepts a connection, and Stop kills the process and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>The Python stand-ins of stubs/, started for a test and stopped after it.</summary>
    static class StandIns
    {
        /// <summary>
        /// Climbs four levels from the app's base directory to reach stubs.
        /// </summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));

        /// <summary>Starts stubs/script with the arguments and waits until the port answers.</summary>
        public static Process Start(string script, string arguments, int port)
        {
            var process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Folder, script)}\" {arguments}") { UseShellExecute = false });
            // 50 tries 100 ms apart allow about five seconds.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    // The connection only proves that the port listens, and it is closed at once.
                    using (new TcpClient("127.0.0.1", port))
                        return process;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException(script + " did not start");
        }

        public static void Stop(Process process)
        {
            // Null is allowed so Dispose works when no server was started.
            if (process == null)
                return;
            process.Kill();
            process.WaitForExit();
        }
    }
}
