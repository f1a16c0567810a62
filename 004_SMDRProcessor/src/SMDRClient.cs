using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using AgentCommon;

namespace SMDRProcessor
{
    /// <summary>
    /// Reads one record stream from a phone-system server over TCP on its own thread. SMDR records
    /// arrive as lines (each handed on without its LF, the CR kept); ACD events arrive as STX...ETX
    /// frames (each handed on whole, markers included).
    /// </summary>
    public class SMDRClient
    {
        const char STX = '\u0002';
        const char ETX = '\u0003';
        const int connectTimeout = 10000;

        readonly ILog logger;
        TcpClient client;
        Thread receiveThread;
        volatile bool connected;

        public string ServerAddress { get; }
        public int ServerPort { get; }

        /// <summary>
        /// True from Connect until the connection fails, drops or is closed; the server check
        /// connects again once it is false.
        /// </summary>
        public bool IsConnected => connected;

        /// <summary>One whole record, raised on the receive thread.</summary>
        public event Action<string> OnEvent;

        /// <summary>Raised whenever the server is heard from.</summary>
        public event Action OnHeartbeat;

        public SMDRClient(ILog logger, string address, int port)
        {
            this.logger = logger;
            ServerAddress = address;
            ServerPort = port;
        }

        /// <summary>
        /// Starts connecting and reading in the background; never throws or waits for the server.
        /// </summary>
        public void Connect()
        {
            if (connected)
            {
                return;
            }

            connected = true;
            var tcp = new TcpClient();
            client = tcp;
            receiveThread = new Thread(() => Receive(tcp)) { IsBackground = true, Name = "SMDRClient " + ServerAddress + ":" + ServerPort };
            receiveThread.Start();
        }

        public void Disconnect()
        {
            connected = false;
            client?.Close();

            if (receiveThread != null && receiveThread != Thread.CurrentThread)
            {
                receiveThread.Join(5000);
            }
        }

        void Receive(TcpClient tcp)
        {
            try
            {
                if (!tcp.ConnectAsync(ServerAddress, ServerPort).Wait(connectTimeout))
                {
                    throw new TimeoutException("No answer within " + connectTimeout + " ms");
                }

                logger.InfoFormat("Connected to {0}:{1}", ServerAddress, ServerPort.ToString());

                var stream = tcp.GetStream();
                var buffer = new byte[4096];
                var record = new StringBuilder();
                var inFrame = false;
                int read;

                while (connected && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Raise(() => OnHeartbeat?.Invoke());

                    foreach (var c in Encoding.ASCII.GetString(buffer, 0, read))
                    {
                        if (c == STX)
                        {
                            // A frame starts afresh; stray text before it is no record.
                            record.Clear();
                            inFrame = true;
                        }

                        if (inFrame || c != '\n')
                        {
                            record.Append(c);
                        }

                        if ((inFrame && c == ETX) || (!inFrame && c == '\n'))
                        {
                            var text = record.ToString();
                            record.Clear();
                            inFrame = false;

                            if (text.Trim().Length > 0)
                            {
                                Raise(() => OnEvent?.Invoke(text));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (connected)
                {
                    logger.WarnFormat("Connection to {0}:{1} failed: {2}", ServerAddress, ServerPort.ToString(), e.GetBaseException().Message);
                }
            }
            finally
            {
                connected = false;
                tcp.Close();
                logger.InfoFormat("Disconnected from {0}:{1}", ServerAddress, ServerPort.ToString());
            }
        }

        /// <summary>
        /// A handler's failure is logged and the stream goes on with the next record.
        /// </summary>
        void Raise(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Error handling data from {0}:{1}: {2}", ServerAddress, ServerPort.ToString(), e.ToString());
            }
        }
    }
}
