/*
 * Serializable request naming a device, a wait time and whether to open a new connection; omitted
 * members keep their defaults.
 */
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestDeviceStatusRequest
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public int WaitTime { get; set; }
        [DataMember]
        public bool CreateNewConnection { get; set; }
    }
}
