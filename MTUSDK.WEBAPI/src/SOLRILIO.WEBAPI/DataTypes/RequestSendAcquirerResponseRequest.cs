/*
 * Serializable request body carrying issuer strings, an approval byte, a KSN and serial number,
 * plus two wait times. It also carries key/value extras and the shared close-device, end-session
 * and new-connection controls.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestSendAcquirerResponseRequest
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public int WaitTime { get; set; }
        [DataMember]
        public int WaitTimeBeforeTransactionComplete { get; set; }
        /// <summary>
        /// All three issuer members are strings; no encoding or length is checked at this layer.
        /// </summary>
        [DataMember]
        public string IssuerAuthenticationData { get; set; }
        [DataMember]
        public string IssuerScriptTemplate1 { get; set; }
        [DataMember]
        public string IssuerScriptTemplate2 { get; set; }
        /// <summary>
        /// A single byte here, while SmartCardTransactionOutput carries ApprovalStatus as an int.
        /// </summary>
        [DataMember]
        public byte ApprovalStatus { get; set; }
        [DataMember]
        public string KSN { get; set; }
        [DataMember]
        public string DeviceSerialNumber { get; set; }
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
