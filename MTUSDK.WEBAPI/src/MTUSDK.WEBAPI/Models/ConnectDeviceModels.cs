/*
 * Declares the connect request, which names a device's type, connection type and address with an
 * optional certificate. The response returns the device ID and a success flag with message.
 */
using MTUSDK.WEBAPI.Models;
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //ConnectDevice

    [DataContract]
    public class ConnectDeviceRequest
    {
        [DataMember]
        public string DeviceType { get; set; }
        [DataMember]
        public string ConnectionType { get; set; }
        [DataMember]
        public string DeviceAddress { get; set; }
        /// <summary>
        /// Uses this namespace's CertificateInfo, whose implicit conversion yields null when its
        /// Base64 data can't be decoded.
        /// </summary>
        [DataMember]
        public CertificateInfo Certificate { get; set; }
    }

    public class ConnectDeviceResponse 
    {
        [DataMember]
        public string DeviceID { get; set; }
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; }
    }
}
