/*
 * Declares two ways to ask that a device be released, plain or with an end-session display message
 * number, and one shared response with device ID, success flag and message.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //ReleaseDevice
    [DataContract]
    public class ReleaseDeviceExRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public int EndSessionDisplayMessage { get; set; } = 0;
    }

    [DataContract]
    public class ReleaseDeviceRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
    }
    [DataContract]
    public class ReleaseDeviceResponse
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
    }
}
