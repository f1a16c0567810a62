namespace SMDRProcessor.DataObjects
{
    /// <summary>
    /// A phone-system server and the port one of its record streams is read from.
    /// </summary>
    public class ServerAddress
    {
        public string Address { get; set; }
        public int Port { get; set; }

        public ServerAddress(string address, int port)
        {
            Address = address;
            Port = port;
        }
    }
}
