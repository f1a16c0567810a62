/*
 * Holds a name and address for an ICP under the MiCollabICP path; unlike the view-mapped configs,
 * it carries no ViewId or FormField attributes.
 */
namespace MiVBCommon.ConfigData.DataObjects
{
    public class ICPConfig : ConfigDataObject<ICPConfig>
    {
        public string Name { get; set; }
        public string Address { get; set; }

        public override string[] StoragePath => new[] { "MiCollabICP" };

        public override bool Equals(ICPConfig other)
        {
            return base.Equals(other) &&
                Name == other.Name &&
                Address == other.Address;
        }

        public override string ToString()
        {
            // Produces text such as ICPConfig(5, Main, host) from the inherited UniqueId, then
            // Name and Address.
            return string.Format("ICPConfig({0}, {1}, {2})", UniqueId, Name, Address);
        }
    }
}
