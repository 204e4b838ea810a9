/*
 * Serializable response giving card presence as a flag and the device state as free text.
 */
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class RequestDeviceStatusResponse
    {
        [DataMember]
        public bool CardPresent { get; set; }
        [DataMember]
        public string DeviceState { get; set; }
    }
}
