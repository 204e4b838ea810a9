/*
 * Declares the PAN entry request, with device, wait time and a list of accepted payment methods.
 * Its response returns the entered PAN as KSN, encryption type and data, plus an optional PINData.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //EnterPAN

    [DataContract]
    public class EnterPANRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public int WaitTime { get; set; } = 0;
        [DataMember]
        public string[] PaymentMethods { get; set; } = null;

    }
    [DataContract]
    public class EnterPANResponse
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
        [DataMember]
        public string KSN { get; set; } = null;
        [DataMember]
        public int EncryptionType { get; set; }
        [DataMember]
        public string Data { get; set; } = null;
        /// <summary>
        /// Uses PINData from the EnterPIN models, so it serializes with the same five members.
        /// </summary>
        [DataMember]
        public PINData PIN { get; set; }

    }
}
