/*
 * Holds an address, user name and password for one server.
 */
namespace MiVBCommon.DataObjects
{
    public class ServerCredentials
    {
        public string Address { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
