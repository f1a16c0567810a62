/*
 * Flattens one device of a call event into a single storable row. The second constructor copies
 * the common fields from an SDK device and splits each nested number object into one column per
 * part. It keeps unsigned SDK values in signed backing properties and exposes them again as
 * unsigned through unmapped wrappers. A type switch then fills either the trunk columns of an
 * external device or the ring group and twin columns of an internal device. Rows belong to a
 * CallEvent through EventId and are told apart by DeviceIndex.
 */
using AgentPluginCommon;
using MiTaiSdk.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace MiVBCommon.DataObjects.MiTAI
{
    public class Device
    {
        /// <summary>
        /// Primary key of the device row, separate from EventId, so one event can own several
        /// devices.
        /// </summary>
        [Key]
        public long EventDeviceId { get; set; }

        public long EventId { get; set; }
        /// <summary>
        /// Ties EventId to the CallEvent navigation property; the constructor sets only the
        /// navigation, never EventId itself.
        /// </summary>
        [ForeignKey(nameof(EventId))]
        public CallEvent CallEvent { get; set; }
        /// <summary>
        /// Position supplied by the caller, giving the device's order within its event.
        /// </summary>
        public int DeviceIndex { get; set; }
        public string Number { get; set; }
        // Nullable because I want to differentiate between "really not present" and "present, but not set".
        public int? _Number_TrunkNumber { get; set; }
        /// <summary>
        /// Unmapped view of the stored int?. Null stays null, and the cast reinterprets the bits,
        /// so in an unchecked context 3000000000 is stored as -1294967296 and read back as
        /// 3000000000.
        /// </summary>
        [NotMapped]
        public uint? Number_TrunkNumber
        {
            get => (uint?)this._Number_TrunkNumber;
            set => this._Number_TrunkNumber = (int?)value;
        }
        public NumberType? Number_NumberType { get; set; }
        public string Number_NetworkNumber { get; set; }
        public string Number_MainDn { get; set; }
        public string Number_SubDn { get; set; }
        /// <summary>
        /// Signed column behind DataType; values above int.MaxValue are kept as negative numbers
        /// and restored by the cast back to uint.
        /// </summary>
        public int _DataType { get; set; }
        [NotMapped]
        public uint DataType
        {
            get => (uint)_DataType;
            set => _DataType = (int)value;
        }
        public string Name { get; set; }
        public string DialedDigits { get; set; }
        public string AdvisoryMessage { get; set; }
        public short _CallId { get; set; }
        /// <summary>
        /// CallId is 16-bit here: 65535 is stored as -1 in the short column and read back as 65535.
        /// </summary>
        [NotMapped]
        public UInt16 CallId
        {
            get => (UInt16)_CallId;
            set => _CallId = (short)value;
        }
        public string SuitePilotNumber { get; set; }
        public string LineAppearance { get; set; }
        public Int16 NumberPrivacy { get; set; }
        public Int16 NamePrivacy { get; set; }
        public string SuitePilotName { get; set; }
        public string PersonalRingGroupNumber { get; set; }
        public string PersonalRingGroupName { get; set; }
        public string TrunkOutpulsedDigits { get; set; }
        public string ExtHostDeskUserDn { get; set; }
        public string PeerName { get; set; }
        public string PeerId { get; set; }
        // Used in ExternalDevice
        public string TrunkNumber { get; set; }
        // Nullable because I want to differentiate between "really not present" and "present, but not set".
        public int? _TrunkNumber_TrunkNumber { get; set; }
        [NotMapped]
        public uint? TrunkNumber_TrunkNumber
        {
            get => (uint?)this._TrunkNumber_TrunkNumber;
            set => this._TrunkNumber_TrunkNumber = (int?)value;
        }
        public NumberType? TrunkNumber_NumberType { get; set; }
        public string TrunkNumber_NetworkNumber { get; set; }
        public string TrunkNumber_MainDn { get; set; }
        public string TrunkNumber_SubDn { get; set; }
        public string TrunkName { get; set; }
        public int CallingLineCategory { get; set; }

        // Used in InternalDevice
        public Int16 _RingGroupLgmr { get; set; }
        /// <summary>
        /// Same signed storage as CallId; the RingGroupMode wrapper below works the same way.
        /// </summary>
        [NotMapped]
        public UInt16 RingGroupLgmr
        {
            get => (UInt16)_RingGroupLgmr;
            set => _RingGroupLgmr = (Int16)value;
        }
        public Int16 _RingGroupMode { get; set; }
        [NotMapped]
        public UInt16 RingGroupMode
        {
            get => (UInt16)_RingGroupMode;
            set => _RingGroupMode = (Int16)value;
        }
        public string TwinNumber { get; set; }
        public string TwinName { get; set; }

        /**
         * Creates an empty Device for serialization purposes.
         */
        public Device()
        {
        }
        
        /**
         * Create a Device instance from a Sdk.Device instance, ready for storage in a database.
         * Notably, this does some conversion of Numbers into string representations.
         */
        public Device(CallEvent callEvent, MiTaiSdk.DataObjects.Device device, int index)
        {
            this.CallEvent = callEvent;
            this.DeviceIndex = index;
            // When device.Number is null, Number and all Number_* columns stay null while the
            // other fields are still copied.
            this.Number = device.Number?.Value;
            this.Number_NetworkNumber = device.Number?.NetworkNumber;
            this.Number_TrunkNumber = device.Number?.TrunkNumber;
            this.Number_NumberType = device.Number?.NumberType;
            this.Number_MainDn = device.Number?.MainDn;
            this.Number_SubDn = device.Number?.SubDn;
            // Goes through the uint wrapper, so the value lands in _DataType.
            this.DataType = device.DataType;

            // Name, SuitePilotName, PersonalRingGroupName and PeerName are wrapper objects; only
            // their Value text is stored, or null when the wrapper is null.
            this.Name = device.Name?.Value;
            this.DialedDigits = device.DialedDigits;
            this.AdvisoryMessage = device.AdvisoryMessage;
            this.CallId = device.CallId;
            this.SuitePilotNumber = device.SuitePilotNumber;
            this.LineAppearance = device.LineAppearance;
            this.NumberPrivacy = device.NumberPrivacy;
            this.NamePrivacy = device.NamePrivacy;
            this.SuitePilotName = device.SuitePilotName?.Value;
            this.PersonalRingGroupNumber = device.PersonalRingGroupNumber;
            this.PersonalRingGroupName = device.PersonalRingGroupName?.Value;
            this.TrunkOutpulsedDigits = device.TrunkOutpulsedDigits;
            this.ExtHostDeskUserDn = device.ExtHostDeskUserDn;
            this.PeerName = device.PeerName?.Value;
            this.PeerId = device.PeerId;

            // A device of neither subtype leaves the subtype columns at their defaults: null for
            // strings and nullable numbers, 0 for CallingLineCategory and the ring group values.
            switch (device)
            {
                case MiTaiSdk.DataObjects.ExternalDevice externalDevice:
                    this.TrunkName = externalDevice.TrunkName?.Value;
                    this.TrunkNumber = externalDevice.TrunkNumber?.Value;
                    this.TrunkNumber_NetworkNumber = externalDevice.TrunkNumber?.NetworkNumber;
                    // Uses the same nullable wrapper as Number_TrunkNumber, so a missing trunk
                    // number stays null rather than 0.
                    this.TrunkNumber_TrunkNumber = externalDevice.TrunkNumber?.TrunkNumber;
                    this.TrunkNumber_NumberType = externalDevice.TrunkNumber?.NumberType;
                    this.TrunkNumber_MainDn = externalDevice.TrunkNumber?.MainDn;
                    this.TrunkNumber_SubDn = externalDevice.TrunkNumber?.SubDn;
                    this.CallingLineCategory = externalDevice.CallingLineCategory;
                    break;
                case MiTaiSdk.DataObjects.InternalDevice internalDevice:
                    this.RingGroupLgmr = internalDevice.RingGroupLgmr;
                    this.RingGroupMode = internalDevice.RingGroupMode;
                    this.TwinName = internalDevice.TwinName;
                    this.TwinNumber = internalDevice.TwinNumber;
                    break;
            }
        }
    }
}
