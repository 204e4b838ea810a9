/*
 * Serializable result of a barcode scan: device ID, success flag and message, the scanned data,
 * and its encryption flag, type byte and KSN.
 */
using System.Runtime.Serialization;
using System.Web;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class ScanBarCodeResponse
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; }
        [DataMember]
        public string Data { get; set; }
        [DataMember]
        public bool Encrypted { get; set; }
        /// <summary>
        /// A single byte, so encryption type codes are limited to 0 through 255.
        /// </summary>
        [DataMember]
        public byte EncryptionType { get; set; }
        [DataMember]
        public string KSN { get; set; }

    }
}
