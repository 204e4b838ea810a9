/*
 * Serializable request body for a swipe call. It carries a device id, integer wait, display and
 * tone settings, a separator string and free-form key/value extras. It also carries flags and a
 * delay for closing the device, ending the session and opening a new connection.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestCardSwipeRequest
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public int WaitTime { get; set; }
        [DataMember]
        public int DisplayMessage { get; set; }
        [DataMember]
        public int Tones { get; set; }
        [DataMember]
        public string FieldSeparator { get; set; }
        /// <summary>
        /// Null when the caller omits it; each pair goes on the wire with its key and value.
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
    }
}
