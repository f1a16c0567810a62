// Stand-in for the phone system's SMDR and ACD ports, which can't be had here: a TCP server on
// 127.0.0.1 that listens on 1752 (SMDR) and 15373 (ACD) and sends the records of two files.
//   PhoneSystemPorts <smdr file> <acd file>
// SMDR lines go out with CR LF. Each ACD line is one event without its markers and goes out as an
// STX...ETX frame; a line "keepalive" sends a keep-alive frame at that point. A keep-alive with the
// current local time also goes out every few seconds. Lines appended to a file later are sent too;
// each line is sent once, to whichever client is connected at the time.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PhoneSystemPorts
{
    public static class Program
    {
        const int keepAliveSeconds = 5;

        public static void Main(string[] args)
        {
            var smdr = new Thread(() => Serve(1752, args[0], line => line + "\r\n", false));
            var acd = new Thread(() => Serve(15373, args[1], Frame, true));
            smdr.Start();
            acd.Start();
            Console.WriteLine("Sending {0} on 127.0.0.1:1752 and {1} on 127.0.0.1:15373", args[0], args[1]);
            smdr.Join();
        }

        static string Frame(string line)
        {
            return "\u0002" + (line == "keepalive" ? KeepAlive() : line) + "\u0003";
        }

        static string KeepAlive()
        {
            return "74R" + DateTime.Now.ToString("HHmmssyyyyMMdd");
        }

        /// <summary>
        /// Serves one client at a time; the count of lines sent lives across connections.
        /// </summary>
        static void Serve(int port, string file, Func<string, string> format, bool keepAlives)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var sent = 0;
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    Console.WriteLine("Client on port {0}", port);
                    var stream = client.GetStream();
                    var lastKeepAlive = DateTime.Now;
                    try
                    {
                        while (true)
                        {
                            var lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
                            for (; sent < lines.Length; sent++)
                            {
                                Send(stream, format(lines[sent]));
                            }
                            if (keepAlives && (DateTime.Now - lastKeepAlive).TotalSeconds >= keepAliveSeconds)
                            {
                                Send(stream, Frame("keepalive"));
                                lastKeepAlive = DateTime.Now;
                            }
                            if (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0)
                            {
                                break;
                            }
                            Thread.Sleep(500);
                        }
                    }
                    catch (IOException)
                    {
                    }
                    Console.WriteLine("Client on port {0} left", port);
                }
            }
        }

        static void Send(NetworkStream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
