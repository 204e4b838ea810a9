/*
 * Declares the end-EMV-session request, with a display message number, device ID and
 * new-connection flag. Its response adds card presence and device state to the success flag and
 * message.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //EndEMVSession
    [DataContract]
    public class EndEMVSessionRequest
    {
        [DataMember]
        public int EndSessionDisplayMessage { get; set; } = 0;
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool CreateNewConnection { get; set; }
    }
    [DataContract]
    public class EndEMVSessionResponse
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
        [DataMember]
        public bool CardPresent { get; set; }
        [DataMember]
        public string DeviceState { get; set; }
    }
}
