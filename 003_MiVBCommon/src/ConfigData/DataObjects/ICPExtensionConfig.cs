/*
 * Records an ICP id with its module, channel and extension, all as strings, stored under
 * MiCollabICPExtensions and compared field by field after the base check; no view attributes are
 * attached.
 */
namespace MiVBCommon.ConfigData.DataObjects
{
    public class ICPExtensionConfig : ConfigDataObject<ICPExtensionConfig>
    {
        public string ICPId { get; set; }
        public string Module { get; set; }
        public string Channel { get; set; }
        public string Extension { get; set; }

        public override string[] StoragePath => new[] { "MiCollabICPExtensions" };

        public override bool Equals(ICPExtensionConfig other)
        {
            return base.Equals(other) &&
                ICPId == other.ICPId &&
                Module == other.Module &&
                Channel == other.Channel &&
                Extension == other.Extension;
        }
    }
}
