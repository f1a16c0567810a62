/*
 * Maps a class-of-service record of the SX2K_COS view, keyed by its number, to a single Name taken
 * from the view's Comment field, and compares by the base fields plus Name.
 */
using System.Xml.Serialization;

namespace MiVBCommon.ConfigData.DataObjects
{
    [ViewId("SX2K_COS", IdProperty = "Class Of Service Number")]
    public class ClassOfServiceConfig : ConfigDataObject<ClassOfServiceConfig>
    {
        [FormField("Comment")]
        public string Name { get; set; }

        public override string[] StoragePath => new[] { "MiVBClassOfService" };

        public override bool Equals(ClassOfServiceConfig other)
        {
            return base.Equals(other) &&
                Name == other.Name;
        }
    }
}
