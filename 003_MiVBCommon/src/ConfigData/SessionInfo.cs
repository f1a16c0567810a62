/*
 * Plain data classes for a session check result; ToString renders the result, with its nested
 * Session flags, as indented JSON through JObject.
 */
using Newtonsoft.Json.Linq;

namespace MiVBCommon.ConfigData
{
    public class SysToolResult
    {
        public SessionInfo Session { get; set; }

        public override string ToString()
        {
            return JObject.FromObject(this).ToString();
        }
    }

    public class SessionInfo
    {
        public bool ParentSessionValid { get; set; }
        public bool RedirectToLogin { get; set; }
        public bool SessionValid { get; set; }
    }

}
