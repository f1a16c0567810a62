/*
 * Represents one member of a pickup group, read from a view whose id property is "Number" and
 * linked to its group through GroupId.
 */
using System;

namespace MiVBCommon.ConfigData.DataObjects
{
    [ViewId("CUS_PICKUP_GROUP_INFO", IdProperty = "Number")]
    public class PickupGroupMemberConfig : ConfigDataObject<PickupGroupMemberConfig>
    {
        [FormField("Name")]
        public string Name { get; set; }
        [FormField("Group GUID")]
        public string GroupId { get; set; }

        public override string[] StoragePath => new[] {"MiVBPickupGroupMembers"};

        /// <summary>
        /// Name and GroupId must also match, beyond the base identity.
        /// </summary>
        public override bool Equals(PickupGroupMemberConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name
                   && GroupId == other.GroupId;
        }
    }
}
