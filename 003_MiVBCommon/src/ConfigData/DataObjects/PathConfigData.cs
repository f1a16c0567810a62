/*
 * Holds the per-path routing data from a second view, keyed by directory number rather than
 * reporting number. Its values reach a PathConfig through PathConfig.Merge. Each timer arrives as
 * separate minutes and seconds fields, which Merge folds into seconds.
 */
namespace MiVBCommon.ConfigData.DataObjects
{
    [ViewId("CUS_ACD2_PATH_DATA", IdProperty = "Path Directory Number")]
    public class PathConfigData : ConfigDataObject<PathConfigData>
    {
        public override string[] StoragePath => throw new System.NotImplementedException();

        /// <summary>
        /// Skill group identifiers stay strings, as read from the view, and are copied unchanged by
        /// Merge.
        /// </summary>
        [FormField("Primary Agent Skill Group ID")]
        public string PrimaryAgentSkillGroup { get; set; }

        /// <summary>
        /// Form labels are the literal field names of the view and must match it exactly, as
        /// ConfigConnector.GetPathList reads them.
        /// </summary>
        [FormField("Primary Agent Skill Group Overflow Timer Minutes")]
        public long PrimaryOverflowTimerMinutes { get; set; }

        /// <summary>
        /// Seconds part only; Merge adds the minutes times 60 to it.
        /// </summary>
        [FormField("Primary Agent Skill Group Overflow Timer Seconds")]
        public long PrimaryOverflowTimerSeconds { get; set; }

        [FormField("Overflow 1 Agent Skill Group ID")]
        public string Overflow1AgentSkillGroup { get; set; }

        /// <summary>
        /// Overflow 1 minutes; Merge multiplies them by 60 and adds the seconds field below.
        /// </summary>
        [FormField("Overflow 1 Agent Skill Group Overflow Timer Minutes")]
        public long Overflow1OverflowTimerMinutes { get; set; }

        [FormField("Overflow 1 Agent Skill Group Overflow Timer Seconds")]
        public long Overflow1OverflowTimerSeconds { get; set; }

        [FormField("Overflow 2 Agent Skill Group ID")]
        public string Overflow2AgentSkillGroup { get; set; }

        /// <summary>
        /// Paired with the Overflow 2 seconds field in the same way as the primary timer.
        /// </summary>
        [FormField("Overflow 2 Agent Skill Group Overflow Timer Minutes")]
        public long Overflow2OverflowTimerMinutes { get; set; }

        [FormField("Overflow 2 Agent Skill Group Overflow Timer Seconds")]
        public long Overflow2OverflowTimerSeconds { get; set; }

        [FormField("Overflow 3 Agent Skill Group ID")]
        public string Overflow3AgentSkillGroup { get; set; }

        /// <summary>
        /// Paired with the Overflow 3 seconds field in the same way as the primary timer.
        /// </summary>
        [FormField("Overflow 3 Agent Skill Group Overflow Timer Minutes")]
        public long Overflow3OverflowTimerMinutes { get; set; }

        [FormField("Overflow 3 Agent Skill Group Overflow Timer Seconds")]
        public long Overflow3OverflowTimerSeconds { get; set; }

        /// <summary>
        /// Merge copies this into PathConfig.UnavailableDirectoryNumber.
        /// </summary>
        [FormField("Path Unavailable Answer Point Directory Number")]
        public string UnavailableDirectoryNumber { get; set; }

        /// <summary>
        /// Merge copies this directly into PathConfig.RealTimeEventsEnabled.
        /// </summary>
        [FormField("Path Real Time Events Enabled")]
        public bool RealTimeEventsEnabled { get; set; }
    }
}
