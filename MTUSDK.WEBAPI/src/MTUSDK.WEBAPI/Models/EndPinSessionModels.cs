/*
 * Declares the end-PIN-session request, which names a device and an EndPinSessionOptions value.
 * Its response carries a success flag, a message and the resulting PINSessionState.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //EndPINSession

    [DataContract]
    public class EndPinSessionRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;

        [DataMember]
        public EndPinSessionOptions Option { get; set; }
    }
    [DataContract]
    public class EndPINSessionResponse
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
        [DataMember]
        public PINSessionState State { get; set; }
    }
}
