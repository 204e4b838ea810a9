/*
 * Serializable response with card data from a type nested in MTPPSCRACommon, an integer status
 * code and key/value extras.
 */
using static SOLRILIO.WEBAPI.MTPPSCRACommon;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestManualCardResponse
    {
        [DataMember]
        public MTPPSCRACardInfo CardManualOutput { get; set; }
        [DataMember]
        public int StatusCode { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; }
    }
}
