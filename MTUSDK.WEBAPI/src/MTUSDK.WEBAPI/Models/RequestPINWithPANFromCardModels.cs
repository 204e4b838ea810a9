/*
 * Declares a PIN entry request that, unlike EnterPINWithPANRequest, carries no PAN member. Its
 * response extends EnterPINWithPANResponse and adds the PAN as a PANData with KSN, encryption type
 * and data.
 */
using System.Runtime.Serialization;

namespace MTUSDK.WEBAPI.Models
{
    //RequestPINWithPANFromCard


    [DataContract]
    public class RequestPINWithPANFromCardRequest
    {
        [DataMember]
        public string DeviceID { get; set; } = null;
        [DataMember]
        public int WaitTime { get; set; } = 0;
        [DataMember]
        public int PINMode { get; set; } = 0;
        [DataMember]
        public int MaxPINLength { get; set; }
        [DataMember]
        public int MinPINLength { get; set; }
        [DataMember]
        public int Tones { get; set; } = 0;
        [DataMember]
        public int Format { get; set; } = 0;
        [DataMember]
        public int Options { get; set; } = 0;
        [DataMember]
        public string[] UserSupplyPANMethods { get; set; } = null;

    }
    [DataContract]
    public class PANData
    {
        [DataMember]
        public string KSN { get; set; }
        [DataMember]
        public int EncryptionType { get; set; }
        [DataMember]
        public string Data { get; set; }
    }
    /// <summary>
    /// Through EnterPINWithPANResponse this also inherits PINData, so it carries the PIN members,
    /// session state and PAN together.
    /// </summary>
    [DataContract]
    public class RequestPINWithPANFromCardResponse : EnterPINWithPANResponse
    {
        [DataMember]
        public PANData PAN = null;

    }

}
