/*
 * Bare holder for five software and platform strings, with no identity, storage path or equality
 * logic.
 */
namespace MiVBCommon.ConfigData.DataObjects
{
    public class AboutModel
    {
        public string SoftwareVersion { get; set; }
        public string SoftwareVersionInactive { get; set; }
        public string ReleaseLevel { get; set; }
        public string platformType { get; set; }
        public string PlatformDetails { get; set; }

    }
}
