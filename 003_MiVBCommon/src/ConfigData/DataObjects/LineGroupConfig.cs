/*
 * Describes a line group participant whose DirectoryNumber is its Id. Its name, mailbox and
 * attendant settings are stored, settable values rather than derived ones.
 */
using MiVBCommon.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.ConfigData.DataObjects
{
    public class LineGroupConfig : ConfigDataObject<LineGroupConfig>, IConfigParticipant
    {
        // Display Properties
        public ParticipantType Type => ParticipantType.LineGroup;

        public string DirectoryNumber => Id;

        // Child Properties
        public string Name { get; set; }
        public string AdministratorMailbox { get; set; }
        public string AttendentMailbox { get; set; }
        public string SystemAttendantExtension { get; set; }

        public override string[] StoragePath => new[] { "MiCollabLineGroup"};

        /// <summary>
        /// Name, both mailbox fields and the attendant extension must all match alongside the base
        /// identity. Type is fixed and DirectoryNumber mirrors Id, so neither is compared here.
        /// </summary>
        public override bool Equals(LineGroupConfig other)
        {
            return base.Equals(other) 
                && Name == other.Name
                && AdministratorMailbox == other.AdministratorMailbox
                && AttendentMailbox == other.AttendentMailbox
                && SystemAttendantExtension == other.SystemAttendantExtension;
        }
    }
}
