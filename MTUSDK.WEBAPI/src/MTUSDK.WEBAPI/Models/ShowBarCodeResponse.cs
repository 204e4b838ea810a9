/*
 * Serializable result of showing a barcode: the device ID plus a success flag and message.
 */
using System.Runtime.Serialization;
using System.Web;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class ShowBarCodeResponse
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; }

    }
}
