/*
 * Declares the display-message request, which names a device, a wait time and a message number,
 * and its response with a success flag and message.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //DisplayMessage

    [DataContract]
    public class DisplayMessageRequest
    {
        /// <summary>
        /// A public field rather than a property; the DataMember attribute still includes it when
        /// serialized.
        /// </summary>
        [DataMember]
        public string DeviceID = null;
        [DataMember]
        public int WaitTime { get; set; } = 0;
        [DataMember]
        public int MessageID { get; set; }
    }

    [DataContract]
    public class DisplayMessageResponse
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
    }
}
