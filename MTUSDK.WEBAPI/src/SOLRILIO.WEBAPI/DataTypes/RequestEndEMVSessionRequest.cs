/*
 * Serializable request with a display-message integer, a device id and a new-connection flag;
 * unnumbered data members go on the wire alphabetically, not in declaration order.
 */
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestEndEMVSessionRequest
    {
        [DataMember]
        public int EndSessionDisplayMessage { get; set; }

        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public bool CreateNewConnection { get; set; }
    }
}
