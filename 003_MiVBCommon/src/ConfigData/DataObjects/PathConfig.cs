/*
 * Describes one routing path read from a configuration view keyed by reporting number, and also
 * serves as a call participant of type Path. The name and the two numbers come from form fields.
 * The skill groups, overflow timers, unavailable answer point and real-time flag are filled
 * afterwards by Merge from a PathConfigData. Merge folds each minutes-and-seconds pair into one
 * seconds value, and Equals compares every field after the base comparison.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MiVBCommon.ConfigData.DataObjects
{
    [ViewId("CUS_ACD2_PATH_INFO", IdProperty = "Path Reporting Number")]
    public class PathConfig : ConfigDataObject<PathConfig>, IConfigParticipant
    {
        [FormField("Path Name")]
        public string Name { get; set; }

        /// <summary>
        /// Computed, not stored: every path reports the Path participant type.
        /// </summary>
        public MiVBCommon.DataObjects.ParticipantType Type => MiVBCommon.DataObjects.ParticipantType.Path;

        [FormField("Path Reporting Number")]
        public string ReportingNumber { get; set; }

        [FormField("Path Directory Number")]
        public string DirectoryNumber { get; set; }

        public string PrimaryAgentSkillGroup { get; set; }

        /// <summary>
        /// Total seconds, computed by Merge from minutes and seconds; the same holds for each
        /// overflow timer below.
        /// </summary>
        public long PrimaryOverflowTimer { get; set; }

        public string Overflow1AgentSkillGroup { get; set; }

        public long Overflow1OverflowTimer { get; set; }

        public string Overflow2AgentSkillGroup { get; set; }

        public long Overflow2OverflowTimer { get; set; }

        public string Overflow3AgentSkillGroup { get; set; }

        public long Overflow3OverflowTimer { get; set; }

        public string UnavailableDirectoryNumber { get; set; }

        public bool RealTimeEventsEnabled { get; set; }

        /// <summary>
        /// Merge overwrites every target field with the data's value, null strings included, and
        /// leaves Name, ReportingNumber and DirectoryNumber as they were. For example, 2 minutes
        /// and 30 seconds become 2 * 60 + 30 = 150 seconds.
        /// </summary>
        public void Merge(PathConfigData data)
        {
            PrimaryAgentSkillGroup = data.PrimaryAgentSkillGroup;
            PrimaryOverflowTimer = data.PrimaryOverflowTimerMinutes * 60 + data.PrimaryOverflowTimerSeconds;
            Overflow1AgentSkillGroup = data.Overflow1AgentSkillGroup;
            Overflow1OverflowTimer = data.Overflow1OverflowTimerMinutes * 60 + data.Overflow1OverflowTimerSeconds;
            Overflow2AgentSkillGroup = data.Overflow2AgentSkillGroup;
            Overflow2OverflowTimer = data.Overflow2OverflowTimerMinutes * 60 + data.Overflow2OverflowTimerSeconds;
            Overflow3AgentSkillGroup = data.Overflow3AgentSkillGroup;
            Overflow3OverflowTimer = data.Overflow3OverflowTimerMinutes * 60 + data.Overflow3OverflowTimerSeconds;
            UnavailableDirectoryNumber = data.UnavailableDirectoryNumber;
            RealTimeEventsEnabled = data.RealTimeEventsEnabled;
        }

        public override string[] StoragePath => new[] { "MiVBPaths" };

        /// <summary>
        /// The base comparison runs first, then each field in declaration order. String == compares
        /// by value, so a null string equals only another null.
        /// </summary>
        public override bool Equals(PathConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name
                   && ReportingNumber == other.ReportingNumber
                   && DirectoryNumber == other.DirectoryNumber
                   && PrimaryAgentSkillGroup == other.PrimaryAgentSkillGroup
                   && PrimaryOverflowTimer == other.PrimaryOverflowTimer
                   && Overflow1AgentSkillGroup == other.Overflow1AgentSkillGroup
                   && Overflow1OverflowTimer == other.Overflow1OverflowTimer
                   && Overflow2AgentSkillGroup == other.Overflow2AgentSkillGroup
                   && Overflow2OverflowTimer == other.Overflow2OverflowTimer
                   && Overflow3AgentSkillGroup == other.Overflow3AgentSkillGroup
                   && Overflow3OverflowTimer == other.Overflow3OverflowTimer
                   && UnavailableDirectoryNumber == other.UnavailableDirectoryNumber
                   && RealTimeEventsEnabled == other.RealTimeEventsEnabled;
        }
    }
}
