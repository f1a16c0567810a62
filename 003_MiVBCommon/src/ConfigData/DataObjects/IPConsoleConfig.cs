/*
 * Models an IP console participant read from a view keyed by "Directory Number". Name and
 * DirectoryNumber both return Id, and the device fields are filled from form labels.
 */
using MiVBCommon.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.ConfigData.DataObjects
{
    [ViewId("CUS_SX2K_IP_CONSOLE", IdProperty = "Directory Number")]
    public class IPConsoleConfig : ConfigDataObject<IPConsoleConfig>, IConfigParticipant
    {
        // Display Properties
        public string Name => Id;
        public ParticipantType Type => ParticipantType.IPConsole;

        [FormField("Device Id")]
        public string DeviceId { get; set; }
        [FormField("Device Type")]
        public string DeviceType { get; set; }

        public string DirectoryNumber => Id;

        public override string[] StoragePath => new[] { "MiVBIPConsole"};

        /// <summary>
        /// base.Equals runs first and returns false for null, which stops the later property reads
        /// from throwing. DeviceId and DeviceType must then match as well.
        /// </summary>
        public override bool Equals(IPConsoleConfig other)
        {
            return base.Equals(other) 
                   && DeviceId == other.DeviceId
                   && DeviceType == other.DeviceType
                   && DirectoryNumber == other.DirectoryNumber;
        }
    }
}
