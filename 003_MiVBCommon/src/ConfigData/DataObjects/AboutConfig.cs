/*
 * Holds a system's software and platform description: active and inactive software versions,
 * release level, platform type and platform details.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.ConfigData.DataObjects
{
    public class AboutConfig : ConfigDataObject<AboutConfig>
    {
        public string SoftwareVersion { get; set; }
        public string InactiveSoftwareVersion { get; set; }
        public string ReleaseLevel { get; set; }
        public string PlatformType { get; set; }
        public string PlatformDetails { get; set; }

        public override string[] StoragePath => new[] {"MiVBAbout"};

        /// <summary>
        /// Two records are equal only if the base identity matches and all five strings match
        /// exactly, with a null string equal only to another null.
        /// </summary>
        public override bool Equals(AboutConfig other)
        {
            return base.Equals(other)
                   && SoftwareVersion == other.SoftwareVersion
                   && InactiveSoftwareVersion == other.InactiveSoftwareVersion
                   && ReleaseLevel == other.ReleaseLevel
                   && PlatformType == other.PlatformType
                   && PlatformDetails == other.PlatformDetails;
        }
    }
}
