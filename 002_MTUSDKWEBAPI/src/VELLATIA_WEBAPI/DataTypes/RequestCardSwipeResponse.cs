using SOLRILIOCommon;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestCardSwipeResponse
    {
        [DataMember]
        public SOLRILIOCardInfo CardSwipeOutput { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; }
    }
}
