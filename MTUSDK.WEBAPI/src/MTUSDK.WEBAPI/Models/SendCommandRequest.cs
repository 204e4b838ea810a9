/*
 * Serializable request that sends a command to a device. It holds the command data, request type,
 * report and wait settings, optional extra pairs and end-of-session controls.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class SendCommandRequest
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public RequestType RequestType { get; set; }
        /// <summary>
        /// WaitForReport is a string, not a flag.
        /// </summary>
        [DataMember]
        public string WaitForReport { get; set; }
        [DataMember]
        public int WaitTime { get; set; }
        [DataMember]
        public string Data { get; set; }
        /// <summary>
        /// Optional extra data as an array of pairs, so the same key can appear more than once.
        /// </summary>
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalRequestData { get; set; }
        [DataMember]
        public bool CloseDevice { get; set; }
        [DataMember]
        public int WaitBeforeEndSession { get; set; }
        [DataMember]
        public bool EndSession { get; set; }
        [DataMember]
        public int EndSessionDisplayMessage { get; set; }
        [DataMember]
        public bool CreateNewConnection { get; set; }

        public SendCommandRequest() { }
    }
}
