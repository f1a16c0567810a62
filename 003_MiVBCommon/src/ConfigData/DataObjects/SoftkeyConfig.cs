/*
 * Describes one softkey on an attendant line as a participant stored under "MiVBSoftkey". Unlike
 * the console classes, its ViewId names no id property, and Name is built from other fields rather
 * than from Id.
 */
using MiVBCommon.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.ConfigData.DataObjects
{
    [ViewId("CUS_ATTENDANT_LINE_DATA")]
    public class SoftkeyConfig : ConfigDataObject<SoftkeyConfig>, IConfigParticipant
    {
        // Display Properties
        public string Name => DirectoryNumber + " Softkey " + SoftkeyNumber;

        public ParticipantType Type => ParticipantType.Softkey;

        [FormField("Directory Number")]
        public string DirectoryNumber { get; set; }
        [FormField("Softkey Number")]
        public string SoftkeyNumber { get; set; }
        [FormField("Softkey Directory Number")]
        public string SoftkeyDirectoryNumber { get; set; }
        [FormField("Softkey Label")]
        public string Label { get; set; }

        public override string[] StoragePath => new[] { "MiVBSoftkey"};

        /// <summary>
        /// Name follows DirectoryNumber and SoftkeyNumber, so "2001" and "3" give "2001 Softkey 3".
        /// The label and the softkey directory number must match as well.
        /// </summary>
        public override bool Equals(SoftkeyConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name
                   && DirectoryNumber == other.DirectoryNumber
                   && SoftkeyNumber == other.SoftkeyNumber
                   && SoftkeyDirectoryNumber == other.SoftkeyDirectoryNumber
                   && Label == other.Label;
        }
    }
}
