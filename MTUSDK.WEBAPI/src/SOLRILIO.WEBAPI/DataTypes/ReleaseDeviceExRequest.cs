/*
 * Serializable request body with one integer member, which reads zero when the payload omits it.
 */
using System.Runtime.Serialization;
using System.Web;

namespace SOLRILIO.WEBAPI
{
    [DataContract]
    public class ReleaseDeviceExRequest
    {
        [DataMember]

        public int EndSessionDisplayMessage { get; set; }
    }
}
