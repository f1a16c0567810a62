/*
 * Links a line to its line group, module and ICP ids, stored under "MiCollabLines".
 */
using System;

namespace MiVBCommon.ConfigData.DataObjects
{
    public class LineConfig : ConfigDataObject<LineConfig>
    {
        // IDs
        public string LineGroupId { get; set; }
        public string Module { get; set; }
        public string ICPId { get; set; }
        public string ICPExtensionId { get; set; }

        public override string[] StoragePath => new[] {"MiCollabLines"};

        /// <summary>
        /// A matching Id is not enough; a change to any of the four link fields makes two records
        /// unequal.
        /// </summary>
        public override bool Equals(LineConfig other)
        {
            return base.Equals(other)
                   && LineGroupId == other.LineGroupId
                   && Module == other.Module
                   && ICPId == other.ICPId
                   && ICPExtensionId == other.ICPExtensionId;
        }
    }
}
