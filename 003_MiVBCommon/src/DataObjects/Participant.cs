/*
 * Classifies a participant string by matching it against a fixed series of regular expressions and
 * keeps the type plus an id taken from the match. The one-argument GetParticipantInfo tries each
 * pattern in priority order and stops at the first hit, while the three-argument form performs a
 * single match and returns null on a miss. Input that no pattern accepts falls back to Unknown,
 * with the input itself as the id.
 */
using System;
using System.Text.RegularExpressions;

namespace MiVBCommon.DataObjects
{
    public class Participant : IParticipant
    {
        /// <summary>
        /// Group 1 captures the one to four digits after P. Trailing space-separated numbers are
        /// matched but not captured, so "P12 3 4" gives the id "12".
        /// </summary>
        private const string pathPattern = "^P([\\d][\\d]?[\\d]?[\\d]?)(?:\\s\\d{1,})*$";
        private const string ipTrunkPattern = "^X9999$";
        private const string coTrunkPattern = "^T([\\d][\\d]?[\\d]?[\\d]?)$";
        private const string nonCOTrunkPattern = "^X([\\d][\\d]?[\\d]?[\\d]?)$";
        /// <summary>
        /// Both "AT5" and "ATT5" yield the id "5".
        /// </summary>
        private const string attendantPattern = "^AT[T]?([\\d][\\d]?)$";
        /// <summary>
        /// Accepts one to five letters, so a bare letter string such as "AB" is typed Attendant
        /// with the id "AB".
        /// </summary>
        private const string attendantNamePattern = "^([a-zA-Z][a-zA-Z]?[a-zA-Z]?[a-zA-Z]?[a-zA-Z]?)$";
        /// <summary>
        /// This pattern has no capture group, so the whole match becomes the id; "12#" stays "12#".
        /// </summary>
        private const string stationPattern = "^[0-9?*#][0-9?*#]?[0-9?*#]?[0-9?*#]?$";

        public string Name { get; set; }
        public string Id { get; set; }
        public ParticipantType Type { get; set; }

        public Participant()
        {
        }

        /// <summary>
        /// Name is left unset, because only the type and the id come from the parsed string.
        /// </summary>
        public Participant(string participantInfo)
        {
            var parsedInfo = GetParticipantInfo(participantInfo);

            this.Type = parsedInfo.Item1;
            this.Id = parsedInfo.Item2;
        }

        /// <summary>
        /// Never returns null. Null or empty input, and any string that no pattern accepts, comes
        /// back as Unknown with the input unchanged as the id.
        /// </summary>
        public static Tuple<ParticipantType, string> GetParticipantInfo(string data)
        {
            Tuple<ParticipantType, string> ret;
            // Order matters here. "X9999" also fits the non-CO trunk pattern, so the IP trunk
            // check runs first to give it the IPTrunk type. Short digit strings are tried as
            // stations only after the trunk and attendant forms.
            if ((ret = GetParticipantInfo(data, ipTrunkPattern, ParticipantType.IPTrunk)) != null)
                return ret;

            else if ((ret = GetParticipantInfo(data, coTrunkPattern, ParticipantType.TrunkCO)) != null)
                return ret;

            else if ((ret = GetParticipantInfo(data, nonCOTrunkPattern, ParticipantType.TrunkNonCO)) != null)
                return ret;

            else if ((ret = GetParticipantInfo(data, attendantPattern, ParticipantType.Attendant)) != null)
                return ret;

            else if ((ret = GetParticipantInfo(data, attendantNamePattern, ParticipantType.Attendant)) != null)
                return ret;

            else if ((ret = GetParticipantInfo(data, stationPattern, ParticipantType.Station)) != null)
                return ret;

            else if ((ret = GetParticipantInfo(data, pathPattern, ParticipantType.Path)) != null)
                return ret;

            else
                return Tuple.Create(ParticipantType.Unknown, data);
        }

        public static Tuple<ParticipantType, string> GetParticipantInfo(
            string data, string pattern, ParticipantType participantType)
        {
            // With null or empty data every pattern misses, and the one-argument caller turns that
            // into Unknown.
            if (!string.IsNullOrEmpty(data))
            {
                var match = Regex.Match(data, pattern);
                if (match.Success)
                {
                    // Starts from the full match, so patterns without a capture group keep the
                    // whole text as the id.
                    string id = match.Value;

                    // If the match has more than one group defined, this means that we've captured
                    // more than just the full ID pattern, so we will use the first captured group
                    // for the ID.
                    if (match.Groups.Count > 1)
                    {
                        id = match.Groups[1].Value;
                    }

                    return Tuple.Create(participantType, id);
                }
            }

            return null;
        }

        /// <summary>
        /// Reads Item1 without a null check, because the one-argument GetParticipantInfo always
        /// returns a tuple.
        /// </summary>
        public static bool IsParticipantType(string participantInfo, ParticipantType participantType)
        {
            return (GetParticipantInfo(participantInfo).Item1 == participantType);
        }
    }
}
