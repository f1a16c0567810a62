/*
 * Describes a mailbox participant stored under "MiCollabMailbox", with DirectoryNumber returning
 * Id and a settable Name.
 */
using MiVBCommon.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.ConfigData.DataObjects
{
    public class MailboxConfig : ConfigDataObject<MailboxConfig>, IConfigParticipant
    {
        // Display Properties
        public ParticipantType Type => ParticipantType.Mailbox;

        public string DirectoryNumber => Id;

        // Child Properties
        public string Name { get; set; }
        public string Extension { get; set; }
        public string AttendantExtension { get; set; }

        public override string[] StoragePath => new[] { "MiCollabMailbox"};

        /// <summary>
        /// Beyond the base identity, Name, Extension and AttendantExtension must each match
        /// exactly; a null on one side equals only a null on the other.
        /// </summary>
        public override bool Equals(MailboxConfig other)
        {
            return base.Equals(other) 
                && Name == other.Name 
                && Extension == other.Extension
                && AttendantExtension == other.AttendantExtension;
        }
    }
}
