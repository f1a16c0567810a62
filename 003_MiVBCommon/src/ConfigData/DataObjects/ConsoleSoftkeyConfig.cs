/*
 * Models a console softkey participant read from the same console view as IPConsoleConfig but
 * stored under its own path. Both Name and DirectoryNumber return Id.
 */
using MiVBCommon.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.ConfigData.DataObjects
{
    [ViewId("CUS_SX2K_IP_CONSOLE", IdProperty = "Directory Number")]
    public class ConsoleSoftkeyConfig : ConfigDataObject<ConsoleSoftkeyConfig>, IConfigParticipant
    {
        // Display Properties
        public string Name => Id;
        public ParticipantType Type => ParticipantType.ConsoleSoftkey;

        public string DirectoryNumber => Id;

        [FormField("Device Type")]
        public string DeviceType { get; set; }

        public override string[] StoragePath => new[] { "MiVBConsoleSoftkey"}; 

        /// <summary>
        /// Adds DeviceType to the base identity check. `other` is only dereferenced after
        /// base.Equals has already returned false for null.
        /// </summary>
        public override bool Equals(ConsoleSoftkeyConfig other)
        {
            return base.Equals(other) 
                   && DeviceType == other.DeviceType;
        }
    }
}
