/*
 * Serializable result of a device command: the device ID, returned data, and a success flag with
 * its message.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class SendCommandResponse
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public string Data { get; set; }
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; }
        public SendCommandResponse() { }
    }
}
