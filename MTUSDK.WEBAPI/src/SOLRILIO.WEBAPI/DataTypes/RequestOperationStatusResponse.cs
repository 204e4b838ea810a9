/*
 * Serializable response with an operation status, device id, new-connection flag and key/value
 * extras.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestOperationStatusResponse
    {
        /// <summary>
        /// The property has the same name as its type, which C# allows.
        /// </summary>
        [DataMember]
        public OperationStatus OperationStatus { get; set; }
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public bool CreateNewConnection { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; }
    }
}
