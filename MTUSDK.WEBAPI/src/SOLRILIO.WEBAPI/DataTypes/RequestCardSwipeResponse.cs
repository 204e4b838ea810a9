/*
 * Serializable response pairing card data with key/value extras; the card type is nested in
 * MTPPSCRACommon and reached through the using static directive.
 */
using static SOLRILIO.WEBAPI.MTPPSCRACommon;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestCardSwipeResponse
    {
        [DataMember]
        public MTPPSCRACardInfo CardSwipeOutput { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; }
    }
}
