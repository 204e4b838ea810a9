/*
 * Declares the response to a PIN entry. It carries the PIN block with its KSN, format and
 * encryption type, the PAN details as a PANInfo, and the PIN session state.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    [DataContract]
    public class PANInfo
    {
        [DataMember]
        public string KSN { get; set; }
        [DataMember]
        public int EncryptionType { get; set; }
        [DataMember]
        public string Data { get; set; }
    }

    [DataContract]
    public class DynaFlexEnterPINResponse
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public bool ResultStatus { get; set; }
        [DataMember]
        public string ResultMessage { get; set; } = null;
        [DataMember]
        public string PINBlock { get; set; }
        [DataMember]
        public string KSN { get; set; }
        /// <summary>
        /// Format and EncryptionType are bytes here, so they hold only 0 to 255, unlike the int
        /// members of PINData.
        /// </summary>
        [DataMember]
        public byte Format { get; set; }
        [DataMember]
        public byte EncryptionType { get; set; }
        [DataMember]
        public PANInfo PanInfo { get; set; }
        [DataMember]
        public PINSessionState SessionState { get; set; }
    }
}
