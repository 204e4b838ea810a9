/*
 * Serializable message carrying a device ID plus integer status and selection values; only members
 * marked DataMember are serialized.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract()]
    public class RequestUserSelectionRequest
    {
        /// <summary>
        /// DeviceID is a plain field, but DataMember still includes it in serialization.
        /// </summary>
        [DataMember]
        public string DeviceID;
        [DataMember]
        public int Status { get; set; }
        [DataMember]
        public int Selection { get; set; }
    }
}
