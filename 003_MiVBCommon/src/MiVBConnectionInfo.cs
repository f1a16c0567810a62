namespace MiVBCommon
{
    /// <summary>
    /// Servers and logins handed in by the caller; each server field may list several addresses
    /// separated by commas. Used when SystemConfig holds none.
    /// </summary>
    public class MiVBConnectionInfo
    {
        public string MiVBServer { get; set; }
        public string MiVBUsername { get; set; }
        public string MiVBPassword { get; set; }

        public string MiCollabServer { get; set; }
        public string MiCollabUsername { get; set; }
        public string MiCollabPassword { get; set; }
    }
}
