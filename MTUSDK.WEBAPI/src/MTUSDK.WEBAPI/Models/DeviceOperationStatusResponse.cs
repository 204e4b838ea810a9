/*
 * Declares a response that reports a device's operation status, whether a new connection is asked
 * for, and extra output as key-value pairs.
 */
using SOLRILIO.WEBAPI;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class DeviceOperationStatusResponse
    {
        [DataMember]
        public OperationStatus OperationStatus { get; set; }
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool CreateNewConnection { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; } = null;

    }
}
