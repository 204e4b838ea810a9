/*
 * Serializable request to show a barcode, with message, prompt, two colors and a wait time.
 */
using System.Runtime.Serialization;
using System.Web;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class ShowBarCodeRequest
    {
        /// <summary>
        /// DeviceID is a public field, not a property, but its DataMember attribute still includes
        /// it when serialized.
        /// </summary>
        [DataMember]
        public string DeviceID;
        [DataMember]
        public int WaitTime { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public string Prompt { get; set; }
        [DataMember]
        public string BlockColor { get; set; }
        [DataMember]
        public string BackgroundColor { get; set; }
    }
}
