/*
 * Serializable response returning a data string and key/value extras, a success flag and message,
 * and card presence and device state as in the status responses.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestSendCommandResponse
    {
        [DataMember]
        public string Data { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; }
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; }
        [DataMember]
        public bool CardPresent { get; set; }
        [DataMember]
        public string DeviceState { get; set; }
    }
}
