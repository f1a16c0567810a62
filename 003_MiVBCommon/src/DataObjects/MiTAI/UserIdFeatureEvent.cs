/*
 * Copies an SDK user-id feature event, adding the user and registration directory numbers and the
 * user type to the base feature fields.
 */
using MiTaiSdk;

namespace MiVBCommon.DataObjects.MiTAI
{
    public class UserIdFeatureEvent : FeatureEvent
    {
        public string UserDn { get; set; }
        public string RegDn { get; set; }
        public MiTaiSdk.DataObjects.UserType UserType { get; set; }

        public UserIdFeatureEvent()
        {

        }

        public UserIdFeatureEvent(MiTaiSdk.DataObjects.UserIdFeatureEvent ev) : base(ev)
        {
            // UserDn and RegDn are dereferenced for .Value, so a null on either one throws here.
            UserDn = ev.UserDn.Value;
            RegDn = ev.RegDn.Value;
            UserType = ev.UserType;
        }
    }
}
