using SOLRILIOCommon;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestPINResponse
    {
        [DataMember]
        public SOLRILIOPINInfo PINOutput { get; set; }
        [DataMember]
        public KeyValuePair<string, string>[] AdditionalOutputData { get; set; }
    }
}
